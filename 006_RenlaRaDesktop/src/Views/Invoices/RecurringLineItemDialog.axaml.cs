using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Invoices;

/// <summary>
/// Simple add/edit dialog for a recurring invoice line item.
/// </summary>
public partial class RecurringLineItemDialog : UserControl
{
    /// <summary>
    /// Loads the paired XAML at runtime; without this call the control renders empty.
    /// </summary>
    public RecurringLineItemDialog() => AvaloniaXamlLoader.Load(this);
}
