/*
 * Avalonia user control whose constructor builds its layout from the paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Investments;

public partial class InvestmentsView : UserControl
{
    public InvestmentsView()
    {
        // Without this call the control shows none of its markup.
        InitializeComponent();
    }
}
