/*
 * Builds the whole mileage trip editor in code rather than markup. The layout is a bordered frame
 * around a three-row grid: a header with the title and a close button, a scrolling two-column
 * body, and a footer with Cancel and Save. Every input and indicator binds by path name to the
 * DataContext, so the view holds no state of its own. Visibility, enabled state and text all
 * follow view-model properties such as IsManualMode, IsCalculatingMiles, HasError and IsSaving.
 * Colors come from theme resource keys through SetResource, so they follow theme changes after the
 * tree is built.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.Controls;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ProgressRing = FluentAvalonia.UI.Controls.FAProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Mileage;

public partial class MileageTripDialog : UserControl
{
    /// <summary>
    /// Assembles the frame and assigns it to Content. The header, body and footer each set their
    /// own Grid.Row (0, 1 and 2), so the order of the Add calls here does not decide their
    /// placement. The middle row is star-sized, so the body takes whatever height the header and
    /// footer leave.
    /// </summary>
    private void BuildLayout()
    {
        // The control and its inner frame both get the primary background, so any space outside
        // the rounded frame shows the same color.
        SetResource(this, BackgroundProperty, "BackgroundPrimaryBrush");
        // The automation id and name let UI automation find the editor as a whole, alongside the
        // per-field ids set further down.
        AutomationProperties.SetAutomationId(this, "MileageTripDialog");
        AutomationProperties.SetName(this, "Mileage Trip Editor");

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        root.Children.Add(CreateHeader());
        root.Children.Add(CreateBody());
        root.Children.Add(CreateFooter());

        // Setting only MinWidth and MaxWidth lets the host size the frame anywhere from 900 to
        // 1000 pixels. The shadow is a 32-pixel blur offset 8 pixels down.
        var frame = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            MinWidth = 900,
            MaxWidth = 1000,
            Child = root
        };
        SetResource(frame, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        SetResource(frame, Border.BorderBrushProperty, "BorderDefaultBrush");
        Content = frame;
    }

    /// <summary>
    /// Builds the title bar. The close button runs the same CancelCommand as the footer's Cancel
    /// button, so both ways out of the dialog go through one path in the view model.
    /// </summary>
    private static Control CreateHeader()
    {
        var title = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold };
        // The title text is bound rather than fixed, so the view model can show a different
        // heading for different uses of the dialog.
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        SetResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var closeButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = Symbol.Dismiss, FontSize = 18 }
        };
        Grid.SetColumn(closeButton, 1);
        closeButton.Bind(Button.CommandProperty, new Binding("CancelCommand"));

        // The star column takes the title and all leftover width, which pins the Auto-sized close
        // button to the right edge.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        grid.Children.Add(title);
        grid.Children.Add(closeButton);

        // A bottom-only border of 1 gives a divider line between the header and the body.
        var header = new Border
        {
            Padding = new Thickness(24, 20),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = grid
        };
        Grid.SetRow(header, 0);
        SetResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");
        return header;
    }

    /// <summary>
    /// Puts the trip column at index 0 and the purpose column at index 2 of a star/24/star grid.
    /// The two columns get equal widths with a 24-pixel gutter between them.
    /// </summary>
    private Control CreateBody()
    {
        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("*,24,*") };
        columns.Children.Add(CreateTripColumn());
        columns.Children.Add(CreatePurposeColumn());

        var content = new StackPanel { Margin = new Thickness(24, 20, 24, 24) };
        content.Children.Add(columns);

        // Turning off horizontal scrolling holds the content to the viewport width, so the star
        // columns share that width and the notes text wraps. Vertical scrolling appears only when
        // the fields are taller than the row.
        var scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = content
        };
        Grid.SetRow(scrollViewer, 1);
        return scrollViewer;
    }

    /// <summary>
    /// Stacks the trip sections top to bottom: date and vehicle, the mileage entry mode with both
    /// entry panels, and the route fields with their actions. Only the first section header is
    /// unspaced; each later one passes true to get a top margin.
    /// </summary>
    private Control CreateTripColumn()
    {
        var column = new StackPanel { Spacing = 20 };
        Grid.SetColumn(column, 0);

        column.Children.Add(CreateSectionHeader("TRIP DETAILS", false));

        var datePicker = new CalendarDatePicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = 14
        };
        // The binding is two-way through DateOnlyToDateTimeConverter, so the view model's Date and
        // the picker's selected date pass through the converter in both directions.
        datePicker.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("Date") { Converter = RenlaRa.Desktop.Converters.DateOnlyToDateTimeConverter.Instance, Mode = BindingMode.TwoWay });
        AutomationProperties.SetAutomationId(datePicker, "MileageTripDatePicker");

        // SelectedValueBinding reads each item's Id, so the value pushed to SelectedVehicleId is
        // that Id and not the vehicle object. The item template ignores both of its arguments and
        // builds every row with BuildVehicleItem. Each built row then binds against its own
        // vehicle item.
        var vehicleCombo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = "Select a vehicle...",
            FontSize = 14,
            Padding = new Thickness(12, 10),
            SelectedValueBinding = new Binding("Id"),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildVehicleItem())
        };
        vehicleCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("Vehicles"));
        vehicleCombo.Bind(SelectingItemsControl.SelectedValueProperty, new Binding("SelectedVehicleId"));
        AutomationProperties.SetAutomationId(vehicleCombo, "MileageTripVehicleCombo");

        // The date goes in column 0 and the vehicle in column 2 of the pair grid, leaving column 1
        // as the 16-pixel gap.
        column.Children.Add(CreatePairGrid(
            CreateField(CreateFieldLabel("Date", true), datePicker, 0),
            CreateField(CreateFieldLabel("Vehicle", true), vehicleCombo, 2)));

        column.Children.Add(CreateSectionHeader("MILEAGE ENTRY", true));
        column.Children.Add(CreateEntryModeSelector());
        column.Children.Add(CreateManualEntryPanel());
        column.Children.Add(CreateOdometerEntryPanel());

        column.Children.Add(CreateSectionHeader("ROUTE", true));
        column.Children.Add(CreatePairGrid(
            CreateField(CreateFieldLabel("Starting Location", false),
                CreateLocationBox("StartLocation", "e.g., Home, Office"), 0),
            CreateField(CreateFieldLabel("Ending Location", false),
                CreateLocationBox("EndLocation", "e.g., Client Site, Airport"), 2)));
        column.Children.Add(CreateRouteActions());

        return column;
    }

    /// <summary>
    /// Builds a two-button segmented switch. Each button runs its own mode command and lights up
    /// only while its mode flag is true.
    /// </summary>
    private static Control CreateEntryModeSelector()
    {
        var manualButton = CreateModeButton("Manual Entry", "SetManualModeCommand", "IsManualMode", 0);
        var odometerButton = CreateModeButton("Odometer Reading", "SetOdometerModeCommand", "IsOdometerMode", 1);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        grid.Children.Add(manualButton);
        grid.Children.Add(odometerButton);

        var selector = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(4),
            Child = grid
        };
        SetResource(selector, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        return selector;
    }

    /// <summary>
    /// The column argument picks the cell (0 or 1) in the selector's star/star grid. BindClass adds
    /// the "accent" style class whenever the property at activePath is true and removes it when
    /// false, so the active mode button is drawn in the accent style.
    /// </summary>
    private static Button CreateModeButton(string text, string commandPath, string activePath, int column)
    {
        var button = new Button
        {
            Content = text,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(12, 10)
        };
        Grid.SetColumn(button, column);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.BindClass("accent", new Binding(activePath), null);
        return button;
    }

    /// <summary>
    /// Builds the manual mode inputs: a miles box that allows one decimal place, plus the round
    /// trip checkbox.
    /// </summary>
    private static Control CreateManualEntryPanel()
    {
        var milesInput = new NumericTextBox
        {
            DecimalPlaces = 1,
            Watermark = "0.0"
        };
        // The two-way binding sends each edit straight to Miles. The checkbox only sets
        // IsRoundTrip; any doubling that its caption promises is not done in this view.
        milesInput.Bind(NumericTextBox.ValueProperty, new Binding("Miles") { Mode = BindingMode.TwoWay });
        AutomationProperties.SetAutomationId(milesInput, "MileageTripMilesInput");

        var roundTrip = new CheckBox
        {
            Content = "Round trip (doubles the miles)",
            FontSize = 14,
            Margin = new Thickness(0, 0, 0, 8)
        };
        roundTrip.Bind(ToggleButton.IsCheckedProperty, new Binding("IsRoundTrip"));

        // Aligning the checkbox panel to the bottom lines the checkbox up with the miles box and
        // not with its label above. Column 2 is the Auto column after the 16-pixel gap.
        var roundTripPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
        Grid.SetColumn(roundTripPanel, 2);
        roundTripPanel.Children.Add(roundTrip);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,Auto") };
        grid.Children.Add(CreateField(CreateFieldLabel("Miles", true), milesInput, 0));
        grid.Children.Add(roundTripPanel);

        var panel = new StackPanel { Spacing = 16 };
        // Only one of the manual and odometer panels shows at a time, driven by IsManualMode and
        // IsOdometerMode; both panels stay in the tree and keep their bindings while hidden.
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsManualMode"));
        panel.Children.Add(grid);
        return panel;
    }

    /// <summary>
    /// Builds the odometer mode inputs: start and end readings side by side, plus a result box for
    /// the computed distance.
    /// </summary>
    private static Control CreateOdometerEntryPanel()
    {
        var panel = new StackPanel { Spacing = 16 };
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsOdometerMode"));

        panel.Children.Add(CreatePairGrid(
            CreateField(CreateFieldLabel("Starting Odometer", false), CreateOdometerInput("OdometerStart"), 0),
            CreateField(CreateFieldLabel("Ending Odometer", false), CreateOdometerInput("OdometerEnd"), 2)));

        var caption = new TextBlock { Text = "Calculated Miles:", FontSize = 14 };
        SetResource(caption, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var value = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold };
        value.Bind(TextBlock.TextProperty, new Binding("CalculatedMilesString"));
        SetResource(value, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        row.Children.Add(caption);
        row.Children.Add(value);

        var result = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Child = row
        };
        SetResource(result, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        // The result box hides whenever CalculatedMiles is null, so it shows only once the view
        // model has a computed value to display in CalculatedMilesString.
        result.Bind(Visual.IsVisibleProperty, new Binding("CalculatedMiles") { Converter = ObjectConverters.IsNotNull });
        panel.Children.Add(result);

        return panel;
    }

    /// <summary>
    /// Odometer readings are whole numbers shown with thousand separators, and each edit is written
    /// back two-way to the path given, OdometerStart or OdometerEnd.
    /// </summary>
    private static NumericTextBox CreateOdometerInput(string valuePath)
    {
        var input = new NumericTextBox
        {
            DecimalPlaces = 0,
            UseThousandSeparator = true,
            Watermark = "0"
        };
        input.Bind(NumericTextBox.ValueProperty, new Binding(valuePath) { Mode = BindingMode.TwoWay });
        return input;
    }

    /// <summary>
    /// Both the start and end boxes draw suggestions from the same LocationSuggestions list.
    /// Contains filtering matches typed text anywhere in a suggestion, not only at its start.
    /// </summary>
    private static AutoCompleteBox CreateLocationBox(string textPath, string watermark)
    {
        var box = new AutoCompleteBox
        {
            Watermark = watermark,
            FilterMode = AutoCompleteFilterMode.Contains,
            FontSize = 14
        };
        box.Bind(AutoCompleteBox.TextProperty, new Binding(textPath) { Mode = BindingMode.TwoWay });
        box.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("LocationSuggestions"));
        return box;
    }

    /// <summary>
    /// Builds the route actions: a Calculate Miles button, an optional Directions link, a spinner,
    /// and an estimated driving time line. All of them are driven by view-model state.
    /// </summary>
    private static Control CreateRouteActions()
    {
        var calculateLabel = new TextBlock { Text = "Calculate Miles", FontSize = 12 };
        // The leading "!" in the binding path negates the value. So exactly one of "Calculate
        // Miles" and "Calculating..." shows inside the button at a time, switched by
        // IsCalculatingMiles.
        calculateLabel.Bind(Visual.IsVisibleProperty, new Binding("!IsCalculatingMiles"));

        var calculatingLabel = new TextBlock { Text = "Calculating...", FontSize = 12 };
        calculatingLabel.Bind(Visual.IsVisibleProperty, new Binding("IsCalculatingMiles"));

        var calculateContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        calculateContent.Children.Add(new SymbolIcon { Symbol = Symbol.Calculator, FontSize = 14 });
        calculateContent.Children.Add(calculateLabel);
        calculateContent.Children.Add(calculatingLabel);

        var calculateButton = new Button
        {
            Padding = new Thickness(12, 6),
            Content = calculateContent
        };
        calculateButton.Bind(Button.CommandProperty, new Binding("CalculateMilesCommand"));
        // The button's enabled state is bound separately from its command, to CanCalculateMiles.
        calculateButton.Bind(InputElement.IsEnabledProperty, new Binding("CanCalculateMiles"));
        AutomationProperties.SetAutomationId(calculateButton, "MileageTripCalculateMilesButton");

        var directionsLabel = new TextBlock { Text = "Directions", FontSize = 11 };
        SetResource(directionsLabel, TextBlock.ForegroundProperty, "AccentPrimaryBrush");

        var directionsContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        directionsContent.Children.Add(new SymbolIcon { Symbol = Symbol.Directions, FontSize = 12 });
        directionsContent.Children.Add(directionsLabel);

        var directionsButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(4, 2),
            Content = directionsContent
        };
        directionsButton.Bind(Button.CommandProperty, new Binding("OpenDirectionsCommand"));
        // Directions is hidden completely, not just disabled, whenever CanOpenDirections is false.
        directionsButton.Bind(Visual.IsVisibleProperty, new Binding("CanOpenDirections"));
        ToolTip.SetTip(directionsButton, "Open directions in browser");

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(calculateButton);
        buttons.Children.Add(directionsButton);

        var progress = new ProgressRing
        {
            Width = 16,
            Height = 16,
            IsIndeterminate = true,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 2, 0, 0)
        };
        // The spinner sits below the buttons and shows only while IsCalculatingMiles is true, the
        // same flag that switches the button label.
        progress.Bind(Visual.IsVisibleProperty, new Binding("IsCalculatingMiles"));

        var status = new TextBlock
        {
            FontSize = 12,
            Margin = new Thickness(0, 2, 0, 0)
        };
        status.Bind(TextBlock.TextProperty, new Binding("EstimatedDrivingTime"));
        // The driving time line collapses when EstimatedDrivingTime is null or empty, so it takes
        // up no space until a calculation fills it in.
        status.Bind(Visual.IsVisibleProperty, new Binding("EstimatedDrivingTime") { Converter = StringConverters.IsNotNullOrEmpty });
        SetResource(status, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var panel = new StackPanel { Spacing = 4 };
        panel.Children.Add(buttons);
        panel.Children.Add(progress);
        panel.Children.Add(status);
        return panel;
    }

    /// <summary>
    /// Builds the right-hand column: purpose and notes, then the deduction summary, then the error
    /// banner at the bottom.
    /// </summary>
    private static Control CreatePurposeColumn()
    {
        var column = new StackPanel { Spacing = 20 };
        Grid.SetColumn(column, 2);

        column.Children.Add(CreateSectionHeader("BUSINESS PURPOSE", false));

        var purposeBox = new AutoCompleteBox
        {
            Watermark = "e.g., Client meeting, Site visit",
            FilterMode = AutoCompleteFilterMode.Contains,
            FontSize = 14
        };
        // Purpose binds two-way to the view model and offers PurposeSuggestions with substring
        // matching, the same way the location boxes do.
        purposeBox.Bind(AutoCompleteBox.TextProperty, new Binding("Purpose") { Mode = BindingMode.TwoWay });
        purposeBox.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("PurposeSuggestions"));
        AutomationProperties.SetAutomationId(purposeBox, "MileageTripPurposeInput");
        column.Children.Add(CreateField(CreateFieldLabel("Purpose", true), purposeBox, 0));

        var notesBox = new TextBox
        {
            Watermark = "Additional details about this trip...",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 80,
            FontSize = 14,
            Padding = new Thickness(12, 10)
        };
        // Notes gets no explicit binding mode, so it uses the default mode of TextBox.Text. The
        // box accepts Enter for new lines and wraps text, starting at 80 pixels tall.
        notesBox.Bind(TextBox.TextProperty, new Binding("Notes"));
        column.Children.Add(CreateField(CreateFieldLabel("Notes (optional)", false), notesBox, 0));

        column.Children.Add(CreateSectionHeader("TAX DEDUCTION", true));
        column.Children.Add(CreateDeductionSummary());
        column.Children.Add(CreateErrorBanner());

        return column;
    }

    /// <summary>
    /// Builds the deduction card. The bound DeductionPreviewString sits on the left and the bound
    /// RateString on the right. Both are pre-formatted strings from the view model.
    /// </summary>
    private static Control CreateDeductionSummary()
    {
        var caption = new TextBlock { Text = "Estimated Deduction", FontSize = 12 };
        SetResource(caption, TextBlock.ForegroundProperty, "AccentPrimaryBrush");

        var amount = new TextBlock { FontSize = 28, FontWeight = FontWeight.Bold };
        amount.Bind(TextBlock.TextProperty, new Binding("DeductionPreviewString"));
        // This font is looked up once, at build time, and is not a dynamic binding. If there is no
        // current application or no "MonospaceFont" family resource, the amount keeps the default
        // font.
        if (Avalonia.Application.Current?.FindResource("MonospaceFont") is FontFamily monospace)
        {
            amount.FontFamily = monospace;
        }
        SetResource(amount, TextBlock.ForegroundProperty, "SemanticSuccessBrush");

        var amountPanel = new StackPanel();
        amountPanel.Children.Add(caption);
        amountPanel.Children.Add(amount);

        var rate = new TextBlock
        {
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        rate.Bind(TextBlock.TextProperty, new Binding("RateString"));
        SetResource(rate, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var rateCaption = new TextBlock
        {
            Text = "IRS Rate",
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        SetResource(rateCaption, TextBlock.ForegroundProperty, "TextTertiaryBrush");

        // The rate stack sits in the Auto column and is centered vertically against the taller
        // amount text in the star column.
        var ratePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(ratePanel, 1);
        ratePanel.Children.Add(rate);
        ratePanel.Children.Add(rateCaption);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        grid.Children.Add(amountPanel);
        grid.Children.Add(ratePanel);

        var summary = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Child = grid
        };
        SetResource(summary, Border.BackgroundProperty, "AccentPrimaryMutedBrush");
        return summary;
    }

    /// <summary>
    /// Builds the error banner. It shows ErrorMessage with an icon and is visible only while
    /// HasError is true, so the message text and its visibility come from two separate properties.
    /// </summary>
    private static Control CreateErrorBanner()
    {
        var icon = new SymbolIcon { Symbol = Symbol.ErrorCircle, FontSize = 16 };
        // The icon is a FluentIcons control, so its color is set through the FAIconElement
        // foreground property and not through the TextBlock one.
        SetResource(icon, FAIconElement.ForegroundProperty, "SemanticErrorBrush");

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13
        };
        message.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        SetResource(message, TextBlock.ForegroundProperty, "SemanticErrorBrush");

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        row.Children.Add(icon);
        row.Children.Add(message);

        var banner = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12),
            Child = row
        };
        SetResource(banner, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        SetResource(banner, Border.BorderBrushProperty, "SemanticErrorBrush");
        banner.Bind(Visual.IsVisibleProperty, new Binding("HasError"));
        return banner;
    }

    /// <summary>
    /// Builds the footer buttons. Column 0 of the star/Auto/Auto grid stays empty, which pushes
    /// Cancel and Save to the right edge.
    /// </summary>
    private static Control CreateFooter()
    {
        var cancelButton = new Button
        {
            Content = "Cancel",
            Padding = new Thickness(24, 10),
            MinWidth = 100,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(cancelButton, 1);
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelCommand"));
        AutomationProperties.SetAutomationId(cancelButton, "MileageTripCancelButton");

        var progress = new ProgressRing
        {
            Width = 16,
            Height = 16,
            IsIndeterminate = true
        };
        // The spinner and "Saving..." show only while IsSaving is true. The bound SaveButtonText
        // is hidden then through the "!" negation, so the button's content switches in place.
        progress.Bind(Visual.IsVisibleProperty, new Binding("IsSaving"));

        var saveLabel = new TextBlock();
        saveLabel.Bind(TextBlock.TextProperty, new Binding("SaveButtonText"));
        saveLabel.Bind(Visual.IsVisibleProperty, new Binding("!IsSaving"));

        var savingLabel = new TextBlock { Text = "Saving..." };
        savingLabel.Bind(Visual.IsVisibleProperty, new Binding("IsSaving"));

        var saveContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        saveContent.Children.Add(progress);
        saveContent.Children.Add(saveLabel);
        saveContent.Children.Add(savingLabel);

        var saveButton = new Button
        {
            Padding = new Thickness(24, 10),
            MinWidth = 120,
            CornerRadius = new CornerRadius(6),
            Content = saveContent
        };
        Grid.SetColumn(saveButton, 2);
        saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
        // Save is enabled through CanSave, which is bound separately from SaveCommand.
        saveButton.Bind(InputElement.IsEnabledProperty, new Binding("CanSave"));
        SetResource(saveButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        SetResource(saveButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        AutomationProperties.SetAutomationId(saveButton, "MileageTripSaveButton");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        grid.Children.Add(cancelButton);
        grid.Children.Add(saveButton);

        var footer = new Border
        {
            Padding = new Thickness(24, 16),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = grid
        };
        Grid.SetRow(footer, 2);
        SetResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");
        SetResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        return footer;
    }

    /// <summary>
    /// The two fields passed in must already have Grid.Column set to 0 and 2, as CreateField does.
    /// Column 1 is a fixed 16-pixel gap.
    /// </summary>
    private static Grid CreatePairGrid(Control left, Control right)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,*") };
        grid.Children.Add(left);
        grid.Children.Add(right);
        return grid;
    }

    /// <summary>
    /// Stacks a label above its input and places the pair in the given grid column. The column
    /// index must match the layout of the parent grid.
    /// </summary>
    private static StackPanel CreateField(Control label, Control input, int column)
    {
        var field = new StackPanel { Spacing = 6 };
        Grid.SetColumn(field, column);
        field.Children.Add(label);
        field.Children.Add(input);
        return field;
    }

    /// <summary>
    /// Returns a plain TextBlock for optional fields. For required fields it returns a horizontal
    /// row with the label followed by a red "*" marker, so callers get a Control and not a
    /// TextBlock.
    /// </summary>
    private static Control CreateFieldLabel(string text, bool required)
    {
        var label = new TextBlock
        {
            Text = text,
            FontSize = 13,
            FontWeight = FontWeight.Medium
        };
        SetResource(label, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        if (!required)
        {
            return label;
        }

        var marker = new TextBlock { Text = "*", FontSize = 13 };
        SetResource(marker, TextBlock.ForegroundProperty, "SemanticErrorBrush");

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        row.Children.Add(label);
        row.Children.Add(marker);
        return row;
    }

    /// <summary>
    /// Builds a small uppercase-style section caption with letter spacing. The spaced flag adds a
    /// 12-pixel top margin to set a later section apart from the one above it.
    /// </summary>
    private static TextBlock CreateSectionHeader(string text, bool spaced)
    {
        var header = new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1
        };
        if (spaced)
        {
            header.Margin = new Thickness(0, 12, 0, 0);
        }
        SetResource(header, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return header;
    }

    /// <summary>
    /// Binds the property through DynamicResourceExtension, not a one-time lookup, so the value
    /// updates when the resource for the key changes, such as on a theme switch.
    /// </summary>
    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key) =>
        target.Bind(property, new DynamicResourceExtension(key));
}
