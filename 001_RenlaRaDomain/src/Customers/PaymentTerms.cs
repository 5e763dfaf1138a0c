namespace RenlaRa.Domain.Customers;

/// <summary>
/// Enumeration of standard payment terms for invoicing.
/// </summary>
public enum PaymentTerms
{
    /// <summary>
    /// Each value equals its number of days until payment is due, so Net30 is 30; DueOnReceipt is 0
    /// and Custom is -1, so neither can be read as a day count.
    /// </summary>
    DueOnReceipt = 0,
    Net10 = 10,
    Net15 = 15,
    Net30 = 30,
    Net45 = 45,
    Net60 = 60,
    Net90 = 90,
    Custom = -1
}
