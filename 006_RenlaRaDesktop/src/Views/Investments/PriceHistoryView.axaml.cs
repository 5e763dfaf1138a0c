/*
 * Hands the control's TopLevel to its PriceHistoryViewModel at two moments, when the data context
 * changes and when the control is attached to the visual tree, so the view model receives it
 * whichever of the two happens later.
 */
using System;
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Investments;

public partial class PriceHistoryView : UserControl
{
    public PriceHistoryView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is ViewModels.Investments.PriceHistoryViewModel vm)
        {
            vm.TopLevel = TopLevel.GetTopLevel(this);
        }
    }

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        if (DataContext is ViewModels.Investments.PriceHistoryViewModel vm)
        {
            // Repeated here because TopLevel.GetTopLevel returns null until the control is in the
            // visual tree, so an earlier assignment made in OnDataContextChanged may have stored
            // null.
            vm.TopLevel = TopLevel.GetTopLevel(this);
        }
    }
}
