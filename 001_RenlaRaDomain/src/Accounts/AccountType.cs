namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Financial classification for accounting purposes
/// </summary>
public enum FinancialClass
{
    /// <summary>Something you own - bank account, investment, property</summary>
    Asset = 0,
    /// <summary>What you owe - credit card, loan, mortgage</summary>
    Liability = 1
}

/// <summary>
/// Specific account types that derive their financial classification
/// </summary>
public enum AccountType
{
    // === Asset Types ===

    // Depository accounts
    Checking = 0,
    /// <summary>
    /// Asset and liability values are interleaved by number range; FinancialClass lists asset types
    /// explicitly, so any new type counts as a liability unless it is added to that list.
    /// </summary>
    Savings = 1,
    Cash = 2,
    MoneyMarket = 3,

    // Investment accounts
    Brokerage = 30,
    TraditionalIRA = 31,
    RothIRA = 32,
    Account401k = 33,
    Account403b = 34,
    Plan529 = 35,
    HSA = 36,
    CryptoWallet = 37,
    RSU = 38,

    // Property and other assets
    RealEstate = 50,
    Vehicle = 51,
    OtherAsset = 52,
    /// <summary>
    /// Counted as an asset in Account.FinancialClass.
    /// </summary>
    AccountsReceivable = 60,  // Receivable from customers

    // === Liability Types ===

    // Credit accounts
    CreditCard = 10,
    LineOfCredit = 11,

    // Loan accounts
    Mortgage = 20,
    AutoLoan = 21,
    StudentLoan = 22,
    PersonalLoan = 23,
    HELOC = 24,  // Home Equity Line of Credit

    // Payable
    AccountsPayable = 61,  // Payable to vendors
    /// <summary>
    /// Any type not listed as an asset in Account.FinancialClass, including this one, falls into
    /// Liability.
    /// </summary>
    OtherLiability = 70
}

/// <summary>
/// Usage type for personal vs business
/// </summary>
public enum UsageType
{
    Personal = 0,
    Business = 1,
    Both = 2
}
