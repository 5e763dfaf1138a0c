/*
 * Holds the caller's input for creating an account: its name, type and financial class,
 * institution, opening balance and date, usage, an optional JSON string of type-specific data, and
 * online credential fields.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.DTOs;

public record CreateAccountRequest
{
    public string? Name { get; init; }
    public AccountType Type { get; init; }
    public FinancialClass FinancialClass { get; init; }
    /// <summary>
    /// The null! default only silences the nullable warning, so the value stays null unless the
    /// caller sets it.
    /// </summary>
    public string InstitutionName { get; init; } = null!;
    public string? AccountNumber { get; init; }
    public decimal OpeningBalance { get; init; }
    /// <summary>
    /// When the request omits this value it falls back to "USD".
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    public DateOnly? OpeningDate { get; init; }
    public UsageType UsageType { get; init; }
    public string? TypeSpecificDataJson { get; init; }

    // Online account credential fields
    public string? AccountUrl { get; init; }
    public string? UserNameEncrypted { get; init; }
    public string? PasswordEncrypted { get; init; }
}
