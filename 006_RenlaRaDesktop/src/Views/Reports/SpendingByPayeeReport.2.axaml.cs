/*
 * Avalonia user control whose constructor builds its interface from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByPayeeReport : UserControl
{
    public SpendingByPayeeReport()
    {
        // Named controls declared in the XAML are unavailable until this call returns.
        InitializeComponent();
    }
}
