/*
 * Holds a shared items-panel template that stacks items vertically, eight units apart.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace RenlaRa.Desktop.Views.Payees;

public partial class PayeesView : UserControl
{
    /// <summary>
    /// Static and shared, but each Build call creates a fresh StackPanel.
    /// </summary>
    private static readonly FuncTemplate<Panel?> ItemsPanelTemplate =
        new(() => new StackPanel { Spacing = 8 });
}
