/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.License;

public partial class LicenseStatusView : UserControl
{
    public LicenseStatusView()
    {
        InitializeComponent();
    }
}
