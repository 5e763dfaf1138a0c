namespace RenlaRa.Domain.Customers;

/// <summary>
/// Payment terms extension methods for working with PaymentTerms enum.
/// </summary>
public static class PaymentTermsExtensions
{
    /// <summary>
    /// Gets the number of days until payment is due based on payment terms.
    /// </summary>
    /// <param name="terms">The payment terms.</param>
    /// <returns>The number of days until payment is due.</returns>
    public static int ToDays(this PaymentTerms terms) => terms switch
    {
        PaymentTerms.DueOnReceipt => 0,
        PaymentTerms.Net10 => 10,
        PaymentTerms.Net15 => 15,
        PaymentTerms.Net30 => 30,
        PaymentTerms.Net45 => 45,
        PaymentTerms.Net60 => 60,
        PaymentTerms.Net90 => 90,
        PaymentTerms.Custom => 30, // Default for custom, actual value stored separately
        _ => 30
    };

    /// <summary>
    /// Gets a human-readable display string for payment terms.
    /// </summary>
    /// <param name="terms">The payment terms.</param>
    /// <returns>A display string.</returns>
    public static string ToDisplayString(this PaymentTerms terms) => terms switch
    {
        PaymentTerms.DueOnReceipt => "Due on Receipt",
        PaymentTerms.Net10 => "Net 10",
        PaymentTerms.Net15 => "Net 15",
        PaymentTerms.Net30 => "Net 30",
        PaymentTerms.Net45 => "Net 45",
        PaymentTerms.Net60 => "Net 60",
        PaymentTerms.Net90 => "Net 90",
        PaymentTerms.Custom => "Custom",
        _ => $"Net {(int)terms}"
    };

    /// <summary>
    /// Creates payment terms from a number of days (best effort match).
    /// </summary>
    /// <param name="days">Number of days until payment is due.</param>
    /// <returns>The matching PaymentTerms, or Custom if no standard term matches.</returns>
    public static PaymentTerms FromDays(int days) => days switch
    {
        0 => PaymentTerms.DueOnReceipt,
        10 => PaymentTerms.Net10,
        15 => PaymentTerms.Net15,
        30 => PaymentTerms.Net30,
        45 => PaymentTerms.Net45,
        60 => PaymentTerms.Net60,
        90 => PaymentTerms.Net90,
        _ => PaymentTerms.Custom
    };
}
