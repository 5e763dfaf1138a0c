using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking.ValueObjects;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service that orchestrates BankAccountSummary generation
/// </summary>
public interface IBankAccountSummaryService
{
    /// <summary>
    /// Gets summaries for ALL bank accounts (both connected and internal)
    /// </summary>
    Task<IReadOnlyList<BankAccountSummary>> GetAllSummariesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a single account summary by ID
    /// </summary>
    Task<BankAccountSummary> GetSummaryAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets summaries filtered by user preferences
    /// </summary>
    Task<IReadOnlyList<BankAccountSummary>> GetFilteredSummariesAsync(
        BankAccountFilterOptions options,
        CancellationToken cancellationToken = default);
}
