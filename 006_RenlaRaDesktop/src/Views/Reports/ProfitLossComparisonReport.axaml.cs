using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    private bool _isSyncingScroll;

    public ProfitLossComparisonReport()
    {
        InitializeComponent();
    }

    // OnLoaded is the one in ProfitLossComparisonReport.ScrollSync.cs (it initializes the view model and links the scrollers).

    /// <summary>
    /// Toggle section/group expansion when the user clicks an
    /// <c>OT Income</c> / <c>OT Expenses</c> header, or a group sub-header
    /// inside the comparison grid. Wired in axaml via
    /// <c>PointerPressed="OnComparisonRowPressed"</c> on the row Border.
    /// </summary>
    private void OnComparisonRowPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Only row Borders whose Tag holds a ComparisonLineItem react. Presses on other elements,
        // or before a tag is bound, fall through untouched.
        if (sender is not Border border || border.Tag is not ComparisonLineItem row)
        {
            return;
        }

        if (DataContext is not ProfitLossComparisonViewModel vm)
        {
            return;
        }

        // The section check runs first, so a row flagged as both section and group header toggles
        // only its section key.
        if (row.IsSectionHeader && row.SectionKey is not null)
        {
            vm.ToggleSection(row.SectionKey);
            // Marking the press handled stops it bubbling, so outer handlers don't also act on the
            // same click.
            e.Handled = true;
        }
        else if (row.IsGroupHeader && row.GroupKey is not null)
        {
            // Group keys go through the same ToggleSection call as section keys, so the two share
            // one key space.
            vm.ToggleSection(row.GroupKey);
            e.Handled = true;
        }
    }
}
