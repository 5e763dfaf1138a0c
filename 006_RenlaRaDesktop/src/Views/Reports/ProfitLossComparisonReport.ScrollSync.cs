/*
 * Once the control has loaded, initializes the profit/loss comparison view model when it is the
 * data context, then ties the vertical offsets of the category and data scroll viewers together so
 * scrolling one moves the other. The shared _isSyncingScroll flag stops one handler's offset
 * change from re-entering the other handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        if (DataContext is ProfitLossComparisonViewModel viewModel)
        {
            // Awaited before the scrollers are looked up, so scroll syncing is attached only after
            // initialization completes.
            await viewModel.InitializeAsync();
        }

        var categoryScroller = this.FindControl<ScrollViewer>("CategoryScroller");
        var dataScroller = this.FindControl<ScrollViewer>("DataScroller");

        // If either named scroller is not found, no syncing is set up.
        if (categoryScroller != null && dataScroller != null)
        {
            dataScroller.ScrollChanged += (_, _) =>
            {
                if (_isSyncingScroll)
                {
                    return;
                }

                // While this assignment runs, the flag makes the category handler return early if
                // it fires.
                _isSyncingScroll = true;
                // Only Y is copied, so each viewer keeps its own horizontal offset.
                categoryScroller.Offset = new Vector(categoryScroller.Offset.X, dataScroller.Offset.Y);
                _isSyncingScroll = false;
            };

            categoryScroller.ScrollChanged += (_, _) =>
            {
                if (_isSyncingScroll)
                {
                    return;
                }

                _isSyncingScroll = true;
                dataScroller.Offset = new Vector(dataScroller.Offset.X, categoryScroller.Offset.Y);
                _isSyncingScroll = false;
            };
        }
    }
}
