using RenlaRa.Domain.Billing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// Select item for payment method filter (null = "All").
/// </summary>
public record PaymentMethodFilterItem(PaymentMethod? Method, string DisplayName);

/// <summary>
/// Select item for payment link filter. Value: true=linked, false=not linked, null=All.
/// </summary>
public record LinkFilterItem(bool? Value, string DisplayName);
