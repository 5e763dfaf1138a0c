namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Categories of QBO accounts for mapping to RenlaRa account types.
/// </summary>
public enum QboAccountCategory
{
    /// <summary>Checking, Savings, Money Market, Cash, Petty Cash</summary>
    BankAccount = 0,

    /// <summary>Credit Card</summary>
    CreditCard = 1,

    /// <summary>Accounts Receivable</summary>
    AccountsReceivable = 2,

    /// <summary>Accounts Payable</summary>
    AccountsPayable = 3,

    /// <summary>Long Term Loan, Equipment Loan</summary>
    Loan = 4,

    /// <summary>Clearing, Suspense, Opening Balance Equity</summary>
    HoldingAccount = 5,

    /// <summary>Income, Expense accounts</summary>
    ExpenseOrIncome = 6,

    /// <summary>Other account types</summary>
    Other = 7,

    /// <summary>Equity accounts (the QBO readers here file equity under ExpenseOrIncome)</summary>
    Equity = 8,

    /// <summary>No category known</summary>
    None = 9,

    /// <summary>Non-posting accounts (estimates, purchase orders)</summary>
    NonPosting = 10,

    /// <summary>Debit-side flow accounts</summary>
    Debit = 11
}
