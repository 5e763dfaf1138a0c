/*
 * Caps the height of the named account-list scroll viewer on each layout measure, so that the list
 * fits in the dialog's available height and leaves 210 units for the rest of the content.
 */
using System;
using Avalonia.Controls;
using Avalonia.Layout;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class SimpleFinAccountMappingDialog : UserControl
{
    private ScrollViewer? _scrollViewer;

    public SimpleFinAccountMappingDialog()
    {
        InitializeComponent();
    }

    protected override Avalonia.Size MeasureOverride(Avalonia.Size availableSize)
    {
        if (_scrollViewer is null)
        {
            // The lookup is retried on each measure until the control is found, and then it is
            // cached.
            _scrollViewer = this.FindControl<ScrollViewer>("AccountListScrollViewer");
        }

        // A height of zero or an unbounded height gives no limit to derive a cap from.
        if (_scrollViewer is not null && availableSize.Height > 0 && !double.IsInfinity(availableSize.Height))
        {
            // For example, 500 gives 290, while 300 gives 90, which is raised to the 120 floor.
            var maxHeight = Math.Max(120, availableSize.Height - 210);
            // The cap is written only when it is unset or differs by more than 1, which avoids
            // triggering layout again for tiny changes.
            if (double.IsPositiveInfinity(_scrollViewer.MaxHeight) || Math.Abs(_scrollViewer.MaxHeight - maxHeight) > 1)
            {
                _scrollViewer.MaxHeight = maxHeight;
            }
        }

        return base.MeasureOverride(availableSize);
    }
}
