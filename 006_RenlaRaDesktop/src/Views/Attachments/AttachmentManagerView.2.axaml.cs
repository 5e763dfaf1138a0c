/*
 * Builds the attachment manager screen entirely in code, with no markup: a header with totals, a
 * filter and selection bar, a content area and a viewer overlay, all stacked in one grid. Every
 * count, list, flag and command is a binding path resolved against the inherited DataContext, so
 * the view holds no data of its own and depends on the view model exposing names such as
 * Statistics, SearchText, Attachments and IsViewerOpen. Theme colors come from resource lookups
 * rather than fixed brushes. Two handlers drive the scan dialog directly: one opens it for a row's
 * transaction, the other hides it when the dimmed backdrop is pressed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.ViewModels.Attachments;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Attachments;

public partial class AttachmentManagerView : UserControl
{
    /// <summary>
    /// Icon glyphs for the header badges, search box, delete button, error state and empty state.
    /// Each is cast from a raw number of the icon library's Symbol enum, so changing a number
    /// changes the glyph shown.
    /// </summary>
    private const Symbol AttachmentSymbol = (Symbol)23;
    private const Symbol UnlinkedSymbol = (Symbol)314;
    private const Symbol SearchSymbol = (Symbol)253;
    private const Symbol ClearSearchSymbol = (Symbol)112;
    private const Symbol DeleteSymbol = (Symbol)105;
    private const Symbol ErrorSymbol = (Symbol)425;

    public AttachmentManagerView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Children are added in drawing order, so the overlay, added last, sits above everything else.
    /// Each builder sets its own row. The header and filter bar size to their content, and the
    /// third row takes the remaining height.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };

        root.Children.Add(CreateHeader());
        root.Children.Add(CreateFilterBar());
        root.Children.Add(CreateContentArea());
        root.Children.Add(CreateViewerOverlay());

        Content = root;
    }

    private Control CreateHeader()
    {
        var header = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(24, 16)
        };
        // The border has a bottom edge only (thickness 0,0,0,1), which draws a single line between
        // the header and the filter bar.
        Grid.SetRow(header, 0);
        BindResource(header, Border.BackgroundProperty, "BackgroundElevatedBrush");
        BindResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");

        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var titlePanel = new StackPanel { Spacing = 4 };

        var title = new TextBlock
        {
            Text = "Attachment Manager",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold
        };
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titlePanel.Children.Add(title);

        var subtitle = new TextBlock();
        BindResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // The subtitle is made of inline runs so that only the count and size change. Their
        // FallbackValue text ("0" and "0 B") shows whenever the Statistics path cannot be
        // resolved. The single-space runs added between the pieces sit next to the spaces already
        // inside the literal runs.
        subtitle.Inlines!.Add(new Run("Manage all attachments • "));
        subtitle.Inlines.Add(" ");
        var countRun = new Run();
        countRun.Bind(Run.TextProperty, new Binding("Statistics.TotalCount") { FallbackValue = "0" });
        subtitle.Inlines.Add(countRun);
        subtitle.Inlines.Add(" ");
        subtitle.Inlines.Add(new Run(" files • "));
        subtitle.Inlines.Add(" ");
        var sizeRun = new Run();
        sizeRun.Bind(Run.TextProperty, new Binding("Statistics.TotalSizeFormatted") { FallbackValue = "0 B" });
        subtitle.Inlines.Add(sizeRun);
        titlePanel.Children.Add(subtitle);

        layout.Children.Add(titlePanel);

        var badges = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(badges, 1);

        badges.Children.Add(CreateBadge(
            "AccentLightBrush",
            "AccentPrimaryBrush",
            AttachmentSymbol,
            "Statistics.TotalCount",
            "Total"));

        var unlinkedBadge = CreateBadge(
            "WarningLightBrush",
            "WarningBrush",
            UnlinkedSymbol,
            "Statistics.UnlinkedCount",
            "Unlinked");
        // Visibility uses IsNotNull on the count value, so this badge is hidden only while
        // UnlinkedCount resolves to null.
        unlinkedBadge.Bind(IsVisibleProperty, new Binding("Statistics.UnlinkedCount") { Converter = ObjectConverters.IsNotNull });
        badges.Children.Add(unlinkedBadge);

        layout.Children.Add(badges);

        header.Child = layout;
        return header;
    }

    /// <summary>
    /// One resource key colors the icon, the number and the caption together, while a second key
    /// fills the background. The count binds by path against the badge's inherited DataContext and
    /// falls back to "0" when the path cannot be resolved.
    /// </summary>
    private static Border CreateBadge(string backgroundKey, string foregroundKey, Symbol symbol, string countPath, string label)
    {
        var badge = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8)
        };
        BindResource(badge, Border.BackgroundProperty, backgroundKey);

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        content.Children.Add(CreateIcon(symbol, 16, foregroundKey));

        var count = new TextBlock { FontWeight = FontWeight.SemiBold };
        count.Bind(TextBlock.TextProperty, new Binding(countPath) { FallbackValue = "0" });
        BindResource(count, TextBlock.ForegroundProperty, foregroundKey);
        content.Children.Add(count);

        var caption = new TextBlock { Text = label };
        BindResource(caption, TextBlock.ForegroundProperty, foregroundKey);
        content.Children.Add(caption);

        badge.Child = content;
        return badge;
    }

    private Control CreateFilterBar()
    {
        var filterBar = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(24, 12)
        };
        Grid.SetRow(filterBar, 1);
        BindResource(filterBar, Border.BackgroundProperty, "BackgroundBrush");
        BindResource(filterBar, Border.BorderBrushProperty, "BorderDefaultBrush");

        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var filters = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16
        };

        // The search field is built as a framed grid of icon, text box and clear button. The text
        // box itself has no border and a transparent background, so the outer Border draws the
        // only frame.
        var searchBox = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(8, 0),
            Width = 250
        };
        BindResource(searchBox, Border.BackgroundProperty, "BackgroundElevatedBrush");
        BindResource(searchBox, Border.BorderBrushProperty, "BorderDefaultBrush");

        var searchLayout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };

        var searchIcon = CreateIcon(SearchSymbol, 16, "TextTertiaryBrush");
        searchIcon.VerticalAlignment = VerticalAlignment.Center;
        searchIcon.Margin = new Thickness(0, 0, 8, 0);
        searchLayout.Children.Add(searchIcon);

        var searchText = new TextBox
        {
            Watermark = "Search attachments...",
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(searchText, 1);
        // TextBox.Text binds two-way by default in Avalonia, so each edit writes straight back to
        // SearchText.
        searchText.Bind(TextBox.TextProperty, new Binding("SearchText"));
        searchLayout.Children.Add(searchText);

        var clearSearchButton = new Button
        {
            Padding = new Thickness(4),
            Background = Brushes.Transparent,
            Content = CreateIcon(ClearSearchSymbol, 12, null)
        };
        Grid.SetColumn(clearSearchButton, 2);
        // The clear button is visible only while SearchText is neither null nor empty. It runs
        // ClearFiltersCommand, the same command as the Clear Filters button.
        clearSearchButton.Bind(IsVisibleProperty, new Binding("SearchText") { Converter = StringConverters.IsNotNullOrEmpty });
        clearSearchButton.Bind(Button.CommandProperty, new Binding("ClearFiltersCommand"));
        searchLayout.Children.Add(clearSearchButton);

        searchBox.Child = searchLayout;
        filters.Children.Add(searchBox);

        // Each filter box binds both its option list and its selected item. SelectedItem binds
        // two-way by default, so a choice here writes back to the view model. The placeholder text
        // shows while nothing is selected; the sort box has no placeholder.
        var fileTypeFilter = new ComboBox
        {
            Width = 140,
            PlaceholderText = "File Type",
            ItemTemplate = CreateFileTypeTemplate()
        };
        fileTypeFilter.Bind(ItemsControl.ItemsSourceProperty, new Binding("FileTypeOptions"));
        fileTypeFilter.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedFileType"));
        filters.Children.Add(fileTypeFilter);

        var sortFilter = new ComboBox
        {
            Width = 120,
            ItemTemplate = CreateSortOptionTemplate()
        };
        sortFilter.Bind(ItemsControl.ItemsSourceProperty, new Binding("SortOptions"));
        sortFilter.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedSortOption"));
        filters.Children.Add(sortFilter);

        var linkTypeFilter = new ComboBox
        {
            Width = 140,
            PlaceholderText = "Link Type",
            ItemTemplate = CreateLinkTypeTemplate()
        };
        linkTypeFilter.Bind(ItemsControl.ItemsSourceProperty, new Binding("LinkTypeOptions"));
        linkTypeFilter.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedLinkType"));
        filters.Children.Add(linkTypeFilter);

        var clearFiltersButton = new Button
        {
            Content = "Clear Filters",
            Padding = new Thickness(12, 6)
        };
        clearFiltersButton.Bind(Button.CommandProperty, new Binding("ClearFiltersCommand"));
        filters.Children.Add(clearFiltersButton);

        layout.Children.Add(filters);

        var selectionActions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        Grid.SetColumn(selectionActions, 1);
        // The whole group sits in the right-hand Auto column and shows only while HasSelection is
        // true.
        selectionActions.Bind(IsVisibleProperty, new Binding("HasSelection"));

        var selectedCount = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // With SelectedCount = 3, the format renders "3 selected".
        selectedCount.Bind(TextBlock.TextProperty, new Binding("SelectedCount") { StringFormat = "{0} selected" });
        BindResource(selectedCount, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        selectionActions.Children.Add(selectedCount);

        var deleteButton = new Button();
        deleteButton.Bind(Button.CommandProperty, new Binding("DeleteSelectedCommand"));
        BindResource(deleteButton, TemplatedControl.BackgroundProperty, "ErrorLightBrush");

        var deleteContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        deleteContent.Children.Add(CreateIcon(DeleteSymbol, 14, "ErrorBrush"));
        var deleteLabel = new TextBlock { Text = "Delete" };
        BindResource(deleteLabel, TextBlock.ForegroundProperty, "ErrorBrush");
        deleteContent.Children.Add(deleteLabel);
        deleteButton.Content = deleteContent;
        selectionActions.Children.Add(deleteButton);

        var clearSelectionButton = new Button
        {
            Content = "Clear Selection",
            Padding = new Thickness(12, 6)
        };
        clearSelectionButton.Bind(Button.CommandProperty, new Binding("ClearSelectionCommand"));
        selectionActions.Children.Add(clearSelectionButton);

        layout.Children.Add(selectionActions);

        filterBar.Child = layout;
        return filterBar;
    }

    private Control CreateContentArea()
    {
        // A Panel places all its children in the same cell, one over another. The loading, error,
        // empty and list states each have their own visibility binding: IsLoading, HasError, and
        // the attachment count.
        var contentArea = new Panel();
        Grid.SetRow(contentArea, 2);

        var loadingState = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 12
        };
        loadingState.Bind(IsVisibleProperty, new Binding("IsLoading"));
        loadingState.Children.Add(new ProgressBar
        {
            IsIndeterminate = true,
            Width = 100
        });
        var loadingText = new TextBlock { Text = "Loading attachments..." };
        BindResource(loadingText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        loadingState.Children.Add(loadingText);
        contentArea.Children.Add(loadingState);

        var errorState = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(24),
            Margin = new Thickness(24),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        errorState.Bind(IsVisibleProperty, new Binding("HasError"));
        BindResource(errorState, Border.BackgroundProperty, "ErrorLightBrush");

        var errorContent = new StackPanel
        {
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        errorContent.Children.Add(CreateIcon(ErrorSymbol, 32, "ErrorBrush"));

        var errorMessage = new TextBlock { TextAlignment = TextAlignment.Center };
        errorMessage.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        BindResource(errorMessage, TextBlock.ForegroundProperty, "ErrorBrush");
        errorContent.Children.Add(errorMessage);

        var retryButton = new Button
        {
            Content = "Retry",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // Retry reuses RefreshCommand instead of a separate retry command.
        retryButton.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
        errorContent.Children.Add(retryButton);

        errorState.Child = errorContent;
        contentArea.Children.Add(errorState);

        var emptyState = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 16
        };
        // The "!" prefix negates the count converted to a boolean. A count of 0 gives true, which
        // shows this empty state.
        emptyState.Bind(IsVisibleProperty, new Binding("!Attachments.Count"));

        var emptyIconFrame = new Border
        {
            CornerRadius = new CornerRadius(16),
            Width = 96,
            Height = 96,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(emptyIconFrame, Border.BackgroundProperty, "BackgroundElevatedBrush");
        var emptyIcon = CreateIcon(AttachmentSymbol, 48, "TextTertiaryBrush");
        emptyIcon.HorizontalAlignment = HorizontalAlignment.Center;
        emptyIcon.VerticalAlignment = VerticalAlignment.Center;
        emptyIconFrame.Child = emptyIcon;
        emptyState.Children.Add(emptyIconFrame);

        var emptyTitle = new TextBlock
        {
            Text = "No attachments found",
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(emptyTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        emptyState.Children.Add(emptyTitle);

        var emptyHint = new TextBlock
        {
            Text = "Attachments you add to transactions will appear here",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(emptyHint, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        emptyState.Children.Add(emptyHint);

        contentArea.Children.Add(emptyState);

        // Turning off horizontal scrolling gives the items panel the viewport's width as a limit
        // instead of unbounded width.
        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        // The "!!" prefix converts the count to a boolean without inverting it: 5 gives true, 0
        // gives false. So for any count, exactly one of the empty state and this list is visible.
        scrollViewer.Bind(IsVisibleProperty, new Binding("!!Attachments.Count"));

        var attachmentList = new ItemsControl
        {
            Margin = new Thickness(24),
            ItemsPanel = CreateAttachmentsPanelTemplate(),
            ItemTemplate = CreateAttachmentItemTemplate()
        };
        attachmentList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Attachments"));

        scrollViewer.Content = attachmentList;
        contentArea.Children.Add(scrollViewer);

        return contentArea;
    }

    private Control CreateViewerOverlay()
    {
        // The ARGB brush dims everything beneath it. Spanning all three rows and being the last
        // child, the overlay takes pointer input over the whole view while it is visible.
        var overlay = new Border
        {
            Background = new ImmutableSolidColorBrush(0xF0000000)
        };
        Grid.SetRowSpan(overlay, 3);
        overlay.Bind(IsVisibleProperty, new Binding("IsViewerOpen"));
        // A press on the overlay itself, outside the viewer, closes the viewer and hides the scan dialog.
        overlay.PointerPressed += OnOverlayPressed;

        var viewer = new AttachmentViewerDialog
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The dialog's DataContext is ViewerViewModel, so bindings inside the dialog resolve
        // against that object rather than against the manager's view model.
        viewer.Bind(DataContextProperty, new Binding("ViewerViewModel"));

        overlay.Child = viewer;
        return overlay;
    }

    /// <summary>
    /// When foregroundKey is null, the foreground is left unbound, as for the clear-search button.
    /// Any other key is bound through FluentAvalonia's icon ForegroundProperty.
    /// </summary>
    private static SymbolIcon CreateIcon(Symbol symbol, double fontSize, string? foregroundKey)
    {
        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = fontSize
        };

        if (foregroundKey != null)
        {
            BindResource(icon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, foregroundKey);
        }

        return icon;
    }

    /// <summary>
    /// Binding to the resource observable, rather than reading the resource once, keeps the
    /// property in step when the resource changes, for example on a theme switch. The lookup walks
    /// the control's ancestors and the application resources.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, target.GetResourceObservable(resourceKey));
    }

    private void OnRapidScanClicked(object? sender, RoutedEventArgs e)
    {
        // The clicked button's DataContext is the row's item view model. The handler does nothing
        // if the sender is not a Button or the context is another type. The dialog is made visible
        // before the transaction id and entry reference are loaded into it.
        if (sender is Button button && button.DataContext is AttachmentManagerItemViewModel viewModel)
        {
            RapidScanDialog.IsVisible = true;
            RapidScanDialog.LoadTransaction(viewModel.TransactionId, viewModel.EntryReference);
        }
    }

    private void OnOverlayPressed(object? sender, PointerPressedEventArgs e)
    {
        // The sender is the overlay, while Source is the element actually pressed. A press inside
        // the viewer bubbles up with an inner Source and returns here, so only hits on the bare
        // backdrop go on.
        if (!ReferenceEquals(e.Source, sender))
        {
            return;
        }

        // The viewer state is cleared first, then the scan dialog is hidden, whether or not it was
        // open.
        ClearAttachmentViewer();
        RapidScanDialog.IsVisible = false;
    }
}
