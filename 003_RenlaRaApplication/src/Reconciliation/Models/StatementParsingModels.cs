namespace RenlaRa.Application.Reconciliation.Models;

/// <summary>
/// Type of bank statement document.
/// </summary>
public enum StatementType
{
    /// <summary>
    /// Unable to determine the statement type.
    /// </summary>
    Unknown,

    /// <summary>
    /// Checking account statement.
    /// </summary>
    Checking,

    /// <summary>
    /// Savings account statement.
    /// </summary>
    Savings,

    /// <summary>
    /// Credit card statement.
    /// </summary>
    CreditCard,

    /// <summary>
    /// Investment account statement.
    /// </summary>
    Investment,

    /// <summary>
    /// Loan statement.
    /// </summary>
    Loan
}

/// <summary>
/// Direction of transaction for statement reconciliation.
/// </summary>
public enum StatementTransactionType
{
    /// <summary>
    /// Money going out — debit / withdrawal / charge / bill payment.
    /// </summary>
    Debit,

    /// <summary>
    /// Money coming in — credit / deposit / refund / payment received.
    /// </summary>
    Credit
}
