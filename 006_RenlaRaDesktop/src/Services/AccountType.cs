namespace RenlaRa.Desktop.Services;

/// <summary>
/// Account types supported by RenlaRa
/// </summary>
public enum AccountType
{
    // Cash & Banking
    Checking,
    /// <summary>
    /// Members carry implicit numbers by position, so inserting one shifts every later value.
    /// </summary>
    Savings,
    MoneyMarket,
    Cash,

    // Credit
    CreditCard,
    /// <summary>
    /// New members are safest appended at the end, after OtherLiability.
    /// </summary>
    LineOfCredit,

    // Investments
    Brokerage,
    TraditionalIRA,
    RothIRA,
    Account401k,
    Account403b,
    Plan529,
    HSA,
    CryptoWallet,
    RSU,

    // Loans
    Mortgage,
    AutoLoan,
    StudentLoan,
    PersonalLoan,
    HELOC,

    // Other Assets
    RealEstate,
    Vehicle,
    OtherAsset,

    // Receivables/Payables
    AccountsReceivable,
    AccountsPayable,
    OtherLiability
}
