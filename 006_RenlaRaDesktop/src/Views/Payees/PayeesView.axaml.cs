/*
 * Avalonia user control whose content is defined entirely in its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Payees;

public partial class PayeesView : UserControl
{
    public PayeesView()
    {
        // Builds the control tree declared in the paired XAML.
        InitializeComponent();
    }
}
