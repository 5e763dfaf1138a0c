/*
 * Gathers the input for creating an account, using domain enum types rather than strings; the
 * compiler rejects any initializer that omits a required member.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.DTOs;

public record CreateAccountDto
{
    public required string Name { get; init; }
    public required AccountType Type { get; init; }
    public required FinancialClass FinancialClass { get; init; }
    public string? InstitutionName { get; init; }
    public required decimal OpeningBalance { get; init; }
    public required string CurrencyCode { get; init; } // ISO-4217
    public required DateOnly OpeningDate { get; init; }
    public required UsageType UsageType { get; init; }
    /// <summary>
    /// Kept as raw JSON text; nothing here parses or checks it.
    /// </summary>
    public string? TypeSpecificDataJson { get; init; }
    public bool IncludeInNetWorth { get; init; } = true;
    public string? Notes { get; init; }
    public bool NegateStatementAmounts { get; init; }
}
