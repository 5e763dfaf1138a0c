/*
 * Backs an Avalonia user control whose constructor only builds its markup-defined content.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class DiscrepancyExplanation : UserControl
{
    public DiscrepancyExplanation()
    {
        InitializeComponent();
    }
}
