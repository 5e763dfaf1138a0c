/*
 * Holds a read-only snapshot of one account's settings and balances, set once through object
 * initializers, with type, class, status and usage given as strings.
 */
namespace RenlaRa.Application.Accounts.DTOs;

public record AccountSummaryDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// The null! initializers only silence nullable warnings; leaving these strings unset keeps
    /// them null at runtime.
    /// </summary>
    public string Name { get; init; } = null!;
    public string AccountType { get; init; } = null!;
    public string FinancialClass { get; init; } = null!;
    public decimal CurrentBalance { get; init; }
    public decimal OpeningBalance { get; init; }
    public string CurrencyCode { get; init; } = null!;
    public string Status { get; init; } = null!;
    public bool ShowInBanking { get; init; } = true;
    public string? InstitutionName { get; init; }
    public string? AccountNumberMasked { get; init; }
    public string? Notes { get; init; }
    public string UsageType { get; init; } = "Personal";
    public bool IncludeInNetWorth { get; init; } = true;
    public bool NegateStatementAmounts { get; init; }
    public bool HasCredentials { get; init; }
    public DateTime? LastSyncDate { get; init; }
    public bool HasBankConnection { get; init; }
    public string? AccountUrl { get; init; }

    /// <summary>
    /// Nullable so these figures can be absent rather than zero.
    /// </summary>
    public decimal? BankBalance { get; init; }
    public decimal? ReconciledBalance { get; init; }
    public decimal? Difference { get; init; }
}
