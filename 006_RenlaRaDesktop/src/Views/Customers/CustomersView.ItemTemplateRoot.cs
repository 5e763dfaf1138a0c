/*
 * Creates a new StackPanel on each call, with 8 units between children.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Customers;

public partial class CustomersView : UserControl
{
    private static StackPanel BuildItemTemplateRoot()
    {
        return new StackPanel { Spacing = 8 };
    }
}
