/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageSummaryWidget : UserControl
{
    public MileageSummaryWidget()
    {
        InitializeComponent();
    }
}
