namespace RenlaRa.Domain.Accounts.TypeData;

/// <summary>
/// Value-equality record; CreditLimit and Apr are non-nullable, so an unset card reads as a zero
/// limit and zero rate rather than unknown. Day-of-month fields are plain ints and nothing here
/// enforces the 1–31 range or that a day exists in every month.
/// </summary>
public record CreditAccountData
{
    /// <summary>Total credit limit extended by the issuer.</summary>
    public decimal CreditLimit { get; init; }

    /// <summary>Annual Percentage Rate as decimal (e.g. 0.2199 = 21.99%).</summary>
    public decimal Apr { get; init; }

    /// <summary>Minimum payment due each statement cycle.</summary>
    public decimal? MinPayment { get; init; }

    /// <summary>Day of month (1–31) the statement closes.</summary>
    public int? StatementClosingDay { get; init; }

    /// <summary>Day of month (1–31) payment is due.</summary>
    public int? PaymentDueDay { get; init; }

    /// <summary>Annual membership fee.</summary>
    public decimal? AnnualFee { get; init; }

    /// <summary>Name of the rewards program (e.g. "Chase Ultimate Rewards", "Citi ThankYou Points").</summary>
    public string? RewardsProgram { get; init; }

    /// <summary>Base earn rate — points or % per dollar spent (e.g. 1.0 = 1 point per $1, 0.02 = 2% cash back).</summary>
    public decimal? RewardRate { get; init; }

    /// <summary>Card payment network.</summary>
    public string? CardNetwork { get; init; }

    /// <summary>Card expiration date.</summary>
    public DateOnly? ExpirationDate { get; init; }

    /// <summary>Whether the balance is backed by a security deposit (secured credit card).</summary>
    public bool IsSecured { get; init; }

    /// <summary>Security deposit amount for secured cards (typically equal to initial limit).</summary>
    public decimal? SecurityDeposit { get; init; }

    /// <summary>Introductory APR for the first N months (balance transfers or purchases).</summary>
    public decimal? IntroApr { get; init; }

    /// <summary>End date of the introductory period.</summary>
    public DateOnly? IntroAprExpirationDate { get; init; }

    /// <summary>Cash advance / ATM APR, typically higher than purchase APR.</summary>
    public decimal? CashAdvanceApr { get; init; }
}
