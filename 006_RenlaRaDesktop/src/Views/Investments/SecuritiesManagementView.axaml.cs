/*
 * Avalonia user control whose code-behind only loads its markup-defined layout on construction.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace RenlaRa.Desktop.Views.Investments;

public partial class SecuritiesManagementView : UserControl
{
    public SecuritiesManagementView() => InitializeComponent();
}
