/*
 * Maps each payment method to a readable label for display, with a fallback for values that have
 * no listed case.
 */
namespace RenlaRa.Domain.Billing;

public static class PaymentMethodExtensions
{
    /// <summary>
    /// Any value outside the listed cases, such as a numeric value with no named member, falls back
    /// to the enum's ToString text.
    /// </summary>
    public static string GetDisplayName(this PaymentMethod method) => method switch
    {
        PaymentMethod.Unknown => "Unknown",
        PaymentMethod.BankTransfer => "Bank Transfer (ACH)",
        PaymentMethod.CreditCard => "Credit Card",
        PaymentMethod.DebitCard => "Debit Card",
        PaymentMethod.Check => "Check",
        PaymentMethod.Cash => "Cash",
        PaymentMethod.OnlinePayment => "Online Payment",
        PaymentMethod.AutoPay => "Auto-Pay",
        PaymentMethod.WireTransfer => "Wire Transfer",
        PaymentMethod.MoneyOrder => "Money Order",
        PaymentMethod.Other => "Other",
        _ => method.ToString()
    };
}
