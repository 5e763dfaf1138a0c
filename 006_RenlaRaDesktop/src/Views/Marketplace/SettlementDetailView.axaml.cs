/*
 * Avalonia user control whose layout comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class SettlementDetailView : UserControl
{
    public SettlementDetailView()
    {
        // Builds the XAML-defined controls; they exist only after this call.
        InitializeComponent();
    }
}
