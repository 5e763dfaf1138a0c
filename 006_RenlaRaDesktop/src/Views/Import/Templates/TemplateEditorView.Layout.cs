/*
 * Builds the whole template editor window in code rather than markup. BuildLayout makes a
 * three-row root grid (header, editor, footer) and adds a full-window unsaved-changes overlay,
 * while each Build* method returns one subtree already placed in its grid row or column. Almost
 * every shown value and command is bound by path string through SetBinding to the window's
 * DataContext, and colours, radii and fonts come from theme keys through SetResource. The PDF area
 * stacks a page image and three canvases in one panel, sends pointer input from its border to the
 * window's handlers, and registers its key controls in a name scope. BuildLayout finishes that
 * scope only after every builder has run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Import.Templates;

namespace RenlaRa.Desktop.Views.Import.Templates;

public partial class TemplateEditorView : Window
{
    // Constructor: the constructor built is the one in TemplateEditorView.axaml.cs, which also follows the view model's highlights

    private void BuildLayout()
    {
        // One scope is shared by every builder that registers names. It is attached to the window
        // and completed only after all children are built, because a completed scope takes no
        // further registrations.
        var nameScope = new NameScope();

        // Binds the window title to the view model's Title. "Template Editor" is shown whenever
        // the binding cannot resolve, for example before a DataContext is set.
        SetBinding(this, TitleProperty, "Title", "Template Editor");
        // Opens at 1100 by 800 and cannot shrink below 900 by 600, which leaves room for the
        // 380-wide side panel next to a usable PDF column.
        Width = 1100;
        Height = 800;
        MinWidth = 900;
        MinHeight = 600;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResource(this, BackgroundProperty, "BackgroundPrimaryBrush");
        // Asks for an opaque window, so the themed BackgroundPrimaryBrush is drawn as-is with no
        // acrylic or blur effect.
        TransparencyLevelHint = new[] { WindowTransparencyLevel.None };

        // Row 0 holds the header and row 2 the footer, both sized to their content. Row 1, the
        // editor, takes all the remaining height.
        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        Content = root;

        root.Children.Add(BuildHeader());
        root.Children.Add(BuildEditor(nameScope));
        root.Children.Add(BuildFooter());
        // Added last so that, when visible, it draws above the header, editor and footer it spans.
        root.Children.Add(BuildUnsavedChangesDialog());

        // Names registered during BuildEditor become findable only once the scope is attached to
        // the window and completed here. Completing earlier would reject the later Register calls.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Static because nothing in the header touches instance state; the bindings resolve against
    /// the DataContext at runtime.
    /// </summary>
    private static Control BuildHeader()
    {
        // A bottom-only border line of thickness 1 separates the header from the editor.
        var header = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(24, 16)
        };
        Grid.SetRow(header, 0);
        SetResource(header, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");

        // The titles take the star column and the status text sits in the Auto column at the right
        // edge.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Child = grid;

        var titles = new StackPanel { Spacing = 4 };
        var title = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold };
        SetBinding(title, TextBlock.TextProperty, "Title", "Template Editor");
        SetResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titles.Children.Add(title);
        titles.Children.Add(CreateText("Help us understand this bank statement format", 13, "TextSecondaryBrush"));
        grid.Children.Add(titles);

        var statusPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(statusPanel, 1);
        var status = new TextBlock { FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
        SetBinding(status, TextBlock.TextProperty, "StatusMessage");
        SetResource(status, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // The status text hides itself when StatusMessage is null or empty, so no blank gap is
        // left beside the titles.
        SetBinding(status, Visual.IsVisibleProperty, "StatusMessage", converter: StringConverters.IsNotNullOrEmpty);
        statusPanel.Children.Add(status);
        grid.Children.Add(statusPanel);

        return header;
    }

    /// <summary>
    /// An instance method, unlike most builders, because BuildPdfViewer attaches the window's own
    /// pointer handlers.
    /// </summary>
    private Control BuildEditor(NameScope nameScope)
    {
        // The PDF column takes all spare width and the side panel is fixed at 380. At a width of
        // 1100 the PDF side gets about 720.
        var editor = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,380"),
            Margin = new Thickness(0)
        };
        Grid.SetRow(editor, 1);

        // A right-only border line separates the PDF area from the side panel. The area itself
        // stays in the default column 0.
        var pdfArea = new Border { BorderThickness = new Thickness(0, 0, 1, 0) };
        SetResource(pdfArea, Border.BackgroundProperty, "BackgroundTertiaryBrush");
        SetResource(pdfArea, Border.BorderBrushProperty, "BorderDefaultBrush");

        // Toolbar in row 0, selection banner in row 1, and the viewer in the star row 2. The
        // loading overlay also goes in row 2, so it covers only the page and leaves the toolbar
        // visible.
        var pdfGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
        pdfArea.Child = pdfGrid;

        pdfGrid.Children.Add(BuildToolbar());
        pdfGrid.Children.Add(BuildSelectionBanner());
        pdfGrid.Children.Add(BuildPdfViewer(nameScope));
        // Added after the viewer so that, sharing row 2, it draws on top of the page.
        pdfGrid.Children.Add(BuildLoadingOverlay());

        editor.Children.Add(pdfArea);
        // BuildSidePanel places itself in column 1.
        editor.Children.Add(BuildSidePanel());

        return editor;
    }

    private static Control BuildToolbar()
    {
        var toolbar = new Border { Padding = new Thickness(16, 12) };
        Grid.SetRow(toolbar, 0);
        SetResource(toolbar, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        // Paging goes in column 0 and zoom in column 1. The empty star column 2 absorbs the spare
        // width, which pushes the hint into column 3 at the far right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto") };
        toolbar.Child = grid;

        var paging = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        paging.Children.Add(CreateIconButton("PreviousPageCommand", "Previous page", new Thickness(8),
            CreateIcon(Symbol.ChevronLeft, 16)));
        var pageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 13 };
        SetBinding(pageText, TextBlock.TextProperty, "PageDisplay");
        SetResource(pageText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        paging.Children.Add(pageText);
        paging.Children.Add(CreateIconButton("NextPageCommand", "Next page", new Thickness(8),
            CreateIcon(Symbol.ChevronRight, 16)));
        grid.Children.Add(paging);

        var zoom = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(16, 0, 0, 0)
        };
        Grid.SetColumn(zoom, 1);
        zoom.Children.Add(CreateIconButton("ZoomOutCommand", "Zoom out (Ctrl+Scroll down)", new Thickness(6),
            CreateIcon(Symbol.ZoomOut, 14)));
        // The zoom percentage text serves as the reset button's content, so clicking the readout
        // runs ResetZoomCommand.
        var zoomText = new TextBlock { FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center };
        SetBinding(zoomText, TextBlock.TextProperty, "ZoomDisplay");
        SetResource(zoomText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        var resetZoom = CreateIconButton("ResetZoomCommand", "Reset zoom to 100%", new Thickness(6, 4), zoomText);
        // Keeps the reset button from shrinking below 50 when the zoom text is short, so the
        // zoom-in button beside it moves less.
        resetZoom.MinWidth = 50;
        zoom.Children.Add(resetZoom);
        zoom.Children.Add(CreateIconButton("ZoomInCommand", "Zoom in (Ctrl+Scroll up)", new Thickness(6),
            CreateIcon(Symbol.ZoomIn, 14)));
        grid.Children.Add(zoom);

        var hint = CreateText("Click on the PDF to mark fields", 12, "TextTertiaryBrush");
        Grid.SetColumn(hint, 3);
        hint.VerticalAlignment = VerticalAlignment.Center;
        // The leading "!" negates the bound value, so the hint shows only while IsSelecting is
        // false. The selection banner uses the same flag un-negated, which means exactly one of
        // the two is visible.
        SetBinding(hint, Visual.IsVisibleProperty, "!IsSelecting");
        grid.Children.Add(hint);

        return toolbar;
    }

    private static Control BuildSelectionBanner()
    {
        var banner = new Border { Padding = new Thickness(12, 10) };
        Grid.SetRow(banner, 1);
        SetResource(banner, Border.BackgroundProperty, "AccentPrimaryBrush");
        // The banner appears in row 1 only during selection. When hidden, its Auto row collapses
        // to zero height.
        SetBinding(banner, Visual.IsVisibleProperty, "IsSelecting");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        banner.Child = grid;

        var icon = CreateIcon(Symbol.Info, 18);
        // Colours the icon with the inverse text brush so it stays readable on the accent
        // background.
        SetResource(icon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "TextInverseBrush");
        icon.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(icon);

        var messagePanel = new StackPanel
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(messagePanel, 1);
        var message = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold };
        // Shares StatusMessage with the header and the loading overlay. The drawing instruction
        // appears only when the binding cannot resolve.
        SetBinding(message, TextBlock.TextProperty, "StatusMessage", "Draw a rectangle around the field on the PDF");
        SetResource(message, TextBlock.ForegroundProperty, "TextInverseBrush");
        messagePanel.Children.Add(message);
        grid.Children.Add(messagePanel);

        var cancel = new Button
        {
            Background = new ImmutableSolidColorBrush(0x40FFFFFFu),
            Padding = new Thickness(12, 6),
            CornerRadius = new CornerRadius(3),
            Content = new TextBlock { Text = "Cancel", FontSize = 11 }
        };
        Grid.SetColumn(cancel, 2);
        SetBinding(cancel, Button.CommandProperty, "CancelSelectionCommand");
        SetResource(cancel, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        grid.Children.Add(cancel);

        return banner;
    }

    private Control BuildPdfViewer(NameScope nameScope)
    {
        // Both scroll bars appear only when the rendered page is larger than the viewport, for
        // example after zooming in.
        var pdfScrollViewer = new ScrollViewer
        {
            Name = "PdfScrollViewer",
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Grid.SetRow(pdfScrollViewer, 2);
        // Registered by name so the page's scroll offsets can be looked up once the scope is
        // completed.
        nameScope.Register("PdfScrollViewer", pdfScrollViewer);
        SetResource(pdfScrollViewer, TemplatedControl.BackgroundProperty, "BackgroundTertiaryBrush");
        // Registered for the tunnel phase, so the handler sees the wheel event on its way down,
        // before the scroll viewer handles the bubbling event. The handler therefore gets the
        // first chance to consume it, for example for the Ctrl+Scroll zoom named in the tooltips.
        pdfScrollViewer.AddHandler(InputElement.PointerWheelChangedEvent, OnPdfPointerWheelChanged, RoutingStrategies.Tunnel);

        var pdfBorder = new Border
        {
            Name = "PdfBorder",
            Margin = new Thickness(16),
            Background = Brushes.White,
            BoxShadow = BoxShadows.Parse("0 2 8 0 #40000000")
        };
        nameScope.Register("PdfBorder", pdfBorder);
        // Pointer input is taken on the border, not the image. The overlay canvases above the
        // image are not hit-testable, so presses pass through them to reach these handlers.
        pdfBorder.PointerPressed += OnPdfPointerPressed;
        pdfBorder.PointerMoved += OnPdfPointerMoved;
        pdfBorder.PointerReleased += OnPdfPointerReleased;
        pdfBorder.PointerExited += OnPdfPointerExited;
        // The default arrow cursor is set through a style, not a local value. A Cursor set
        // directly on the border takes precedence, and clearing that local value falls back to the
        // arrow.
        var cursorStyle = new Style(x => x.OfType<Border>().Name("PdfBorder"));
        cursorStyle.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Arrow)));
        pdfBorder.Styles.Add(cursorStyle);
        pdfScrollViewer.Content = pdfBorder;

        // A plain Panel stacks all its children at the same origin. The image, highlights,
        // selection and preview layers overlap in the order added, with later ones drawn on top.
        var pdfPanel = new Panel { Name = "PdfPanel" };
        nameScope.Register("PdfPanel", pdfPanel);
        pdfBorder.Child = pdfPanel;

        // Stretch.None and top-left alignment draw the page at its own size from the panel origin.
        // The canvases share that origin, so a canvas point such as (120, 40) lies over the same
        // spot on the page image.
        var pdfImage = new Image
        {
            Name = "PdfImage",
            Stretch = Stretch.None,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        nameScope.Register("PdfImage", pdfImage);
        SetBinding(pdfImage, Image.SourceProperty, "PageImage");
        // The image and the highlights canvas are hidden while PageImage is null, so nothing is
        // drawn before a page has been rendered.
        SetBinding(pdfImage, Visual.IsVisibleProperty, "PageImage", converter: ObjectConverters.IsNotNull);
        pdfPanel.Children.Add(pdfImage);

        // Named and registered so highlight shapes can be placed on it by name. It is not
        // hit-testable, so it never blocks pointer input meant for the border.
        var highlightsCanvas = new Canvas { Name = "HighlightsCanvas", IsHitTestVisible = false };
        nameScope.Register("HighlightsCanvas", highlightsCanvas);
        SetBinding(highlightsCanvas, Visual.IsVisibleProperty, "PageImage", converter: ObjectConverters.IsNotNull);
        pdfPanel.Children.Add(highlightsCanvas);

        // This canvas is not named. It is only shown while IsSelecting, and the rectangle inside
        // it is positioned entirely by bindings.
        var selectionCanvas = new Canvas { IsHitTestVisible = false };
        SetBinding(selectionCanvas, Visual.IsVisibleProperty, "IsSelecting");
        var selectionRect = new Rectangle
        {
            Name = "SelectionRect",
            Fill = new ImmutableSolidColorBrush(0x40007ACCu),
            StrokeThickness = 2,
            IsHitTestVisible = false
        };
        nameScope.Register("SelectionRect", selectionRect);
        // The four bindings place the rectangle on the canvas. For example, Left 50, Top 80, Width
        // 200 and Height 30 covers the page from (50, 80) to (250, 110).
        SetBinding(selectionRect, Layoutable.WidthProperty, "SelectionWidth");
        SetBinding(selectionRect, Layoutable.HeightProperty, "SelectionHeight");
        SetBinding(selectionRect, Canvas.LeftProperty, "SelectionLeft");
        SetBinding(selectionRect, Canvas.TopProperty, "SelectionTop");
        SetResource(selectionRect, Shape.StrokeProperty, "AccentPrimaryBrush");
        selectionCanvas.Children.Add(selectionRect);
        pdfPanel.Children.Add(selectionCanvas);

        // The preview bubble is positioned by PreviewLeft and PreviewTop and shown only while
        // IsPreviewVisible is true.
        var previewCanvas = new Canvas { IsHitTestVisible = false };
        SetBinding(previewCanvas, Visual.IsVisibleProperty, "IsPreviewVisible");
        var preview = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(10, 6),
            MaxWidth = 300
        };
        SetBinding(preview, Canvas.LeftProperty, "PreviewLeft");
        SetBinding(preview, Canvas.TopProperty, "PreviewTop");
        SetResource(preview, Border.BackgroundProperty, "SemanticSuccessBrush");
        var previewText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.Medium,
            TextWrapping = TextWrapping.Wrap
        };
        SetBinding(previewText, TextBlock.TextProperty, "PreviewText");
        SetResource(previewText, TextBlock.ForegroundProperty, "TextInverseBrush");
        preview.Child = previewText;
        previewCanvas.Children.Add(preview);
        pdfPanel.Children.Add(previewCanvas);

        return pdfScrollViewer;
    }

    private static Control BuildLoadingOverlay()
    {
        // Half-transparent black (alpha 0x80). While visible, its background also catches pointer
        // input meant for the page beneath it.
        var overlay = new Border { Background = new ImmutableSolidColorBrush(0x80000000u) };
        Grid.SetRow(overlay, 2);
        SetBinding(overlay, Visual.IsVisibleProperty, "IsLoading");

        var panel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 16
        };
        overlay.Child = panel;

        panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200 });
        var message = new TextBlock { FontSize = 14 };
        SetBinding(message, TextBlock.TextProperty, "StatusMessage");
        SetResource(message, TextBlock.ForegroundProperty, "TextInverseBrush");
        panel.Children.Add(message);

        return overlay;
    }

    private static Control BuildSidePanel()
    {
        // Scrolls the side panel vertically when the cards are taller than the window. It sits in
        // the fixed 380 column.
        var scrollViewer = new ScrollViewer();
        Grid.SetColumn(scrollViewer, 1);

        var panel = new StackPanel { Spacing = 16, Margin = new Thickness(20) };
        scrollViewer.Content = panel;

        var bankSection = new StackPanel { Spacing = 6 };
        bankSection.Children.Add(CreateSectionLabel("BANK NAME"));
        var bankName = new TextBox { Watermark = "Enter bank name...", FontSize = 14 };
        SetBinding(bankName, TextBox.TextProperty, "BankName");
        bankSection.Children.Add(bankName);
        panel.Children.Add(bankSection);

        var fieldsContent = new StackPanel { Spacing = 12 };
        var fieldsHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var fieldsTitles = new StackPanel { Spacing = 2 };
        fieldsTitles.Children.Add(CreateSectionLabel("FIELD MAPPINGS"));
        fieldsTitles.Children.Add(CreateText("Click a field below, then click on the PDF to mark its location", 10, "TextTertiaryBrush"));
        fieldsHeader.Children.Add(fieldsTitles);
        var clearAll = new Button
        {
            Content = "Clear All",
            Background = Brushes.Transparent,
            FontSize = 11,
            Padding = new Thickness(8, 4)
        };
        Grid.SetColumn(clearAll, 1);
        SetBinding(clearAll, Button.CommandProperty, "ClearAllMappingsCommand");
        SetResource(clearAll, TemplatedControl.ForegroundProperty, "AccentPrimaryBrush");
        fieldsHeader.Children.Add(clearAll);
        fieldsContent.Children.Add(fieldsHeader);
        // Each item must be a TemplateFieldMappingViewModel for this template to apply.
        // BuildFieldMappingItem is called once per realised item, and the item becomes that
        // control's DataContext.
        var fieldMappings = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<TemplateFieldMappingViewModel>((_, _) => BuildFieldMappingItem())
        };
        SetBinding(fieldMappings, ItemsControl.ItemsSourceProperty, "FieldMappings");
        fieldsContent.Children.Add(fieldMappings);
        panel.Children.Add(CreateCard(fieldsContent));

        var columnsContent = new StackPanel { Spacing = 12 };
        var columnsTitles = new StackPanel { Spacing = 2 };
        columnsTitles.Children.Add(CreateSectionLabel("TRANSACTION TABLE COLUMNS"));
        columnsTitles.Children.Add(CreateText("Optional: Click a column and draw on the PDF to help identify column layout", 10, "TextTertiaryBrush"));
        columnsContent.Children.Add(columnsTitles);
        var startRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 8)
        };
        var startRowTitles = new StackPanel { Spacing = 2 };
        startRowTitles.Children.Add(CreateText("Data Start Row (0-based)", 11, "TextSecondaryBrush"));
        startRowTitles.Children.Add(CreateText("Which row has the first transaction (after headers)", 9, "TextTertiaryBrush"));
        startRow.Children.Add(startRowTitles);
        // The start row is limited to 0 through 10 in steps of 1. Because the value is 0-based, 0
        // means the first table row, and typing 15 is clamped to 10.
        var startRowInput = new NumericUpDown
        {
            Minimum = 0,
            Maximum = 10,
            Increment = 1,
            Width = 80,
            FontSize = 12
        };
        Grid.SetColumn(startRowInput, 1);
        // A nested path, so the value is read from and written to the DataStartRow of the
        // TableMapping object.
        SetBinding(startRowInput, NumericUpDown.ValueProperty, "TableMapping.DataStartRow");
        startRow.Children.Add(startRowInput);
        columnsContent.Children.Add(startRow);
        var columnMappings = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<TemplateColumnMappingViewModel>((_, _) => BuildColumnMappingItem())
        };
        // Column items come from the same TableMapping object as the start row, each rendered by
        // BuildColumnMappingItem.
        SetBinding(columnMappings, ItemsControl.ItemsSourceProperty, "TableMapping.Columns");
        columnsContent.Children.Add(columnMappings);
        panel.Children.Add(CreateCard(columnsContent));

        var notesSection = new StackPanel { Spacing = 6 };
        notesSection.Children.Add(CreateSectionLabel("NOTES"));
        var notes = new TextBox
        {
            Watermark = "Optional notes about this template...",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 60,
            FontSize = 13
        };
        SetBinding(notes, TextBox.TextProperty, "Notes");
        notesSection.Children.Add(notes);
        panel.Children.Add(notesSection);

        var resultsContent = new StackPanel { Spacing = 8 };
        resultsContent.Children.Add(CreateSectionLabel("TEST RESULTS"));
        var results = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        SetBinding(results, TextBlock.TextProperty, "TestResults");
        // A monospace font from the theme keeps the columns of the test output aligned.
        SetResource(results, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        SetResource(results, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        resultsContent.Children.Add(results);
        var resultsCard = CreateCard(resultsContent);
        // Visibility is bound on the card itself, so the whole card, label included, disappears
        // while TestResults is null or empty.
        SetBinding(resultsCard, Visual.IsVisibleProperty, "TestResults", converter: StringConverters.IsNotNullOrEmpty);
        panel.Children.Add(resultsCard);

        return scrollViewer;
    }

    private static Control BuildFooter()
    {
        var footer = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(24, 16)
        };
        Grid.SetRow(footer, 2);
        SetResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");

        // The test button sits on the left, the validation text is centred in the star column, and
        // the Cancel and Save buttons sit on the right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        footer.Child = grid;

        var test = CreateOutlineButton("Test Template", "TestTemplateCommand", new Thickness(16, 10));
        // A Button's effective enabled state combines this binding with its command's CanExecute.
        // The test button is therefore usable only when not testing and when the command allows
        // it.
        SetBinding(test, InputElement.IsEnabledProperty, "!IsTesting");
        grid.Children.Add(test);

        var validation = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(validation, 1);
        SetBinding(validation, TextBlock.TextProperty, "ValidationMessage");
        SetResource(validation, TextBlock.ForegroundProperty, "SemanticWarningBrush");
        SetBinding(validation, Visual.IsVisibleProperty, "ValidationMessage", converter: StringConverters.IsNotNullOrEmpty);
        grid.Children.Add(validation);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        Grid.SetColumn(actions, 2);
        actions.Children.Add(CreateOutlineButton("Cancel", "CancelCommand", new Thickness(20, 10)));
        var save = CreateFilledButton("SaveCommand", "AccentPrimaryBrush", new Thickness(20, 10));
        // The save label follows SaveButtonText and falls back to "Save Template" when that path
        // cannot resolve.
        SetBinding(save, ContentControl.ContentProperty, "SaveButtonText", "Save Template");
        // As with the test button, Save is enabled only when CanSave is true and SaveCommand can
        // execute.
        SetBinding(save, InputElement.IsEnabledProperty, "CanSave");
        actions.Children.Add(save);
        grid.Children.Add(actions);

        return footer;
    }

    private static Control BuildUnsavedChangesDialog()
    {
        var overlay = new Border { Background = new ImmutableSolidColorBrush(0x80000000u) };
        // Spans all three root rows, covering the whole window. Its hit-testable dimmed background
        // keeps clicks from reaching the editor while the dialog is shown.
        Grid.SetRowSpan(overlay, 3);
        SetBinding(overlay, Visual.IsVisibleProperty, "ShowUnsavedChangesDialog");

        var dialog = new Border
        {
            Padding = new Thickness(24),
            Width = 400,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000")
        };
        SetResource(dialog, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        SetResource(dialog, Border.CornerRadiusProperty, "RadiusLarge");
        overlay.Child = dialog;

        var panel = new StackPanel { Spacing = 16 };
        dialog.Child = panel;

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        var icon = CreateIcon(Symbol.Warning, 24);
        SetResource(icon, FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, "SemanticWarningBrush");
        header.Children.Add(icon);
        var title = CreateText("Unsaved Changes", 18, "TextPrimaryBrush");
        title.FontWeight = FontWeight.SemiBold;
        title.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(title);
        panel.Children.Add(header);

        var message = CreateText("You have unsaved changes. Are you sure you want to discard them?", 14, "TextSecondaryBrush");
        message.TextWrapping = TextWrapping.Wrap;
        panel.Children.Add(message);

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 8, 0, 0)
        };
        buttons.Children.Add(CreateOutlineButton("Continue Editing", "ContinueEditingCommand", new Thickness(16, 10)));
        // CreateFilledButton sets no content, so the caller supplies the label on the next line.
        var discard = CreateFilledButton("DiscardChangesCommand", "SemanticErrorBrush", new Thickness(16, 10));
        discard.Content = "Discard Changes";
        buttons.Children.Add(discard);
        panel.Children.Add(buttons);

        return overlay;
    }

    /// <summary>
    /// Wraps content in the padded, rounded secondary-background panel used for the side panel's
    /// card sections.
    /// </summary>
    private static Border CreateCard(Control content)
    {
        var card = new Border { Padding = new Thickness(16), Child = content };
        SetResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(card, Border.CornerRadiusProperty, "RadiusMedium");
        return card;
    }

    private static TextBlock CreateSectionLabel(string text)
    {
        var label = CreateText(text, 11, "TextSecondaryBrush");
        label.FontWeight = FontWeight.SemiBold;
        return label;
    }

    /// <summary>
    /// All fixed text in the layout goes through here, so its colour always comes from a theme key
    /// rather than a literal brush.
    /// </summary>
    private static TextBlock CreateText(string text, double fontSize, string foregroundKey)
    {
        var textBlock = new TextBlock { Text = text, FontSize = fontSize };
        SetResource(textBlock, TextBlock.ForegroundProperty, foregroundKey);
        return textBlock;
    }

    private static SymbolIcon CreateIcon(Symbol symbol, double size)
    {
        // FontSize sets the glyph size of the icon, so 16 gives a 16-unit chevron.
        return new SymbolIcon { Symbol = symbol, FontSize = size };
    }

    /// <summary>
    /// Any control can serve as content, which lets the zoom reset button show live bound text
    /// instead of an icon.
    /// </summary>
    private static Button CreateIconButton(string commandPath, string toolTip, Thickness padding, Control content)
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            Padding = padding,
            Content = content
        };
        SetBinding(button, Button.CommandProperty, commandPath);
        ToolTip.SetTip(button, toolTip);
        return button;
    }

    private static Button CreateOutlineButton(string text, string commandPath, Thickness padding)
    {
        var button = new Button
        {
            Content = text,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            Padding = padding
        };
        SetBinding(button, Button.CommandProperty, commandPath);
        SetResource(button, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");
        SetResource(button, TemplatedControl.CornerRadiusProperty, "RadiusMedium");
        return button;
    }

    /// <summary>
    /// Used by both the Save and the Discard buttons. The background key picks the accent or the
    /// error colour, and the text uses the inverse brush to contrast with it.
    /// </summary>
    private static Button CreateFilledButton(string commandPath, string backgroundKey, Thickness padding)
    {
        var button = new Button { Padding = padding };
        SetBinding(button, Button.CommandProperty, commandPath);
        SetResource(button, TemplatedControl.BackgroundProperty, backgroundKey);
        SetResource(button, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        SetResource(button, TemplatedControl.CornerRadiusProperty, "RadiusMedium");
        return button;
    }

    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // A dynamic resource binding re-reads the key whenever the resources it resolves against
        // change, so a theme switch recolours the control without rebuilding it.
        target.Bind(property, new DynamicResourceExtension(key));
    }

    /// <summary>
    /// Bindings are relative to the target's DataContext by default. A path beginning with "!"
    /// yields the negated value, as used for the hint and the test button.
    /// </summary>
    private static void SetBinding(AvaloniaObject target, AvaloniaProperty property, string path,
        object? fallbackValue = null, IValueConverter? converter = null)
    {
        var binding = new Binding(path) { Converter = converter };
        // FallbackValue is assigned only when one is given. Its default is Avalonia's unset value,
        // which leaves the property at its normal default, whereas assigning null would push null
        // into the property on failure.
        if (fallbackValue != null)
            binding.FallbackValue = fallbackValue;
        target.Bind(property, binding);
    }
}
