/*
 * Builds the whole line item editor in code: a bordered root holding a three-row grid of header,
 * scrolling body and footer. InitializeComponent calls the Create helpers, and each one returns a
 * detached control that has already set its own Grid row or column, so the caller only adds it. No
 * control keeps a reference to the view model; every value, visibility flag and command is a path
 * binding resolved against the inherited DataContext, so each path string must match a view model
 * member. Brushes and one corner radius come from resource lookups that follow resource changes,
 * while the static helpers at the end give cards, labels and validation messages a shared look.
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
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class LineItemDialog : UserControl
{
    /// <summary>
    /// The automation id and name on the dialog itself let UI automation find the editor as a
    /// whole. The root border keeps the dialog between 900 and 1000 pixels wide. The grid rows
    /// "Auto,*,Auto" give the header and footer their natural height and leave the rest to the
    /// middle row, which holds the scrolling body. Each helper sets its own Grid.Row, so the order
    /// of the Add calls does not decide placement.
    /// </summary>
    private void InitializeComponent()
    {
        AutomationProperties.SetAutomationId(this, "LineItemDialog");
        AutomationProperties.SetName(this, "Line Item Editor");

        var root = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            MinWidth = 900,
            MaxWidth = 1000
        };
        SetResource(root, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        SetResource(root, Border.BorderBrushProperty, "BorderDefaultBrush");

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        layout.Children.Add(CreateHeader());
        layout.Children.Add(CreateBody());
        layout.Children.Add(CreateFooter());
        root.Child = layout;

        Content = root;
    }

    /// <summary>
    /// The header has a bottom border only, drawn as a divider above the body. Its grid "*,Auto"
    /// lets the title take all spare width and pins the close button to the right edge.
    /// </summary>
    private Control CreateHeader()
    {
        var header = new Border
        {
            Padding = new Thickness(24, 20),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // Row 0 is set here rather than by the caller, so InitializeComponent can add the header
        // without knowing its row.
        Grid.SetRow(header, 0);
        SetResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var title = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold };
        SetBinding(title, TextBlock.TextProperty, "Title");
        SetResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        grid.Children.Add(title);

        var closeButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = Symbol.Dismiss, FontSize = 18 }
        };
        Grid.SetColumn(closeButton, 1);
        // The close icon binds to CancelCommand, the same command as the footer Cancel button, so
        // both ways of dismissing behave alike.
        SetBinding(closeButton, Button.CommandProperty, "CancelCommand");
        grid.Children.Add(closeButton);

        header.Child = grid;
        return header;
    }

    /// <summary>
    /// Splits the body into two equal star columns with a fixed 20 pixel gap. The left column
    /// stacks the source and description cards; the right stacks pricing, options and the error
    /// banner. At the 900 pixel minimum, about 900 − 48 margin − 20 gap leaves roughly 832 pixels,
    /// so each column gets about 416.
    /// </summary>
    private Control CreateBody()
    {
        // With horizontal scrolling disabled, the content is measured at the viewport width rather
        // than an unbounded width. Without this, the star columns would have no width to share and
        // wrapping text would not wrap.
        var scrollViewer = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        Grid.SetRow(scrollViewer, 1);
        SetResource(scrollViewer, TemplatedControl.BackgroundProperty, "BackgroundSecondaryBrush");

        var columns = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,20,*"),
            Margin = new Thickness(24)
        };

        var leftColumn = new StackPanel { Spacing = 16 };
        Grid.SetColumn(leftColumn, 0);
        leftColumn.Children.Add(CreateSourceCard());
        leftColumn.Children.Add(CreateDescriptionCard());
        columns.Children.Add(leftColumn);

        var rightColumn = new StackPanel { Spacing = 16 };
        Grid.SetColumn(rightColumn, 2);
        rightColumn.Children.Add(CreatePricingCard());
        rightColumn.Children.Add(CreateOptionsCard());
        rightColumn.Children.Add(CreateErrorBanner());
        columns.Children.Add(rightColumn);

        scrollViewer.Content = columns;
        return scrollViewer;
    }

    /// <summary>
    /// A tinted border around two horizontal radio buttons forms a two-way switch between a
    /// catalogue service and a custom entry, and the service picker follows underneath.
    /// </summary>
    private Control CreateSourceCard()
    {
        var content = new StackPanel { Spacing = 12 };
        content.Children.Add(CreateSectionHeader("SOURCE"));

        var toggle = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(4) };
        SetResource(toggle, Border.BackgroundProperty, "BackgroundTertiaryBrush");

        var options = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };

        var fromService = new RadioButton
        {
            GroupName = "Source",
            Content = "From Service",
            Padding = new Thickness(16, 10)
        };
        SetBinding(fromService, ToggleButton.IsCheckedProperty, "UseService");
        options.Children.Add(fromService);

        var customEntry = new RadioButton
        {
            GroupName = "Source",
            Content = "Custom Entry",
            Padding = new Thickness(16, 10)
        };
        // Both radio buttons share the group "Source", so checking Custom Entry unchecks From
        // Service, and the UseService binding on that button then carries the change to the
        // view model. This button only mirrors the negated value.
        SetBinding(customEntry, ToggleButton.IsCheckedProperty, "!UseService");
        options.Children.Add(customEntry);

        toggle.Child = options;
        content.Children.Add(toggle);

        content.Children.Add(CreateServicePicker());

        return CreateCard(content);
    }

    /// <summary>
    /// The whole picker hides when UseService is false, so a custom entry shows no service
    /// controls. Inside it, the selected-service card binds to HasSelectedService and the search
    /// panel to its negation, so only one of them is visible at a time.
    /// </summary>
    private Control CreateServicePicker()
    {
        var picker = new StackPanel { Spacing = 12 };
        SetBinding(picker, Visual.IsVisibleProperty, "UseService");

        picker.Children.Add(CreateFieldLabel("Select Service"));
        picker.Children.Add(CreateSelectedServiceCard());
        picker.Children.Add(CreateServiceSearch());

        return picker;
    }

    /// <summary>
    /// Shows the chosen service name and FormattedRate. When HasSelectedService turns false, this
    /// card hides and the search panel takes its place.
    /// </summary>
    private Control CreateSelectedServiceCard()
    {
        var card = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(16) };
        SetResource(card, Border.BackgroundProperty, "AccentPrimaryMutedBrush");
        SetBinding(card, Visual.IsVisibleProperty, "HasSelectedService");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var details = new StackPanel { Spacing = 4 };

        var name = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 14 };
        SetBinding(name, TextBlock.TextProperty, "SelectedServiceName");
        SetResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        details.Children.Add(name);

        var rate = new TextBlock { FontSize = 13 };
        SetBinding(rate, TextBlock.TextProperty, "FormattedRate");
        SetMonospaceFont(rate);
        SetResource(rate, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        details.Children.Add(rate);

        grid.Children.Add(details);

        var clearButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            VerticalAlignment = VerticalAlignment.Center,
            Content = new SymbolIcon { Symbol = Symbol.Dismiss, FontSize = 14 }
        };
        Grid.SetColumn(clearButton, 1);
        // The clear button only runs ClearServiceCommand; this view changes no state itself.
        SetBinding(clearButton, Button.CommandProperty, "ClearServiceCommand");
        grid.Children.Add(clearButton);

        card.Child = grid;
        return card;
    }

    /// <summary>
    /// The search box writes ServiceSearchText through TextBox's default two-way Text binding.
    /// Below it are three lists: filtered results, recent services and all services. Each list's
    /// item template ignores its arguments and calls a builder method. The generated control gets
    /// the ServiceLookupItem as its DataContext, so the builder's bindings resolve against that
    /// item.
    /// </summary>
    private Control CreateServiceSearch()
    {
        var search = new StackPanel { Spacing = 8 };
        SetBinding(search, Visual.IsVisibleProperty, "!HasSelectedService");

        var searchBox = new TextBox
        {
            Watermark = "Search services...",
            FontSize = 14,
            Padding = new Thickness(12, 10),
            InnerLeftContent = new SymbolIcon
            {
                Symbol = Symbol.Search,
                FontSize = 16,
                Margin = new Thickness(8, 0)
            }
        };
        SetBinding(searchBox, TextBox.TextProperty, "ServiceSearchText");
        search.Children.Add(searchBox);

        // MaxHeight 180 caps the results panel, and the inner ScrollViewer scrolls longer result
        // lists so they do not stretch the card.
        var results = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            MaxHeight = 180
        };
        SetResource(results, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        SetResource(results, Border.BorderBrushProperty, "BorderDefaultBrush");
        // Search results and the full list bind to opposite values of ShowSearchResults, so they
        // swap and never show together. The recent list follows its own flag and can show
        // alongside either.
        SetBinding(results, Visual.IsVisibleProperty, "ShowSearchResults");

        var resultList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ServiceLookupItem>((_, _) => BuildServiceSearchResultItem())
        };
        SetBinding(resultList, ItemsControl.ItemsSourceProperty, "FilteredServices");
        results.Child = new ScrollViewer { Content = resultList };
        search.Children.Add(results);

        // The recent list shows only when HasRecentServices is true, whatever the search state.
        var recent = new StackPanel { Spacing = 6 };
        SetBinding(recent, Visual.IsVisibleProperty, "HasRecentServices");
        recent.Children.Add(CreateListCaption("Recent"));

        // BuildRecentServicesPanel supplies the items panel, replacing the default vertical stack
        // for recent services.
        var recentList = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildRecentServicesPanel),
            ItemTemplate = new FuncDataTemplate<ServiceLookupItem>((_, _) => BuildRecentServiceItem())
        };
        SetBinding(recentList, ItemsControl.ItemsSourceProperty, "RecentServices");
        recent.Children.Add(recentList);
        search.Children.Add(recent);

        var allServices = new StackPanel { Spacing = 6 };
        SetBinding(allServices, Visual.IsVisibleProperty, "!ShowSearchResults");
        allServices.Children.Add(CreateListCaption("All Services"));

        // MaxHeight 150 caps the full service list, which scrolls inside its own ScrollViewer.
        var allServicesBorder = new Border { CornerRadius = new CornerRadius(8), MaxHeight = 150 };
        SetResource(allServicesBorder, Border.BackgroundProperty, "BackgroundTertiaryBrush");

        var allServicesList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ServiceLookupItem>((_, _) => BuildServiceListItem())
        };
        SetBinding(allServicesList, ItemsControl.ItemsSourceProperty, "AllServices");
        allServicesBorder.Child = new ScrollViewer { Content = allServicesList };
        allServices.Children.Add(allServicesBorder);
        search.Children.Add(allServices);

        return search;
    }

    /// <summary>
    /// The description is marked required and has a validation line beneath it. Details is optional
    /// and multi-line: AcceptsReturn lets Enter insert a newline, and MinHeight 80 gives about
    /// three lines of room before it grows.
    /// </summary>
    private Control CreateDescriptionCard()
    {
        var content = new StackPanel { Spacing = 16 };
        content.Children.Add(CreateSectionHeader("DESCRIPTION"));

        var descriptionField = new StackPanel { Spacing = 6 };
        descriptionField.Children.Add(CreateRequiredFieldLabel("Description"));

        var descriptionInput = new TextBox
        {
            Watermark = "e.g., Consulting services",
            FontSize = 14,
            Padding = new Thickness(12, 10)
        };
        SetBinding(descriptionInput, TextBox.TextProperty, "Description");
        AutomationProperties.SetAutomationId(descriptionInput, "LineItemDescriptionInput");
        descriptionField.Children.Add(descriptionInput);

        // The message sits directly under the input and shows only while DescriptionError holds
        // text.
        descriptionField.Children.Add(CreateValidationMessage("DescriptionError"));
        content.Children.Add(descriptionField);

        var detailsField = new StackPanel { Spacing = 6 };
        detailsField.Children.Add(CreateFieldLabel("Details (optional)"));

        var detailsInput = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 80,
            FontSize = 14,
            Padding = new Thickness(12, 10),
            Watermark = "Additional details or notes..."
        };
        SetBinding(detailsInput, TextBox.TextProperty, "Details");
        AutomationProperties.SetAutomationId(detailsInput, "LineItemDetailsInput");
        detailsField.Children.Add(detailsInput);
        content.Children.Add(detailsField);

        return CreateCard(content);
    }

    /// <summary>
    /// Quantity and unit label share a row split "*,16,*" into equal halves with a 16 pixel gap.
    /// Rate follows, then a read-only line total card.
    /// </summary>
    private Control CreatePricingCard()
    {
        var content = new StackPanel { Spacing = 16 };
        content.Children.Add(CreateSectionHeader("PRICING"));

        var quantityRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,*") };

        var quantityField = new StackPanel { Spacing = 6 };
        Grid.SetColumn(quantityField, 0);
        quantityField.Children.Add(CreateRequiredFieldLabel("Quantity"));

        // DecimalPlaces 2 sets the control's precision. The watermark "1" is only a hint and puts
        // no value into Quantity.
        var quantityInput = new NumericTextBox { DecimalPlaces = 2, Watermark = "1" };
        // TwoWay is set explicitly so typed values reach Quantity whatever default mode the custom
        // ValueProperty registers.
        SetBinding(quantityInput, NumericTextBox.ValueProperty, "Quantity", BindingMode.TwoWay);
        AutomationProperties.SetAutomationId(quantityInput, "LineItemQuantityInput");
        quantityField.Children.Add(quantityInput);

        quantityField.Children.Add(CreateValidationMessage("QuantityError"));
        quantityRow.Children.Add(quantityField);

        var unitField = new StackPanel { Spacing = 6 };
        Grid.SetColumn(unitField, 2);
        unitField.Children.Add(CreateFieldLabel("Unit Label"));

        var unitInput = new TextBox
        {
            Watermark = "e.g., hours, each",
            FontSize = 14,
            Padding = new Thickness(12, 10)
        };
        SetBinding(unitInput, TextBox.TextProperty, "UnitLabel");
        AutomationProperties.SetAutomationId(unitInput, "LineItemUnitLabelInput");
        unitField.Children.Add(unitInput);
        quantityRow.Children.Add(unitField);

        content.Children.Add(quantityRow);

        var rateField = new StackPanel { Spacing = 6 };
        rateField.Children.Add(CreateRequiredFieldLabel("Rate"));

        var rateInput = new MoneyTextBox { Watermark = "0.00" };
        // Rate is bound TwoWay for the same reason as Quantity, so edits in the money box flow
        // back to the view model.
        SetBinding(rateInput, MoneyTextBox.ValueProperty, "Rate", BindingMode.TwoWay);
        AutomationProperties.SetAutomationId(rateInput, "LineItemRateInput");
        rateField.Children.Add(rateInput);

        rateField.Children.Add(CreateValidationMessage("RateError"));
        content.Children.Add(rateField);

        // The total grid declares "*,Auto" but only fills column 0, so the label and amount sit at
        // the left.
        var totalCard = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(16) };
        SetResource(totalCard, Border.BackgroundProperty, "AccentPrimaryMutedBrush");

        var totalGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var totalPanel = new StackPanel();

        var totalLabel = new TextBlock { Text = "Line Total", FontSize = 12 };
        SetResource(totalLabel, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        totalPanel.Children.Add(totalLabel);

        var totalValue = new TextBlock { FontSize = 24, FontWeight = FontWeight.SemiBold };
        // The total is only displayed; the view computes nothing and shows whatever
        // FormattedAmount the view model exposes.
        SetBinding(totalValue, TextBlock.TextProperty, "FormattedAmount");
        SetMonospaceFont(totalValue);
        SetResource(totalValue, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        totalPanel.Children.Add(totalValue);

        totalGrid.Children.Add(totalPanel);
        totalCard.Child = totalGrid;
        content.Children.Add(totalCard);

        return CreateCard(content);
    }

    /// <summary>
    /// IncludeNoCategoryOption adds a choice for leaving the line uncategorised. The control gets
    /// its options from CategoryItems and syncs its selection with CategoryId. The taxable checkbox
    /// then writes IsTaxable through ToggleButton's two-way IsChecked binding.
    /// </summary>
    private Control CreateOptionsCard()
    {
        var content = new StackPanel { Spacing = 16 };
        content.Children.Add(CreateSectionHeader("OPTIONS"));

        var categoryField = new StackPanel { Spacing = 6 };
        categoryField.Children.Add(CreateFieldLabel("Category"));

        var categoryInput = new CategoryAutoComplete
        {
            Watermark = "Search categories...",
            IncludeNoCategoryOption = true,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        SetBinding(categoryInput, CategoryAutoComplete.CategoriesProperty, "CategoryItems");
        SetBinding(categoryInput, CategoryAutoComplete.SelectedCategoryIdProperty, "CategoryId");
        AutomationProperties.SetAutomationId(categoryInput, "LineItemCategoryAutoComplete");
        categoryField.Children.Add(categoryInput);
        content.Children.Add(categoryField);

        var taxableBorder = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(16) };
        SetResource(taxableBorder, Border.BackgroundProperty, "BackgroundTertiaryBrush");

        var taxableCheckBox = new CheckBox { Content = "This item is taxable", FontSize = 14 };
        SetBinding(taxableCheckBox, ToggleButton.IsCheckedProperty, "IsTaxable");
        AutomationProperties.SetAutomationId(taxableCheckBox, "LineItemTaxableCheckbox");
        taxableBorder.Child = taxableCheckBox;
        content.Children.Add(taxableBorder);

        return CreateCard(content);
    }

    /// <summary>
    /// The banner sits last in the right column and appears only when HasError is true. The message
    /// wraps, so a long ErrorMessage grows the banner downward instead of widening the column.
    /// </summary>
    private Control CreateErrorBanner()
    {
        var banner = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12)
        };
        SetResource(banner, Border.BackgroundProperty, "SemanticErrorMutedBrush");
        SetResource(banner, Border.BorderBrushProperty, "SemanticErrorBrush");
        SetBinding(banner, Visual.IsVisibleProperty, "HasError");

        var message = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 13 };
        SetBinding(message, TextBlock.TextProperty, "ErrorMessage");
        SetResource(message, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        banner.Child = message;

        return banner;
    }

    /// <summary>
    /// The footer grid "*,Auto,Auto" leaves its first column empty, which pushes Cancel and Save to
    /// the right edge. Cancel's 12 pixel right margin spaces the two buttons.
    /// </summary>
    private Control CreateFooter()
    {
        var footer = new Border
        {
            Padding = new Thickness(24, 16),
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        Grid.SetRow(footer, 2);
        SetResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");
        SetResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };

        var cancelButton = new Button
        {
            Content = "Cancel",
            Padding = new Thickness(24, 10),
            MinWidth = 100,
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(cancelButton, 1);
        SetBinding(cancelButton, Button.CommandProperty, "CancelCommand");
        AutomationProperties.SetAutomationId(cancelButton, "LineItemCancelButton");
        grid.Children.Add(cancelButton);

        var saveButton = new Button
        {
            Padding = new Thickness(24, 10),
            MinWidth = 120,
            CornerRadius = new CornerRadius(6)
        };
        Grid.SetColumn(saveButton, 2);
        SetBinding(saveButton, Button.CommandProperty, "SaveCommand");
        // The button is enabled only when IsValid is true and SaveCommand can also execute, so
        // either one can disable it.
        SetBinding(saveButton, InputElement.IsEnabledProperty, "IsValid");
        SetResource(saveButton, TemplatedControl.BackgroundProperty, "AccentPrimaryBrush");
        SetResource(saveButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        AutomationProperties.SetAutomationId(saveButton, "LineItemSaveButton");

        var saveContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

        // A 16 by 16 indeterminate ring sits in front of the Save label and spins without
        // reporting progress.
        var progress = new FluentAvalonia.UI.Controls.FAProgressRing
        {
            Width = 16,
            Height = 16,
            IsIndeterminate = true
        };
        // The ring shows only while IsLoading is true; the label stays, so the button width barely
        // changes while the dialog loads.
        SetBinding(progress, Visual.IsVisibleProperty, "IsLoading");
        saveContent.Children.Add(progress);

        saveContent.Children.Add(new TextBlock { Text = "Save Line Item" });

        saveButton.Content = saveContent;
        grid.Children.Add(saveButton);

        footer.Child = grid;
        return footer;
    }

    /// <summary>
    /// Wraps a section in the common card frame. The corner radius is bound to the "RadiusMedium"
    /// resource, so that resource must hold a CornerRadius value for the binding to apply.
    /// </summary>
    private static Border CreateCard(Control content)
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16),
            Child = content
        };
        SetResource(card, Border.BackgroundProperty, "ShadeMediumBrush");
        SetResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
        SetResource(card, Border.CornerRadiusProperty, "RadiusMedium");
        return card;
    }

    /// <summary>
    /// Section captions are small, semibold and letter-spaced. Callers pass the text already
    /// uppercased, and it is shown as given.
    /// </summary>
    private static TextBlock CreateSectionHeader(string text)
    {
        var header = new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1
        };
        SetResource(header, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return header;
    }

    private static TextBlock CreateFieldLabel(string text)
    {
        var label = new TextBlock
        {
            Text = text,
            FontSize = 13,
            FontWeight = FontWeight.Medium
        };
        SetResource(label, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return label;
    }

    /// <summary>
    /// Pairs a normal field label with an asterisk in the error brush; the asterisk is only visual
    /// and enforces nothing.
    /// </summary>
    private static StackPanel CreateRequiredFieldLabel(string text)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        panel.Children.Add(CreateFieldLabel(text));

        var asterisk = new TextBlock { Text = "*", FontSize = 13 };
        SetResource(asterisk, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        panel.Children.Add(asterisk);

        return panel;
    }

    private static TextBlock CreateListCaption(string text)
    {
        var caption = new TextBlock { Text = text, FontSize = 12 };
        SetResource(caption, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return caption;
    }

    /// <summary>
    /// The same path is bound twice: once for the text and once for visibility through
    /// IsNotNullOrEmpty. Example: a null or "" error keeps the block hidden and out of the layout,
    /// while any non-empty string shows it in the error brush.
    /// </summary>
    private static TextBlock CreateValidationMessage(string path)
    {
        var message = new TextBlock { FontSize = 12 };
        SetBinding(message, TextBlock.TextProperty, path);
        SetResource(message, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        SetBinding(message, Visual.IsVisibleProperty, path, converter: StringConverters.IsNotNullOrEmpty);
        return message;
    }

    /// <summary>
    /// Looks up the font once, when the control is built, from application-level resources. If
    /// there is no current application, or the key is missing or holds something other than a
    /// FontFamily, the pattern match fails and the default font stays. Unlike SetResource, this
    /// does not track later changes.
    /// </summary>
    private static void SetMonospaceFont(TextBlock textBlock)
    {
        if (Avalonia.Application.Current?.FindResource("MonospaceFont") is FontFamily fontFamily)
        {
            textBlock.FontFamily = fontFamily;
        }
    }

    /// <summary>
    /// Binds to a resource observable instead of copying the value, so the property updates
    /// whenever the key resolves differently, such as when a detached control joins the tree or the
    /// theme resources change.
    /// </summary>
    private static void SetResource(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable(key));

    /// <summary>
    /// Bindings are created without a source, so they resolve against the target's DataContext.
    /// Path strings may start with "!" to negate the value, as "!UseService" does.
    /// BindingMode.Default defers to the mode registered on each property, and the converter is
    /// optional.
    /// </summary>
    private static void SetBinding(
        AvaloniaObject target,
        AvaloniaProperty property,
        string path,
        BindingMode mode = BindingMode.Default,
        IValueConverter? converter = null) =>
        target.Bind(property, new Binding(path) { Mode = mode, Converter = converter });
}
