/*
 * Hides optional labels in the filter-tabs row and the header row when either row lacks width, and
 * shows them again when space returns. On load, a deferred pass records each label's width plus
 * its gap as the width hiding it frees. It then subscribes to both rows' size changes and runs
 * each collapse pass once. Each pass adds back the recorded widths of already-hidden labels to get
 * the full-width requirement, then hides labels in array order until the freed width covers the
 * overflow.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace RenlaRa.Desktop.Views.Banking;

public partial class BankingCenterView : UserControl
{
    private void OnViewLoaded(object? sender, RoutedEventArgs e)
    {
        // Stops a repeated Loaded event from building the arrays again and subscribing the size
        // handlers twice.
        if (_collapseInitialized) return;
        _collapseInitialized = true;

        // Array order is hide order: earlier entries are hidden first and shown last.
        _collapseTexts =
        [
            AllowSortingText,
            MemoText,
            CategoryReviewText,
            SplitsText,
            UncategorizedText
        ];
        _headerCollapseElements =
        [
            ConnectBankText, MigrateQboText, ImportFileText, ExportText, RulesText,
            SyncTextWrapper, ReloadText, HideEmptyText, HideZeroText
        ];

        // Posted at Loaded priority so the widths are read after layout has run.
        Dispatcher.UIThread.Post(() =>
        {
            _collapseSavings = new double[_collapseTexts.Length];
            for (int i = 0; i < _collapseTexts.Length; i++)
                _collapseSavings[i] = _collapseTexts[i].Bounds.Width + 6;

            _headerCollapseSavings = new double[_headerCollapseElements.Length];
            for (int i = 0; i < _headerCollapseElements.Length; i++)
            {
                // Uses the parent StackPanel's spacing as the gap, or 6 when the parent is not a
                // StackPanel.
                var spacing = (_headerCollapseElements[i].Parent as StackPanel)?.Spacing ?? 6;
                _headerCollapseSavings[i] = _headerCollapseElements[i].Bounds.Width + spacing;
            }

            // Subscribes only now, so the handlers never run before the width arrays exist.
            FilterTabsRow.SizeChanged += FilterTabsRow_SizeChanged;
            HeaderRow.SizeChanged += HeaderRow_SizeChanged;

            ApplyToggleCollapse();
            ApplyHeaderCollapse();
        }, DispatcherPriority.Loaded);
    }

    private void FilterTabsRow_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        ApplyToggleCollapse();
    }

    private void ApplyToggleCollapse()
    {
        if (_collapseTexts is null || _collapseSavings is null) return;

        double available = FilterTabsRow.Bounds.Width;
        if (available <= 0) return;

        for (int i = 0; i < _collapseTexts.Length; i++)
        {
            // Hidden labels keep their last measured width, because a hidden label's width can't
            // be read.
            if (_collapseTexts[i].IsVisible)
                _collapseSavings[i] = _collapseTexts[i].Bounds.Width + 6;
        }

        double tabsWidth = 0;
        var tabs = FilterTabsPanel.Children;
        for (int i = 0; i < tabs.Count; i++)
        {
            tabsWidth += tabs[i].DesiredSize.Width;
            // Adds an 8-unit gap between each pair of tabs, so n tabs get n−1 gaps.
            if (i < tabs.Count - 1) tabsWidth += 8;
        }

        double scrollViewportWidth = FilterTogglesScrollViewer.Bounds.Width;
        double collapsedSavings = 0;
        for (int i = 0; i < _collapseTexts.Length; i++)
        {
            if (!_collapseTexts[i].IsVisible)
                collapsedSavings += _collapseSavings[i];
        }
        // The viewport holds only the visible toggles; adding the widths of hidden labels gives
        // the width with every label shown.
        double currentTogglesContentWidth = scrollViewportWidth + collapsedSavings;

        double totalNeeded = tabsWidth + currentTogglesContentWidth + 8;
        // Example: 300 of tabs, 400 of toggles and an 8 gap need 708; with 650 available, the
        // excess is 58. With label widths 40, 30, 25, the first two are hidden (40, then 70 ≥ 58)
        // and the third stays visible.
        double excess = totalNeeded - available;

        double collapsed = 0;
        for (int i = 0; i < _collapseTexts.Length; i++)
        {
            // If the excess is zero or less, every label is shown again.
            if (excess > collapsed)
            {
                _collapseTexts[i].IsVisible = false;
                collapsed += _collapseSavings[i];
            }
            else
            {
                _collapseTexts[i].IsVisible = true;
            }
        }
    }

    private void HeaderRow_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        ApplyHeaderCollapse();
    }

    private void ApplyHeaderCollapse()
    {
        if (_headerCollapseElements is null || _headerCollapseSavings is null) return;

        double available = HeaderRow.Bounds.Width;
        if (available <= 0) return;

        for (int i = 0; i < _headerCollapseElements.Length; i++)
        {
            if (_headerCollapseElements[i].IsVisible)
            {
                double spacing = (_headerCollapseElements[i].Parent as StackPanel)?.Spacing ?? 6;
                _headerCollapseSavings[i] = _headerCollapseElements[i].Bounds.Width + spacing;
            }
        }

        // Uses the first child's desired width; this assumes HeaderRow has at least one child.
        double logoWidth = HeaderRow.Children[0].DesiredSize.Width;
        double filtersPanelWidth = HeaderFiltersPanel.DesiredSize.Width;
        double actionsPanelWidth = HeaderActionsPanel.DesiredSize.Width;

        double collapsedSavings = 0;
        for (int i = 0; i < _headerCollapseElements.Length; i++)
        {
            if (!_headerCollapseElements[i].IsVisible)
                collapsedSavings += _headerCollapseSavings[i];
        }

        // Desired sizes shrink as labels hide, so the hidden labels' widths are added back, as in
        // the toggle pass.
        double totalNeeded = logoWidth + filtersPanelWidth + actionsPanelWidth + collapsedSavings;
        double excess = totalNeeded - available;

        double collapsed = 0;
        for (int i = 0; i < _headerCollapseElements.Length; i++)
        {
            if (excess > collapsed)
            {
                _headerCollapseElements[i].IsVisible = false;
                collapsed += _headerCollapseSavings[i];
            }
            else
            {
                _headerCollapseElements[i].IsVisible = true;
            }
        }
    }

    /// <summary>
    /// Cleans up event subscriptions when the view is detached from the visual tree,
    /// critical for preventing memory leaks during rapid view switches.
    /// </summary>
    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        if (_previousViewModel != null)
        {
            _previousViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // Clearing the flag lets the next Loaded event measure again and subscribe again.
        if (_collapseInitialized)
        {
            FilterTabsRow.SizeChanged -= FilterTabsRow_SizeChanged;
            HeaderRow.SizeChanged -= HeaderRow_SizeChanged;
            _collapseInitialized = false;
        }

        base.OnDetachedFromVisualTree(e);
    }
}
