/*
 * Builds the comparison report screen in code: a filter bar, a toolbar of display options, then a
 * report area that shows either a loading ring or the paper. On the paper, a category column 280
 * wide sits beside a scrolling area of period headers, captions and amounts. Both sides bind to
 * ReportLines.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Views.Reports.Components;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    /// <summary>
    /// Scrolls only with code elsewhere in this class; the vertical bar is hidden so the fixed
    /// category column stays aligned with rows in DataScroller.
    /// </summary>
    private ScrollViewer CategoryScroller;
    /// <summary>
    /// Its horizontal and vertical bars are the only visible scrollbars in the table.
    /// </summary>
    private ScrollViewer DataScroller;

    // The constructor is the one in ProfitLossComparisonReport.axaml.cs.

    /// <summary>
    /// Builds the tree in code; NameScope registration lets lookups by
    /// "CategoryScroller"/"DataScroller" resolve.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };
        Content = root;

        var filterBar = new ReportFilterBar();
        Grid.SetRow(filterBar, 0);
        root.Children.Add(filterBar);

        // Display options toolbar
        var toolbar = new Border
        {
            Padding = new Thickness(24, 8),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        Grid.SetRow(toolbar, 1);
        toolbar[!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush");
        toolbar[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderSubtleBrush");
        root.Children.Add(toolbar);

        var toolbarPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16
        };
        toolbar.Child = toolbarPanel;

        var displayLabel = new TextBlock
        {
            Text = "Display:",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        };
        displayLabel[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        toolbarPanel.Children.Add(displayLabel);

        var displayCombo = new ComboBox
        {
            Width = 130,
            FontSize = 12,
            ItemTemplate = new FuncDataTemplate<PeriodDisplayItem>((_, _) => BuildPeriodDisplayItemTemplate())
        };
        displayCombo[!ItemsControl.ItemsSourceProperty] = new Binding("PeriodDisplayOptions");
        displayCombo[!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedPeriodDisplay");
        toolbarPanel.Children.Add(displayCombo);

        var compareLabel = new TextBlock
        {
            Text = "Compare to:",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        };
        compareLabel[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        toolbarPanel.Children.Add(compareLabel);

        var compareCombo = new ComboBox
        {
            Width = 180,
            FontSize = 12,
            ItemTemplate = new FuncDataTemplate<ComparisonOption>((_, _) => BuildComparisonOptionTemplate())
        };
        compareCombo[!ItemsControl.ItemsSourceProperty] = new Binding("ComparisonOptions");
        compareCombo[!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedComparisonOption");
        toolbarPanel.Children.Add(compareCombo);

        var dollarChangeCheck = new CheckBox
        {
            Content = "$ Change",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        };
        dollarChangeCheck[!ToggleButton.IsCheckedProperty] = new Binding("ShowDollarChange");
        toolbarPanel.Children.Add(dollarChangeCheck);

        var percentChangeCheck = new CheckBox
        {
            Content = "% Change",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        };
        percentChangeCheck[!ToggleButton.IsCheckedProperty] = new Binding("ShowPercentChange");
        toolbarPanel.Children.Add(percentChangeCheck);

        var percentOfRevenueCheck = new CheckBox
        {
            Content = "% of Revenue",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12
        };
        percentOfRevenueCheck[!ToggleButton.IsCheckedProperty] = new Binding("ShowPercentOfIncome");
        toolbarPanel.Children.Add(percentOfRevenueCheck);

        var exportButton = new Button
        {
            Padding = new Thickness(10, 6),
            VerticalAlignment = VerticalAlignment.Center
        };
        exportButton[!Button.CommandProperty] = new Binding("ExportCommand");
        exportButton[!Button.CommandParameterProperty] = new Binding("ExportFormats[0]");
        var exportContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        exportContent.Children.Add(new SymbolIcon
        {
            Symbol = Symbol.ArrowDownload,
            FontSize = 14
        });
        exportContent.Children.Add(new TextBlock
        {
            Text = "CSV",
            FontSize = 13
        });
        exportButton.Content = exportContent;
        toolbarPanel.Children.Add(exportButton);

        // Report area
        var contentGrid = new Grid();
        Grid.SetRow(contentGrid, 2);
        root.Children.Add(contentGrid);

        var loadingBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        loadingBorder[!Visual.IsVisibleProperty] = new Binding("IsLoading");
        var loadingPanel = new StackPanel
        {
            Spacing = 16,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        loadingPanel.Children.Add(new ProgressRing
        {
            IsIndeterminate = true,
            Width = 48,
            Height = 48
        });
        var loadingText = new TextBlock
        {
            Text = "Loading report..."
        };
        loadingText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        loadingPanel.Children.Add(loadingText);
        loadingBorder.Child = loadingPanel;
        contentGrid.Children.Add(loadingBorder);

        var paperBackground = new Border();
        paperBackground.Classes.Add("report-paper-bg");
        paperBackground[!Visual.IsVisibleProperty] = new Binding("!IsLoading");
        contentGrid.Children.Add(paperBackground);

        var paper = new Border
        {
            MaxWidth = 1400,
            Padding = new Thickness(24, 20)
        };
        paper.Classes.Add("report-paper");
        paperBackground.Child = paper;

        var paperPanel = new StackPanel();
        paper.Child = paperPanel;

        var headerPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 16)
        };
        paperPanel.Children.Add(headerPanel);

        var titleText = new TextBlock();
        titleText[!TextBlock.TextProperty] = new Binding("ReportTitle");
        titleText.Classes.Add("report-paper-title");
        headerPanel.Children.Add(titleText);

        var businessText = new TextBlock();
        businessText[!TextBlock.TextProperty] = new Binding("DisplayCompanyName");
        businessText.Classes.Add("report-paper-business");
        headerPanel.Children.Add(businessText);

        var subtitleText = new TextBlock();
        subtitleText[!TextBlock.TextProperty] = new Binding("ReportSubtitle");
        subtitleText.Classes.Add("report-paper-subtitle");
        headerPanel.Children.Add(subtitleText);

        var tableGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("280,*")
        };
        paperPanel.Children.Add(tableGrid);

        // Fixed category column
        var categoryBorder = new Border
        {
            BorderThickness = new Thickness(0, 0, 1, 0),
            ClipToBounds = true
        };
        Grid.SetColumn(categoryBorder, 0);
        categoryBorder[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderDefaultBrush");
        tableGrid.Children.Add(categoryBorder);

        CategoryScroller = new ScrollViewer
        {
            Name = "CategoryScroller",
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        nameScope.Register("CategoryScroller", CategoryScroller);
        categoryBorder.Child = CategoryScroller;

        var categoryPanel = new StackPanel();
        CategoryScroller.Content = categoryPanel;

        var categoryHeader = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        categoryHeader[!Layoutable.HeightProperty] = new Binding("HeaderHeight");
        categoryHeader[!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundTertiaryBrush");
        categoryHeader[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderSubtleBrush");
        categoryPanel.Children.Add(categoryHeader);

        var categoryItems = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ComparisonLineItem>((_, _) => BuildCategoryRowTemplate())
        };
        categoryItems[!ItemsControl.ItemsSourceProperty] = new Binding("ReportLines");
        categoryPanel.Children.Add(categoryItems);

        // Scrollable period data
        DataScroller = new ScrollViewer
        {
            Name = "DataScroller",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Grid.SetColumn(DataScroller, 1);
        nameScope.Register("DataScroller", DataScroller);
        tableGrid.Children.Add(DataScroller);

        var dataPanel = new StackPanel();
        DataScroller.Content = dataPanel;

        var periodHeaders = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(() => BuildHeaderItemsPanel()),
            ItemTemplate = new FuncDataTemplate<PeriodColumn>((_, _) => BuildPeriodHeaderTemplate())
        };
        periodHeaders[!ItemsControl.ItemsSourceProperty] = new Binding("PeriodColumns");
        dataPanel.Children.Add(periodHeaders);

        var periodSubHeaders = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(() => BuildSubHeaderItemsPanel()),
            ItemTemplate = new FuncDataTemplate<PeriodColumn>((_, _) => BuildPeriodSubHeaderTemplate())
        };
        periodSubHeaders[!ItemsControl.ItemsSourceProperty] = new Binding("PeriodColumns");
        periodSubHeaders[!Visual.IsVisibleProperty] = new Binding("ShowSubHeaders");
        dataPanel.Children.Add(periodSubHeaders);

        var dataRows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ComparisonLineItem>((_, _) => BuildDataRowTemplate())
        };
        dataRows[!ItemsControl.ItemsSourceProperty] = new Binding("ReportLines");
        dataPanel.Children.Add(dataRows);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
