using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Manages account card display including configured banking accounts
/// and orphan accounts from QFX/OFX imports.
/// </summary>
public interface IAccountCardManager
{
    /// <summary>
    /// Gets all account cards for display, including internal orphan accounts.
    /// </summary>
    Task<IReadOnlyList<AccountCardDto>> GetAllCardsAsync(CancellationToken ct = default);
}
