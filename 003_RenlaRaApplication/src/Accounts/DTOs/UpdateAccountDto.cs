using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.DTOs;

/// <summary>
/// Payload for updating ONLY the non-identity, non-balance-affecting fields.
///
/// NOTE: AccountType and Currency are deliberately ABSENT. They are immutable
/// after creation.
///
/// Uses `init` for named property initialization syntax.
/// Nullable reference types clarify which fields are optional.
/// </summary>
public record UpdateAccountDto
{
    /// <summary>
    /// Name, DisplayOrder and the two toggles are required, so every update must restate them; the
    /// nullable fields may be left null.
    /// </summary>
    public required string Name { get; init; }
    public string? InstitutionName { get; init; }
    public required int DisplayOrder { get; init; }
    public required bool IncludeInNetWorth { get; init; }
    public required bool NegateStatementAmounts { get; init; }
    public string? Notes { get; init; }
    public string? TypeSpecificDataJson { get; init; }
}

/// <summary>
/// Request to update an existing account.
/// </summary>
public record UpdateAccountRequest
{
    /// <summary>
    /// Every member here is nullable, so a caller can send only the fields it wants changed, unlike
    /// UpdateAccountDto where several are required.
    /// </summary>
    public string? Name { get; init; }
    /// <summary>
    /// Unlike UpdateAccountDto, this request carries AccountType and the opening balance and date,
    /// which the DTO summary lists as fixed after creation.
    /// </summary>
    public AccountType? AccountType { get; init; }
    public string? InstitutionName { get; init; }
    public string? AccountNumber { get; init; }
    public int? DisplayOrder { get; init; }
    public bool? IncludeInNetWorth { get; init; }
    public bool? NegateStatementAmounts { get; init; }
    public string? Notes { get; init; }
    public UsageType? UsageType { get; init; }
    public decimal? OpeningBalance { get; init; }
    public DateOnly? OpeningDate { get; init; }
    public string? TypeSpecificDataJson { get; init; }
    public string? AccountUrl { get; init; }
    public string? UserNameEncrypted { get; init; }
    public string? PasswordEncrypted { get; init; }
}
