namespace RenlaRa.Domain.Accounts.TypeData;

/// <summary>
/// Value-equality record; every property is optional or false except CostBasisMethod, which starts
/// as "AverageCost", so setting it to null must be explicit. YtdContributions and
/// EmployerYtdContributions are kept apart, so a limit check against ContributionLimit reads only
/// the employee figure, e.g. 20000 employee plus 5000 employer compares 20000 to the limit.
/// </summary>
public record InvestmentAccountData
{
    /// <summary>True if the account has a tax-advantaged wrapper (IRA, 401k, HSA, etc.).</summary>
    public bool TaxAdvantaged { get; init; }

    /// <summary>Annual contribution limit for the account type.</summary>
    public decimal? ContributionLimit { get; init; }

    /// <summary>Plan / custodian name (e.g. "Fidelity", "Vanguard", "Schwab").</summary>
    public string? PlanProvider { get; init; }

    /// <summary>Employer match as a percentage of contributions (e.g. 0.05 = 5%).</summary>
    public decimal? EmployerMatchPercent { get; init; }

    /// <summary>Cost basis tracking method, "AverageCost" by default.</summary>
    public string? CostBasisMethod { get; init; } = "AverageCost";

    /// <summary>Whether dividends are automatically reinvested.</summary>
    public bool DividendReinvest { get; init; }

    /// <summary>Primary beneficiary name (IRA / 401k).</summary>
    public string? Beneficiary { get; init; }

    /// <summary>True if positions are synced live from SnapTrade.</summary>
    public bool IsSnapTradeSync { get; init; }

    /// <summary>SnapTrade user connection ID when IsSnapTradeSync is true.</summary>
    public string? SnapTradeConnectionId { get; init; }

    /// <summary>IRS annual contribution limit for participants age 50+ (catch-up eligible).</summary>
    public decimal? CatchUpContributionLimit { get; init; }

    /// <summary>Cumulative employee contributions for the tax year, used to track progress toward ContributionLimit.</summary>
    public decimal? YtdContributions { get; init; }

    /// <summary>Cumulative employer match/contributions for the tax year, tracked separately from employee contributions.</summary>
    public decimal? EmployerYtdContributions { get; init; }
}
