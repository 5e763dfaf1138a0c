using RenlaRa.Domain.Billing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// A payment method paired with its display label, for the payment controls.
/// </summary>
public record PaymentMethodItem(PaymentMethod Method, string DisplayName);

/// <summary>A bank account identified by id and name, for the account picker.</summary>
public record AccountItem(Guid Id, string Name, string TypeName)
{
    /// <summary>
    /// Shows the account as its name followed by the type in brackets, e.g. "Main (Checking)".
    /// </summary>
    public string DisplayName => $"{Name} ({TypeName})";
}

/// <summary>A category paired with its display label, for the category picker.</summary>
public record CategoryDropdownItem(Guid Id, string DisplayName);
