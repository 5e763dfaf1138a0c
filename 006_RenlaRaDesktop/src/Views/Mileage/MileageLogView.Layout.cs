/*
 * Builds the whole mileage log page in code, with no state of its own; data reaches controls only
 * through bindings resolved against the inherited DataContext. InitializeComponent registers data
 * templates for the two dialog view models and looks up a monospace font. It then stacks a header,
 * summary cards, a filter bar and four state views in a grid, and lays three full-size overlays
 * over that grid inside a root panel. The loading, error, empty and entries views share grid row
 * 3, and their visibility and the overlays' depends wholly on boolean view-model properties; when
 * several are true they draw on top of each other in the order added. The dialog hosts only bind a
 * ContentControl to a view-model object, and the templates registered first turn that object into
 * controls.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Layout;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Mileage;
using DynamicResourceExtension = Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageLogView : UserControl
{
    /// <summary>
    /// Parsed by BoxShadows.Parse in CreateDialogBorder as x offset, y offset, blur, spread and
    /// color, so all three dialogs share one shadow.
    /// </summary>
    private const string DialogShadow = "0 8 32 0 #40000000";

    // The whole visual tree is built in code rather than loaded from markup, so every binding path
    // below must match a property or command name on the bound view model exactly. The constructor
    // is the one in MileageLogView.axaml.cs.

    private void InitializeComponent()
    {
        AutomationProperties.SetAutomationId(this, "MileageLogView");
        AutomationProperties.SetName(this, "Mileage Log");

        DataTemplates.Add(new FuncDataTemplate<MileageTripDialogViewModel>((_, _) => BuildTripDialogContent()));
        DataTemplates.Add(new FuncDataTemplate<VehicleManagementViewModel>((_, _) => BuildVehicleManagementContent()));

        var monospaceFont = (this.FindResource("MonospaceFont") ?? Avalonia.Application.Current?.FindResource("MonospaceFont")) as FontFamily;

        var root = new Panel();
        Content = root;

        var mainGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        root.Children.Add(mainGrid);

        var contentGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") };
        Grid.SetColumn(contentGrid, 0);
        mainGrid.Children.Add(contentGrid);

        contentGrid.Children.Add(CreateHeader());
        contentGrid.Children.Add(CreateSummaryCards(monospaceFont));
        contentGrid.Children.Add(CreateFilterBar());
        contentGrid.Children.Add(CreateLoadingState());
        contentGrid.Children.Add(CreateErrorState());
        contentGrid.Children.Add(CreateEmptyState());
        contentGrid.Children.Add(CreateEntriesList());

        root.Children.Add(CreateOverlay("IsTripDialogOpen", CreateDialogHost("TripDialogViewModel", 1000)));
        root.Children.Add(CreateOverlay("IsVehicleManagementOpen", CreateDialogHost("VehicleManagementViewModel", 950)));
        root.Children.Add(CreateOverlay("IsDeleteDialogOpen", CreateDeleteConfirmation()));
    }

    /// <summary>
    /// Row 0 of the content grid: title and subtitle sit in the star column, and the Vehicles and
    /// Add Trip buttons in two Auto columns, so the buttons keep their natural width while the
    /// title takes what is left.
    /// </summary>
    private static Control CreateHeader()
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Margin = new Thickness(0, 0, 0, 24)
        };
        Grid.SetRow(header, 0);

        var titlePanel = new StackPanel();

        var title = new TextBlock { Text = "Mileage Log", FontSize = 30, FontWeight = FontWeight.SemiBold };
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titlePanel.Children.Add(title);

        // The rate is its own Run so that only the number is bound and weighted; with format C2, a
        // CurrentRate of 0.67 shows as $0.67 under en-US culture, and other cultures change the
        // symbol and separators.
        var rate = new Run { FontWeight = FontWeight.Medium };
        rate.Bind(Run.TextProperty, new Binding("CurrentRate") { StringFormat = "{0:C2}" });

        // The plain strings in the InlineCollection become Runs, which put spaces around the bound
        // rate.
        var subtitle = new TextBlock
        {
            FontSize = 14,
            Margin = new Thickness(0, 4, 0, 0),
            Inlines = new InlineCollection
            {
                new Run("Track business miles for tax deductions at "),
                " ",
                rate,
                " ",
                new Run("/mile")
            }
        };
        BindResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        titlePanel.Children.Add(subtitle);
        header.Children.Add(titlePanel);

        var vehiclesButton = new Button
        {
            Padding = new Thickness(16, 10, 16, 10),
            Margin = new Thickness(0, 0, 12, 0),
            Content = CreateIconLabel(Symbol.VehicleCar, "Vehicles")
        };
        Grid.SetColumn(vehiclesButton, 1);
        // The command is resolved from the inherited DataContext; until that supplies
        // ManageVehiclesCommand, the button has no command and clicking it does nothing.
        vehiclesButton.Bind(Button.CommandProperty, new Binding("ManageVehiclesCommand"));
        BindResource(vehiclesButton, TemplatedControl.CornerRadiusProperty, "RadiusMedium");
        AutomationProperties.SetAutomationId(vehiclesButton, "MileageVehiclesButton");
        header.Children.Add(vehiclesButton);

        // A fresh button comes from the shared factory; the empty state builds a second one,
        // because a control can have only one parent.
        var addTripButton = CreateAddTripButton();
        Grid.SetColumn(addTripButton, 2);
        AutomationProperties.SetAutomationId(addTripButton, "MileageAddTripButton");
        header.Children.Add(addTripButton);

        return header;
    }

    /// <summary>
    /// Row 1 has four equal star columns. The outer cards get 0 margin on their outside edge and 8
    /// inside, and the inner cards 8 on both sides, so neighbours sit 16 apart and the row stays
    /// flush with the page edges.
    /// </summary>
    private static Control CreateSummaryCards(FontFamily? valueFont)
    {
        var cards = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            Margin = new Thickness(0, 0, 0, 24)
        };
        Grid.SetRow(cards, 1);

        // N0 rounds to whole miles with group separators, so 1234.6 shows as 1,235 under en-US.
        cards.Children.Add(CreateSummaryCard(0, new Thickness(0, 0, 8, 0), "AccentMutedBrush", "AccentPrimaryBrush", "AccentPrimaryBrush",
            "Total Miles", new Binding("TotalMiles") { StringFormat = "{0:N0}" }, "miles", valueFont));
        // C uses the culture's default currency digits, two for en-US, so 812.4 shows as $812.40.
        cards.Children.Add(CreateSummaryCard(1, new Thickness(8, 0, 8, 0), "SemanticSuccessMutedBrush", "SemanticSuccessBrush", "SemanticSuccessBrush",
            "Deduction", new Binding("TotalDeduction") { StringFormat = "{0:C}" }, "tax savings", valueFont));
        // With no StringFormat, the count shows as its plain ToString text.
        cards.Children.Add(CreateSummaryCard(2, new Thickness(8, 0, 8, 0), "BackgroundSecondaryBrush", "TextSecondaryBrush", "TextPrimaryBrush",
            "Trips", new Binding("TripCount"), "logged trips", valueFont));
        cards.Children.Add(CreateSummaryCard(3, new Thickness(8, 0, 0, 0), "BackgroundSecondaryBrush", "TextSecondaryBrush", "TextPrimaryBrush",
            "IRS Rate", new Binding("CurrentRate") { StringFormat = "{0:C2}" }, "per mile", valueFont));

        return cards;
    }

    /// <summary>
    /// Builds one card with a label, a large bound value and a caption stacked vertically. labelKey
    /// colors both the label and the caption, valueKey only the value, and backgroundKey the card
    /// itself, so each call picks its color scheme purely by resource key.
    /// </summary>
    private static Border CreateSummaryCard(int column, Thickness margin, string backgroundKey, string labelKey, string valueKey,
        string label, Binding valueBinding, string caption, FontFamily? valueFont)
    {
        var card = new Border
        {
            Padding = new Thickness(16),
            Margin = margin
        };
        Grid.SetColumn(card, column);
        BindResource(card, Border.BackgroundProperty, backgroundKey);
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");

        var panel = new StackPanel();

        var labelText = new TextBlock { Text = label, FontSize = 14, FontWeight = FontWeight.Medium };
        BindResource(labelText, TextBlock.ForegroundProperty, labelKey);
        panel.Children.Add(labelText);

        var valueText = new TextBlock
        {
            FontSize = 28,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 4, 0, 0)
        };
        valueText.Bind(TextBlock.TextProperty, valueBinding);
        // When no font was found in InitializeComponent, the value keeps its inherited font
        // instead of being set to null.
        if (valueFont != null)
        {
            valueText.FontFamily = valueFont;
        }
        BindResource(valueText, TextBlock.ForegroundProperty, valueKey);
        panel.Children.Add(valueText);

        var captionText = new TextBlock { Text = caption, FontSize = 12, Margin = new Thickness(0, 4, 0, 0) };
        BindResource(captionText, TextBlock.ForegroundProperty, labelKey);
        panel.Children.Add(captionText);

        card.Child = panel;
        return card;
    }

    /// <summary>
    /// Row 2 holds quick filters, date range, search, vehicle filter and purpose filter, in that
    /// column order. Only the search column is star-sized, so it absorbs the spare width; past 400
    /// it stays left-aligned and leaves the rest empty.
    /// </summary>
    private static Control CreateFilterBar()
    {
        var filterBar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto"),
            Margin = new Thickness(0, 0, 0, 16)
        };
        Grid.SetRow(filterBar, 2);

        var quickFilters = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        quickFilters.Children.Add(CreateQuickFilterButton("This Year", "SetThisYearCommand"));
        quickFilters.Children.Add(CreateQuickFilterButton("Last Year", "SetLastYearCommand"));
        quickFilters.Children.Add(CreateQuickFilterButton("This Month", "SetThisMonthCommand"));
        filterBar.Children.Add(quickFilters);

        var dateRange = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(16, 0, 16, 0)
        };
        Grid.SetColumn(dateRange, 1);

        var startDate = new CalendarDatePicker { Watermark = "Start Date", MinWidth = 130 };
        // SelectedDate is a nullable DateTime, so StartDateAsDateTime receives DateTime? values,
        // null when the picker is cleared.
        startDate.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("StartDateAsDateTime"));
        dateRange.Children.Add(startDate);

        var separator = new TextBlock { Text = "to", VerticalAlignment = VerticalAlignment.Center };
        BindResource(separator, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        dateRange.Children.Add(separator);

        var endDate = new CalendarDatePicker { Watermark = "End Date", MinWidth = 130 };
        // The two pickers are bound independently; neither limits the other's selectable range.
        endDate.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("EndDateAsDateTime"));
        dateRange.Children.Add(endDate);
        filterBar.Children.Add(dateRange);

        // InnerLeftContent places the search icon inside the box, before the typed text.
        var search = new TextBox
        {
            Watermark = "Search by purpose or location...",
            Margin = new Thickness(16, 0, 16, 0),
            MaxWidth = 400,
            HorizontalAlignment = HorizontalAlignment.Left,
            InnerLeftContent = new SymbolIcon
            {
                Symbol = Symbol.Search,
                FontSize = 16,
                Margin = new Thickness(8, 0, 8, 0)
            }
        };
        Grid.SetColumn(search, 2);
        // TextBox.Text binds two-way by default, so typing writes SearchText back to the view
        // model.
        search.Bind(TextBox.TextProperty, new Binding("SearchText"));
        filterBar.Children.Add(search);

        var vehicleFilter = new ComboBox { MinWidth = 180, Margin = new Thickness(0, 0, 8, 0) };
        Grid.SetColumn(vehicleFilter, 3);
        vehicleFilter.Bind(ItemsControl.ItemsSourceProperty, new Binding("Vehicles"));
        vehicleFilter.Bind(SelectingItemsControl.SelectedValueProperty, new Binding("SelectedVehicleId"));
        // SelectedValue is matched through each option's Id, so SelectedVehicleId must hold an Id
        // value, not an option object. Each option must expose Id and DisplayName properties.
        vehicleFilter.SelectedValueBinding = new Binding("Id");
        // DisplayMemberBinding builds each item's text from DisplayName, so the box needs no item
        // template.
        vehicleFilter.DisplayMemberBinding = new Binding("DisplayName");
        filterBar.Children.Add(vehicleFilter);

        var purposeFilter = new ComboBox { MinWidth = 120 };
        Grid.SetColumn(purposeFilter, 4);
        // Here the options are the values themselves, so SelectedPurposeFilter shows as selected
        // only when it equals one of the PurposeFilterOptions.
        purposeFilter.Bind(ItemsControl.ItemsSourceProperty, new Binding("PurposeFilterOptions"));
        // Purpose is free text, so the option itself is the selected value.
        purposeFilter.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedPurposeFilter"));
        filterBar.Children.Add(purposeFilter);

        return filterBar;
    }

    /// <summary>
    /// Used for the three quick-range buttons, which differ only in label and command path.
    /// </summary>
    private static Button CreateQuickFilterButton(string text, string commandPath)
    {
        var button = new Button
        {
            Content = text,
            Padding = new Thickness(12, 8, 12, 8)
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Row 3 view, shown while IsLoading is true; the ring spins indeterminately because no
    /// progress value is bound.
    /// </summary>
    private static Control CreateLoadingState()
    {
        var loading = new Panel();
        Grid.SetRow(loading, 3);
        loading.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));

        var panel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 16
        };
        panel.Children.Add(new ProgressRing { IsIndeterminate = true, Width = 48, Height = 48 });

        var text = new TextBlock { Text = "Loading mileage entries...", FontSize = 14 };
        BindResource(text, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        panel.Children.Add(text);

        loading.Children.Add(panel);
        return loading;
    }

    private static Control CreateErrorState()
    {
        var error = new Panel();
        Grid.SetRow(error, 3);
        // HasError alone decides whether this card shows, so it stays up, even over other row-3
        // views, until the view model sets HasError back to false.
        error.Bind(Visual.IsVisibleProperty, new Binding("HasError"));

        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(24),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(card, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        BindResource(card, Border.BorderBrushProperty, "SemanticErrorBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");

        var panel = new StackPanel { Spacing = 12 };

        var icon = new SymbolIcon { Symbol = Symbol.ErrorCircle, FontSize = 32 };
        BindResource(icon, FAIconElement.ForegroundProperty, "SemanticErrorBrush");
        panel.Children.Add(icon);

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center
        };
        message.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        BindResource(message, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        panel.Children.Add(message);

        var retryButton = new Button { Content = "Retry", HorizontalAlignment = HorizontalAlignment.Center };
        // Retry just runs LoadDataCommand again through the same DataContext.
        retryButton.Bind(Button.CommandProperty, new Binding("LoadDataCommand"));
        panel.Children.Add(retryButton);

        card.Child = panel;
        error.Children.Add(card);
        return error;
    }

    private static Control CreateEmptyState()
    {
        var empty = new Panel();
        Grid.SetRow(empty, 3);
        // Visibility follows ShowEmptyState rather than being derived here from HasEntries, so the
        // view model alone decides when the empty card appears alongside the loading and error
        // flags.
        empty.Bind(Visual.IsVisibleProperty, new Binding("ShowEmptyState"));

        var card = new Border
        {
            Padding = new Thickness(48),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusLarge");

        var panel = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Center };

        var icon = new SymbolIcon { Symbol = Symbol.VehicleCar, FontSize = 64 };
        BindResource(icon, FAIconElement.ForegroundProperty, "TextTertiaryBrush");
        panel.Children.Add(icon);

        var title = new TextBlock
        {
            Text = "No mileage entries",
            FontSize = 20,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        panel.Children.Add(title);

        var hint = new TextBlock
        {
            Text = "Track your business miles to maximize tax deductions.",
            TextAlignment = TextAlignment.Center,
            MaxWidth = 400
        };
        BindResource(hint, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        panel.Children.Add(hint);

        // A second Add Trip button, bound to the same AddTripCommand as the header's. Alignment
        // and margin are set after creation to centre it under the hint.
        var addTripButton = CreateAddTripButton();
        addTripButton.HorizontalAlignment = HorizontalAlignment.Center;
        addTripButton.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(addTripButton);

        card.Child = panel;
        empty.Children.Add(card);
        return empty;
    }

    /// <summary>
    /// Row 3 view, shown while HasEntries is true. Horizontal scrolling is disabled, so items are
    /// measured against the viewport width instead of growing sideways.
    /// </summary>
    private Control CreateEntriesList()
    {
        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Grid.SetRow(scrollViewer, 3);
        scrollViewer.Bind(Visual.IsVisibleProperty, new Binding("HasEntries"));

        // Both templates are factories, so each item gets its own tree from BuildEntryItem.
        // FuncDataTemplate<MileageEntryItemViewModel> matches instances of that type, and each
        // built item has its entry as DataContext.
        var entries = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildEntriesPanel),
            ItemTemplate = new FuncDataTemplate<MileageEntryItemViewModel>((_, _) => BuildEntryItem())
        };
        entries.Bind(ItemsControl.ItemsSourceProperty, new Binding("Entries"));

        scrollViewer.Content = entries;
        return scrollViewer;
    }

    /// <summary>
    /// An accent-styled button with icon and text, shared by the header and the empty state; its
    /// colors and radius come from resources, so both copies follow resource changes.
    /// </summary>
    private static Button CreateAddTripButton()
    {
        var button = new Button
        {
            Padding = new Thickness(16, 10, 16, 10),
            Content = CreateIconLabel(Symbol.Add, "Add Trip")
        };
        button.Bind(Button.CommandProperty, new Binding("AddTripCommand"));
        BindResource(button, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(button, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        BindResource(button, TemplatedControl.CornerRadiusProperty, "RadiusMedium");
        return button;
    }

    /// <summary>
    /// Places the icon and the text side by side as button content; the icon is 16 units and the
    /// label Medium weight.
    /// </summary>
    private static StackPanel CreateIconLabel(Symbol symbol, string text)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        panel.Children.Add(new SymbolIcon { Symbol = symbol, FontSize = 16 });
        panel.Children.Add(new TextBlock { Text = text, FontWeight = FontWeight.Medium });
        return panel;
    }

    /// <summary>
    /// Wraps a dialog in a panel that fills the root and shows while visibilityPath is true. The
    /// dim Border is added first, so the dialog draws above it. Because the Border has a
    /// background, it takes pointer hits over the whole area, so clicks beside the dialog do not
    /// reach the page beneath.
    /// </summary>
    private static Control CreateOverlay(string visibilityPath, Control dialog)
    {
        var overlay = new Panel();
        overlay.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        overlay.Children.Add(new Border { Background = new ImmutableSolidColorBrush(0xF0000000) });
        overlay.Children.Add(dialog);
        return overlay;
    }

    /// <summary>
    /// Common chrome for all three dialogs: centred on both axes so it sizes to its content, with
    /// the elevated background, large radius and the shared shadow.
    /// </summary>
    private static Border CreateDialogBorder()
    {
        var dialog = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(24),
            BoxShadow = BoxShadows.Parse(DialogShadow)
        };
        BindResource(dialog, Border.BackgroundProperty, "BackgroundElevatedBrush");
        BindResource(dialog, Border.CornerRadiusProperty, "RadiusLarge");
        return dialog;
    }

    /// <summary>
    /// MinWidth 400 and MaxWidth 1200 bound the width. The inner ScrollViewer caps the height at
    /// maxHeight (1000 for trips, 950 for vehicles), so taller content scrolls inside the dialog
    /// instead of enlarging it.
    /// </summary>
    private static Control CreateDialogHost(string contentPath, double maxHeight)
    {
        var dialog = CreateDialogBorder();
        dialog.MinWidth = 400;
        dialog.MaxWidth = 1200;

        var content = new ContentControl();
        // The content is the view-model object itself; the FuncDataTemplates registered in
        // InitializeComponent build its controls, and while the path yields null the host shows
        // nothing.
        content.Bind(ContentControl.ContentProperty, new Binding(contentPath));

        dialog.Child = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = maxHeight,
            Content = content
        };
        return dialog;
    }

    /// <summary>
    /// A fixed 400-wide dialog that reads EntryBeingModified for its message and only fires
    /// CancelDeleteCommand or ConfirmDeleteCommand; closing it is left to whatever clears
    /// IsDeleteDialogOpen.
    /// </summary>
    private static Control CreateDeleteConfirmation()
    {
        var dialog = CreateDialogBorder();
        dialog.Width = 400;

        var panel = new StackPanel { Spacing = 16 };

        var icon = new SymbolIcon
        {
            Symbol = Symbol.Warning,
            FontSize = 48,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(icon, FAIconElement.ForegroundProperty, "SemanticWarningBrush");
        panel.Children.Add(icon);

        panel.Children.Add(new TextBlock
        {
            Text = "Delete Mileage Entry?",
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        });

        var destination = new Run { FontWeight = FontWeight.SemiBold };
        // FallbackValue keeps the Run empty while EntryBeingModified is null, so the message reads
        // "this trip to ?" instead of showing a binding error.
        destination.Bind(Run.TextProperty, new Binding("EntryBeingModified.Description") { FallbackValue = "" });

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Inlines = new InlineCollection
            {
                new Run("Are you sure you want to delete this trip to"),
                " ",
                destination,
                " ",
                new Run("? This action cannot be undone.")
            }
        };
        BindResource(message, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        panel.Children.Add(message);

        // Two equal star columns, each button with 8 of inner margin, give two buttons of the same
        // width 16 apart.
        var buttons = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 8, 0, 0)
        };

        var cancelButton = new Button
        {
            Content = "Cancel",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(cancelButton, 0);
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelDeleteCommand"));
        buttons.Children.Add(cancelButton);

        var deleteButton = new Button
        {
            Content = "Delete",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(deleteButton, 1);
        deleteButton.Bind(Button.CommandProperty, new Binding("ConfirmDeleteCommand"));
        // The error background and inverse text mark Delete as the destructive choice, next to the
        // default-styled Cancel.
        BindResource(deleteButton, TemplatedControl.BackgroundProperty, "SemanticErrorBrush");
        BindResource(deleteButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        buttons.Children.Add(deleteButton);

        panel.Children.Add(buttons);
        dialog.Child = panel;
        return dialog;
    }

    /// <summary>
    /// Binds through DynamicResourceExtension rather than a one-time lookup. The key is resolved
    /// from the target's place in the tree and re-resolved when the resources change or the control
    /// is attached later, so controls built here before the view joins a window still pick up their
    /// values.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, new DynamicResourceExtension(resourceKey));
    }
}
