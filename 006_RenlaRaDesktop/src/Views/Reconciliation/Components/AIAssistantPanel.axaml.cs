/*
 * Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class AIAssistantPanel : UserControl
{
    public AIAssistantPanel()
    {
        // Builds child controls from the paired markup file.
        InitializeComponent();
    }
}
