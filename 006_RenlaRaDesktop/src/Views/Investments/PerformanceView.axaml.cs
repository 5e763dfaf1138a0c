/*
 * Avalonia user control whose constructor only builds its XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Investments;

public partial class PerformanceView : UserControl
{
    public PerformanceView()
    {
        InitializeComponent();
    }
}
