/*
 * Passes this control's top-level window to an ImportWizardViewModel data context, repeating the
 * assignment both on data-context change and on visual-tree attachment because either event may
 * come first.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Import;

namespace RenlaRa.Desktop.Views.Import;

/// <summary>
/// The multi-step import wizard view.
/// </summary>
public partial class ImportWizard : UserControl
{
    public ImportWizard()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Before attachment GetTopLevel returns null, so this assignment can be null; the attach
        // override fills it in later.
        if (DataContext is ImportWizardViewModel vm)
            vm.TopLevel = TopLevel.GetTopLevel(this);
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        if (DataContext is ImportWizardViewModel vm)
            vm.TopLevel = TopLevel.GetTopLevel(this);
    }
}
