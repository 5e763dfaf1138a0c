namespace RenlaRa.Domain.Vendors;

/// <summary>
/// Preferred payment method for a vendor.
/// </summary>
public enum PaymentMethod
{
    /// <summary>
    /// Numbering starts at 1 and Other is set apart at 99, so zero matches no method.
    /// </summary>
    Check = 1,
    ACH = 2,
    Wire = 3,
    CreditCard = 4,
    DebitCard = 5,
    Cash = 6,
    PayPal = 7,
    Venmo = 8,
    Zelle = 9,
    Other = 99
}
