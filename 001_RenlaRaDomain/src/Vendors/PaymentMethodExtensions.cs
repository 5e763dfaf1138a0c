namespace RenlaRa.Domain.Vendors;

/// <summary>
/// Extension methods for PaymentMethod enum.
/// </summary>
public static class PaymentMethodExtensions
{
    /// <summary>
    /// Gets the display-friendly name for the payment method.
    /// </summary>
    /// <param name="method">The payment method.</param>
    /// <returns>A display-friendly name.</returns>
    public static string ToDisplayName(this PaymentMethod method) => method switch
    {
        PaymentMethod.Check => "Check",
        PaymentMethod.ACH => "Bank Transfer (ACH)",
        PaymentMethod.Wire => "Wire Transfer",
        PaymentMethod.CreditCard => "Credit Card",
        PaymentMethod.DebitCard => "Debit Card",
        PaymentMethod.Cash => "Cash",
        PaymentMethod.PayPal => "PayPal",
        PaymentMethod.Venmo => "Venmo",
        PaymentMethod.Zelle => "Zelle",
        PaymentMethod.Other => "Other",
        _ => method.ToString()
    };
}
