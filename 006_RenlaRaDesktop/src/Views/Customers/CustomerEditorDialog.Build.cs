using Avalonia.Controls;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Desktop.Views.Customers;

public partial class CustomerEditorDialog
{
    /// <summary>
    /// The dialog has no markup; its layout is built in code by BuildLayout.
    /// </summary>
    private void InitializeComponent() => BuildLayout(this);

    private static Control BuildPaymentTermsItem(PaymentTerms terms)
        => new TextBlock { Text = terms.ToDisplayString() };
}
