using RenlaRa.Domain.Common;



namespace RenlaRa.Domain.Billing;

/// <summary>
/// Represents how a bill is paid
/// </summary>
public enum PaymentMethod
{
    /// <summary>
    /// Values are implicit and start at zero, so inserting a member before Other shifts every
    /// stored number after it; Other stays fixed at 99.
    /// </summary>
    Unknown,
    BankTransfer,
    CreditCard,
    DebitCard,
    Check,
    Cash,
    OnlinePayment,
    AutoPay,
    WireTransfer,
    MoneyOrder,
    Other = 99
}
