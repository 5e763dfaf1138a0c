/*
 * Builds the whole reconciliation center view in code and connects each part to the view model
 * through bindings by property name. BuildContent stacks layers in one root grid: the main page
 * with its header and account list, then a busy overlay, the two workspaces, and three dialog
 * overlays. Later children draw over earlier ones, so each layer covers the page while its bound
 * boolean is true. CreateGroupModeButton makes the pills that drive GroupMode. BindResource ties
 * colours to theme resources by key. No DataContext is set here, so every binding path resolves
 * against the DataContext the control inherits.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Desktop.Views.Loans;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationCenterView : UserControl
{
    /// <summary>
    /// Builds the full tree and assigns it to Content, replacing any previous tree, so it is meant
    /// to run once before the view is shown. The card template is both returned for local use and
    /// stored in the control's resources under a fixed key, where code or templates below this
    /// control can look it up by that key.
    /// </summary>
    private void BuildContent()
    {
        IDataTemplate accountCardTemplate = CreateAccountCardTemplate();
        Resources["ReconciliationAccountCardTemplate"] = accountCardTemplate;

        // The root grid has no row or column definitions, so every child added to it fills the
        // same single cell and they stack in the order they are added.
        var rootGrid = new Grid();
        Content = rootGrid;

        // Main content
        var mainGrid = new Grid
        {
            RowDefinitions = new RowDefinitions
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(1, GridUnitType.Star))
            }
        };
        rootGrid.Children.Add(mainGrid);
        // The page is hidden while the start dialog shows. It stays drawn but disabled while the
        // reconciliation workspace is visible, so the opaque workspace covers it and its buttons
        // and list cannot take focus or input underneath.
        mainGrid.Bind(Visual.IsVisibleProperty, new Binding("!IsStartDialogVisible"));
        mainGrid.Bind(InputElement.IsEnabledProperty, new Binding("!IsReconciliationWorkspaceVisible"));

        // Header
        var header = new Border
        {
            Padding = new Thickness(32, 24, 32, 24)
        };
        // Row 0 is Auto and sized to the header. Row 1 is star-sized and gets all remaining height
        // for the list and the overlays that share that row.
        mainGrid.Children.Add(header);
        Grid.SetRow(header, 0);
        BindResource(header, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");
        // Only the bottom edge has thickness, which draws a single divider line under the header.
        header.BorderThickness = new Thickness(0, 0, 0, 1);

        // Three columns: the title sits at the left, the grouping pills are centred in the
        // stretching middle column, and the actions sit at the right.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        header.Child = headerGrid;

        var titlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16
        };
        headerGrid.Children.Add(titlePanel);
        Grid.SetColumn(titlePanel, 0);

        // The glyph is chosen by casting a number to the Symbol enum. The empty-state icon uses
        // the same value, so both show the same glyph at different sizes.
        var titleIcon = new SymbolIcon
        {
            Symbol = (Symbol)81,
            FontSize = 32
        };
        titlePanel.Children.Add(titleIcon);
        BindResource(titleIcon, FAIconElement.ForegroundProperty, "AccentPrimaryBrush");

        var titleTextPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        titlePanel.Children.Add(titleTextPanel);

        var titleText = new TextBlock
        {
            Text = "Reconciliation",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold
        };
        titleTextPanel.Children.Add(titleText);
        BindResource(titleText, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var subtitleText = new TextBlock
        {
            Text = "Match your accounts with bank statements",
            FontSize = 13
        };
        titleTextPanel.Children.Add(subtitleText);
        BindResource(subtitleText, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        // Grouping mode
        var groupModePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        headerGrid.Children.Add(groupModePanel);
        Grid.SetColumn(groupModePanel, 1);

        // All three pills share one GroupName, so checking one unchecks the others and exactly one
        // mode appears selected once GroupMode matches one of them.
        groupModePanel.Children.Add(CreateGroupModeButton("Normal", ReconciliationGroupMode.None));
        groupModePanel.Children.Add(CreateGroupModeButton("By Type", ReconciliationGroupMode.ByAccountType));
        groupModePanel.Children.Add(CreateGroupModeButton("By Bank", ReconciliationGroupMode.ByBank));

        // Actions
        var actionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        headerGrid.Children.Add(actionsPanel);
        Grid.SetColumn(actionsPanel, 2);

        var needsAttentionToggle = new ToggleButton();
        actionsPanel.Children.Add(needsAttentionToggle);
        // ToggleButton.IsChecked binds two-way by default in Avalonia, so clicking the toggle
        // writes ShowNeedsAttentionOnly back to the view model as well as reflecting it.
        needsAttentionToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("ShowNeedsAttentionOnly"));
        needsAttentionToggle.Padding = new Thickness(12, 6, 12, 6);
        needsAttentionToggle.VerticalAlignment = VerticalAlignment.Center;

        var needsAttentionContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        needsAttentionToggle.Content = needsAttentionContent;
        needsAttentionContent.Children.Add(new SymbolIcon
        {
            Symbol = (Symbol)135,
            FontSize = 14
        });
        needsAttentionContent.Children.Add(new TextBlock
        {
            Text = "Needs Attention",
            FontSize = 12
        });

        var refreshButton = new Button();
        actionsPanel.Children.Add(refreshButton);
        // The button's enabled state follows the bound command's CanExecute. Its content is only
        // an icon, with a transparent background.
        refreshButton.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
        refreshButton.Background = Brushes.Transparent;
        refreshButton.Padding = new Thickness(12);

        var refreshIcon = new SymbolIcon
        {
            Symbol = (Symbol)447,
            FontSize = 18
        };
        refreshButton.Content = refreshIcon;
        BindResource(refreshIcon, FAIconElement.ForegroundProperty, "TextSecondaryBrush");

        // Account list
        var scrollViewer = new ScrollViewer();
        mainGrid.Children.Add(scrollViewer);
        Grid.SetRow(scrollViewer, 1);
        // With horizontal scrolling disabled, the content is measured at the viewport width, so
        // the items panel has to fit that width instead of growing sideways.
        scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

        var listPanel = new StackPanel
        {
            Margin = new Thickness(32, 24, 32, 24)
        };
        scrollViewer.Content = listPanel;

        var accountsList = new ItemsControl();
        listPanel.Children.Add(accountsList);
        accountsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredAccounts"));
        // Exactly one of the flat list and the grouped list is visible at a time, chosen by
        // IsGroupedMode. Both stay in the tree, so switching modes does not rebuild either control.
        accountsList.Bind(Visual.IsVisibleProperty, new Binding("!IsGroupedMode"));
        // CreateAccountsPanel is called whenever the ItemsControl needs a panel for its items, so
        // each list instance gets its own panel.
        accountsList.ItemsPanel = new FuncTemplate<Panel?>(CreateAccountsPanel);
        accountsList.ItemTemplate = accountCardTemplate;

        var groupsList = new ItemsControl();
        listPanel.Children.Add(groupsList);
        groupsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("AccountGroups"));
        groupsList.Bind(Visual.IsVisibleProperty, new Binding("IsGroupedMode"));
        // The template ignores the item and the flag it receives and builds a fresh group view.
        // That view reads its group from the DataContext the ItemsControl sets to each
        // ReconciliationAccountGroupViewModel.
        groupsList.ItemTemplate = new FuncDataTemplate<ReconciliationAccountGroupViewModel>((_, _) => CreateAccountGroupView());

        // Loading overlay
        var loadingOverlay = new Border();
        // The overlay shares row 1 with the list and is added after it, so while IsLoading is true
        // it covers the list but not the header.
        mainGrid.Children.Add(loadingOverlay);
        Grid.SetRow(loadingOverlay, 1);
        BindResource(loadingOverlay, Border.BackgroundProperty, "DialogOverlayBrush");
        loadingOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));

        var loadingPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 16
        };
        loadingOverlay.Child = loadingPanel;

        var loadingRing = new ProgressRing
        {
            IsIndeterminate = true,
            Width = 48,
            Height = 48
        };
        loadingPanel.Children.Add(loadingRing);
        BindResource(loadingRing, TemplatedControl.ForegroundProperty, "AccentPrimaryBrush");

        var loadingText = new TextBlock
        {
            Text = "Loading accounts..."
        };
        loadingPanel.Children.Add(loadingText);
        BindResource(loadingText, TextBlock.ForegroundProperty, "TextInverseBrush");
        loadingText.FontSize = 14;

        // Empty state
        var emptyState = new Border();
        // Added after the loading overlay in the same row, so when both are visible the empty
        // state draws above it.
        mainGrid.Children.Add(emptyState);
        Grid.SetRow(emptyState, 1);
        // Negating an integer count makes Avalonia convert it to a boolean, so 0 accounts shows
        // the empty state and any positive count hides it. It reads Accounts, not
        // FilteredAccounts, so an empty "Needs Attention" filter does not show this message.
        emptyState.Bind(Visual.IsVisibleProperty, new Binding("!Accounts.Count"));
        emptyState.Bind(InputElement.IsEnabledProperty, new Binding("!IsLoading"));

        var emptyPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 16
        };
        emptyState.Child = emptyPanel;

        var emptyIcon = new SymbolIcon
        {
            Symbol = (Symbol)81,
            FontSize = 48
        };
        emptyPanel.Children.Add(emptyIcon);
        BindResource(emptyIcon, FAIconElement.ForegroundProperty, "TextTertiaryBrush");

        var emptyTitle = new TextBlock
        {
            Text = "No reconcilable accounts",
            FontSize = 16
        };
        emptyPanel.Children.Add(emptyTitle);
        BindResource(emptyTitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var emptyHint = new TextBlock
        {
            Text = "Add a bank account, credit card, or cash account to get started",
            FontSize = 13
        };
        emptyPanel.Children.Add(emptyHint);
        BindResource(emptyHint, TextBlock.ForegroundProperty, "TextTertiaryBrush");

        // Busy overlay
        var busyOverlay = new Border();
        // On the root grid this overlay spans the whole view, header included, while
        // IsPreparingReconciliation is true. Its message comes from PreparingStatusMessage.
        rootGrid.Children.Add(busyOverlay);
        BindResource(busyOverlay, Border.BackgroundProperty, "DialogOverlayBrush");
        busyOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsPreparingReconciliation"));

        var busyPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 16
        };
        busyOverlay.Child = busyPanel;

        var busyRing = new ProgressRing
        {
            IsIndeterminate = true,
            Width = 48,
            Height = 48
        };
        busyPanel.Children.Add(busyRing);
        BindResource(busyRing, TemplatedControl.ForegroundProperty, "AccentPrimaryBrush");

        var busyText = new TextBlock();
        busyPanel.Children.Add(busyText);
        busyText.Bind(TextBlock.TextProperty, new Binding("PreparingStatusMessage"));
        BindResource(busyText, TextBlock.ForegroundProperty, "TextInverseBrush");
        busyText.FontSize = 14;
        busyText.TextAlignment = TextAlignment.Center;

        // Reconciliation workspace
        var reconciliationHost = new Border();
        // The opaque background hides the page beneath while IsReconciliationWorkspaceVisible is
        // true, which is also when the main grid is disabled.
        rootGrid.Children.Add(reconciliationHost);
        BindResource(reconciliationHost, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        reconciliationHost.Bind(Visual.IsVisibleProperty, new Binding("IsReconciliationWorkspaceVisible"));

        var reconciliationView = new ReconciliationView();
        reconciliationHost.Child = reconciliationView;
        // The workspace's DataContext follows ReconciliationViewModel, so replacing that property
        // gives the same view new data without rebuilding it.
        reconciliationView.Bind(StyledElement.DataContextProperty, new Binding("ReconciliationViewModel"));
        reconciliationView.HorizontalAlignment = HorizontalAlignment.Stretch;
        reconciliationView.VerticalAlignment = VerticalAlignment.Stretch;

        // Advanced reconciliation workspace
        var advancedHost = new Border();
        // Added after the workspace host, so if both flags are true the advanced view draws on
        // top. It is inset 32 units inside its opaque host.
        rootGrid.Children.Add(advancedHost);
        BindResource(advancedHost, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        advancedHost.Bind(Visual.IsVisibleProperty, new Binding("IsAdvancedViewVisible"));

        var advancedView = new AdvancedReconciliationView();
        advancedHost.Child = advancedView;
        advancedView.Bind(StyledElement.DataContextProperty, new Binding("AdvancedReconciliationViewModel"));
        advancedView.HorizontalAlignment = HorizontalAlignment.Stretch;
        advancedView.VerticalAlignment = VerticalAlignment.Stretch;
        advancedView.Margin = new Thickness(32);

        // Start reconciliation dialog
        var startDialogOverlay = new Border();
        // Dialog overlays use the dimming brush across the whole view with the dialog centred
        // inside. Their order makes the history dialog draw above the start dialog and the
        // mortgage wizard above both.
        rootGrid.Children.Add(startDialogOverlay);
        BindResource(startDialogOverlay, Border.BackgroundProperty, "DialogOverlayBrush");
        startDialogOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsStartDialogVisible"));

        var startDialog = new StartReconciliationDialog();
        startDialogOverlay.Child = startDialog;
        startDialog.Bind(StyledElement.DataContextProperty, new Binding("StartReconciliationViewModel"));
        startDialog.HorizontalAlignment = HorizontalAlignment.Center;
        startDialog.VerticalAlignment = VerticalAlignment.Center;

        // History dialog
        var historyOverlay = new Border();
        rootGrid.Children.Add(historyOverlay);
        BindResource(historyOverlay, Border.BackgroundProperty, "DialogOverlayBrush");
        historyOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsHistoryDialogVisible"));

        var historyView = new ReconciliationHistoryView();
        historyOverlay.Child = historyView;
        historyView.Bind(StyledElement.DataContextProperty, new Binding("HistoryViewModel"));
        historyView.HorizontalAlignment = HorizontalAlignment.Center;
        historyView.VerticalAlignment = VerticalAlignment.Center;

        // Mortgage wizard dialog
        var mortgageOverlay = new Border();
        rootGrid.Children.Add(mortgageOverlay);
        BindResource(mortgageOverlay, Border.BackgroundProperty, "DialogOverlayBrush");
        mortgageOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsMortgageWizardOpen"));

        var mortgageWizard = new MortgageWizardDialog();
        mortgageOverlay.Child = mortgageWizard;
        mortgageWizard.Bind(StyledElement.DataContextProperty, new Binding("MortgageWizardViewModel"));
        mortgageWizard.HorizontalAlignment = HorizontalAlignment.Center;
        mortgageWizard.VerticalAlignment = VerticalAlignment.Center;
    }

    /// <summary>
    /// Makes one pill for a group mode. Its checked state comes from GroupMode passed through
    /// EnumBooleanConverter with this button's mode as the parameter. Because IsChecked binds
    /// two-way by default, checking the pill sends a value back through the same converter to
    /// GroupMode.
    /// </summary>
    private static RadioButton CreateGroupModeButton(string text, ReconciliationGroupMode mode)
    {
        var radioButton = new RadioButton
        {
            GroupName = "GroupMode",
            Content = text
        };
        // The PillToggle class gives style selectors a way to target these buttons.
        radioButton.Classes.Add("PillToggle");
        radioButton.Bind(ToggleButton.IsCheckedProperty, new Binding("GroupMode")
        {
            Converter = EnumBooleanConverter.Instance,
            ConverterParameter = mode
        });
        return radioButton;
    }

    /// <summary>
    /// Binds a property to a resource looked up by key, instead of reading the resource once.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string resourceKey)
    {
        // GetResourceObservable looks the key up through the control's resource scopes and emits
        // again when the resolved resource changes, such as on a theme switch, so the property
        // keeps following it.
        control.Bind(property, control.GetResourceObservable(resourceKey));
    }
}
