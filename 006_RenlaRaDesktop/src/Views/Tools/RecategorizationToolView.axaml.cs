/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Tools;

public partial class RecategorizationToolView : UserControl
{
    public RecategorizationToolView()
    {
        InitializeComponent();
    }
}
