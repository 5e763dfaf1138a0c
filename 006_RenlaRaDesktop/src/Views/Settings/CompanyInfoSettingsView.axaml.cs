/*
 * Avalonia user control whose constructor loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Settings;

public partial class CompanyInfoSettingsView : UserControl
{
    public CompanyInfoSettingsView()
    {
        InitializeComponent();
    }
}
