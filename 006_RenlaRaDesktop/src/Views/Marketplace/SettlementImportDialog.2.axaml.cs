/*
 * Window code-behind whose constructor builds the controls declared in its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class SettlementImportDialog : Window
{
    public SettlementImportDialog()
    {
        InitializeComponent();
    }
}
