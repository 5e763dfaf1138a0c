namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Transaction type/code categorization (similar to MT940 transaction codes)
/// </summary>
public enum TransactionCode
{
    /// <summary>
    /// Standard debit transaction
    /// </summary>
    Debit = 0,

    /// <summary>
    /// Standard credit transaction
    /// </summary>
    Credit = 1,

    /// <summary>
    /// Check/cheque transaction
    /// </summary>
    Check = 2,

    /// <summary>
    /// Cash withdrawal (ATM or teller)
    /// </summary>
    ATM = 3,

    /// <summary>
    /// Point of sale / debit card transaction
    /// </summary>
    POS = 4,

    /// <summary>
    /// Wire transfer
    /// </summary>
    Wire = 5,

    /// <summary>
    /// ACH payment or deposit
    /// </summary>
    ACH = 6,

    /// <summary>
    /// Bill payment
    /// </summary>
    BillPay = 7,

    /// <summary>
    /// Interest income or charge
    /// </summary>
    Interest = 8,

    /// <summary>
    /// Dividend payment
    /// </summary>
    Dividend = 9,

    /// <summary>
    /// Fee charge
    /// </summary>
    Fee = 10,

    /// <summary>
    /// Service charge
    /// </summary>
    ServiceCharge = 11,

    /// <summary>
    /// Deposit (non-check)
    /// </summary>
    Deposit = 12,

    /// <summary>
    /// Transfer between accounts
    /// </summary>
    Transfer = 13,

    /// <summary>
    /// Refund
    /// </summary>
    Refund = 14,

    /// <summary>
    /// Direct deposit
    /// </summary>
    DirectDeposit = 15,

    /// <summary>
    /// Cash receive or hand out
    /// </summary>
    Cash = 16,

    /// <summary>
    /// Payment (generic)
    /// </summary>
    Payment = 17,

    /// <summary>
    /// Unknown/other
    /// </summary>
    Other = 99
}
