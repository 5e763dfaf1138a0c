namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Extension methods for transaction code operations.
/// </summary>
public static class TransactionCodeExtensions
{
    /// <summary>
    /// Determines if this transaction type increases the account balance.
    /// </summary>
    public static bool IsTypicallyCredit(this TransactionCode code) => code switch
    {
        TransactionCode.Credit => true,
        TransactionCode.Interest => true,
        TransactionCode.Dividend => true,
        TransactionCode.Deposit => true,
        TransactionCode.Refund => true,
        TransactionCode.DirectDeposit => true,
        _ => false
    };

    /// <summary>
    /// Determines if this transaction type decreases the account balance.
    /// </summary>
    public static bool IsTypicallyDebit(this TransactionCode code) => code switch
    {
        TransactionCode.Debit => true,
        TransactionCode.Check => true,
        TransactionCode.ATM => true,
        TransactionCode.POS => true,
        TransactionCode.Wire => true,
        TransactionCode.ACH => true,
        TransactionCode.BillPay => true,
        TransactionCode.Fee => true,
        TransactionCode.ServiceCharge => true,
        TransactionCode.Cash => true,
        TransactionCode.Payment => true,
        _ => false
    };

    /// <summary>
    /// Determines if this transaction type can be either credit or debit depending on context.
    /// </summary>
    public static bool IsTransfer(this TransactionCode code) => code is TransactionCode.Transfer;

    /// <summary>
    /// Checks if the transaction code represents a fee or charge.
    /// </summary>
    public static bool IsFeeOrCharge(this TransactionCode code) => code is TransactionCode.Fee or TransactionCode.ServiceCharge;
}
