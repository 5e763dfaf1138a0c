/*
 * Carries one account's data as an immutable record: each property is init-only, so values are set
 * in an object initializer and altered copies come from with-expressions, while record equality
 * compares all property values.
 */
namespace RenlaRa.Application.Accounts.DTOs;

public record AccountDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// The null! initializers only silence nullable warnings; if an initializer omits Name,
    /// AccountType, CurrencyCode or Status, that property is still null at runtime.
    /// </summary>
    public string Name { get; init; } = null!;
    public string AccountType { get; init; } = null!;
    public string? FinancialClass { get; init; }
    public string? InstitutionName { get; init; }
    public string? AccountNumberMasked { get; init; }
    public decimal CurrentBalance { get; init; }
    public string CurrencyCode { get; init; } = null!;
    public decimal OpeningBalance { get; init; }
    /// <summary>
    /// An omitted OpeningDate defaults to DateOnly.MinValue, not null.
    /// </summary>
    public DateOnly OpeningDate { get; init; }
    public string Status { get; init; } = null!;
    public string? UsageType { get; init; }
    public Guid? BusinessId { get; init; }
    public int DisplayOrder { get; init; }
    public bool IncludeInNetWorth { get; init; }
    public bool NegateStatementAmounts { get; init; }
    public string? Notes { get; init; }
    public string? TypeSpecificDataJson { get; init; }
    public string? AccountUrl { get; init; }
    public string? UserNameEncrypted { get; init; }
    public string? PasswordEncrypted { get; init; }
    public string? StatementDownloadFolder { get; init; }
    public string? LastStatementFileName { get; init; }
    public DateTime? LastSyncDate { get; init; }
    /// <summary>
    /// CreatedAt and ModifiedAt are non-nullable, so an omitted value becomes DateTime.MinValue,
    /// unlike LastSyncDate, which stays null.
    /// </summary>
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}
