/*
 * Builds the transaction filter panel entirely in code, binding each control by path to properties
 * and commands on the inherited DataContext. InitializeComponent registers converters, then stacks
 * a clickable header above a collapsible body whose visibility follows IsFiltersExpanded. The body
 * holds a search row, an options row and a custom date range, each built by methods that share a
 * set of small static helpers for labels, groups, combo boxes, search fields and toggles.
 * Class-based styles attached to the body give those helper-made controls their spacing and fonts.
 * Colors and corner radii are dynamic resources, so they follow resource changes at runtime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class TransactionFilterPanel : UserControl
{
    /// <summary>
    /// The whole visual tree is created here; the bindings resolve once a DataContext reaches this
    /// control.
    /// </summary>
    public TransactionFilterPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The chevron converter is passed straight to the header, and is also stored under a resource
    /// key alongside the hex-to-brush converter so that key lookups can find them. The decimal
    /// converter is looked up in application resources; with no current application or no such key
    /// it is null, and the min and max amount bindings then run without a converter.
    /// </summary>
    private void InitializeComponent()
    {
        var expandChevronConverter = CreateExpandChevronConverter();
        Resources.Add("ExpandChevronConverter", expandChevronConverter);
        Resources.Add("HexToBrushConverter", CreateHexToBrushConverter());

        var decimalConverter = Application.Current?.FindResource("NullableDecimalConverter") as IValueConverter;

        var root = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        BindResource(root, Border.BackgroundProperty, "BackgroundTertiaryBrush");
        BindResource(root, Border.BorderBrushProperty, "BorderDefaultBrush");
        Content = root;

        var rootStack = new StackPanel();
        root.Child = rootStack;

        rootStack.Children.Add(CreateHeader(expandChevronConverter));
        rootStack.Children.Add(CreateBody(decimalConverter));
    }

    /// <summary>
    /// The whole header is one button bound to ToggleFiltersExpandedCommand, so a click anywhere on
    /// the header row toggles the body.
    /// </summary>
    private static Button CreateHeader(IValueConverter expandChevronConverter)
    {
        var headerButton = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(16, 8),
            Cursor = new Cursor(StandardCursorType.Hand),
            [!Button.CommandProperty] = new Binding("ToggleFiltersExpandedCommand"),
        };
        // The button stays transparent, so this hover style sets SurfaceHoverBrush on the
        // ContentPresenter inside the button template instead.
        headerButton.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")),
            },
        });

        // The star column between two Auto columns takes up the spare width, which pushes Clear
        // All in column 2 to the right edge while the title stays on the left.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        headerButton.Content = headerGrid;

        var titleStack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        Grid.SetColumn(titleStack, 0);
        headerGrid.Children.Add(titleStack);

        // The chevron's text comes from IsFiltersExpanded through the chevron converter, so it
        // changes whenever the body is shown or hidden.
        var chevron = new TextBlock
        {
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding("IsFiltersExpanded") { Converter = expandChevronConverter },
        };
        BindResource(chevron, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        titleStack.Children.Add(chevron);

        var title = new TextBlock
        {
            Text = "Filters",
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titleStack.Children.Add(title);

        // The badge shows ActiveFilterCount and appears only while HasActiveFilters is true, the
        // same flag that controls Clear All.
        var countBadge = new Border
        {
            Padding = new Thickness(8, 2),
            VerticalAlignment = VerticalAlignment.Center,
            [!Visual.IsVisibleProperty] = new Binding("HasActiveFilters"),
        };
        BindResource(countBadge, Border.BackgroundProperty, "AccentPrimaryMutedBrush");
        BindResource(countBadge, Border.CornerRadiusProperty, "RadiusFull");
        var countText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            [!TextBlock.TextProperty] = new Binding("ActiveFilterCount"),
        };
        BindResource(countText, TextBlock.ForegroundProperty, "AccentPrimaryBrush");
        countBadge.Child = countText;
        titleStack.Children.Add(countBadge);

        var clearAllButton = new Button
        {
            Content = "Clear All",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            FontSize = 13,
            Padding = new Thickness(8, 4),
            Cursor = new Cursor(StandardCursorType.Hand),
            [!Button.CommandProperty] = new Binding("ClearFiltersCommand"),
            [!Visual.IsVisibleProperty] = new Binding("HasActiveFilters"),
        };
        BindResource(clearAllButton, TemplatedControl.ForegroundProperty, "AccentPrimaryBrush");
        Grid.SetColumn(clearAllButton, 2);
        headerGrid.Children.Add(clearAllButton);

        return headerButton;
    }

    /// <summary>
    /// The styles added to bodyStack apply to its descendants. This is how the filter-group and
    /// filter-label classes set by the helpers get their spacing, margins and fonts.
    /// </summary>
    private Border CreateBody(IValueConverter? decimalConverter)
    {
        var body = new Border
        {
            Padding = new Thickness(16, 0, 16, 12),
            [!Visual.IsVisibleProperty] = new Binding("IsFiltersExpanded"),
        };

        var bodyStack = new StackPanel { Spacing = 10 };
        body.Child = bodyStack;

        // Every group gets a right margin of 16 from this style. A Margin set directly on a group
        // overrides it, which the rows below use to move or remove that gap.
        bodyStack.Styles.Add(new Style(x => x.OfType<StackPanel>().Class("filter-group"))
        {
            Setters =
            {
                new Setter(StackPanel.SpacingProperty, 2d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 16, 0)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        });
        bodyStack.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("filter-label"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Medium),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush")),
            },
        });
        bodyStack.Styles.Add(new Style(x => x.OfType<ComboBox>())
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4)),
                new Setter(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            },
        });
        bodyStack.Styles.Add(new Style(x => x.OfType<TextBox>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4)),
                new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            },
        });

        // The three rows stack in this order: searches, options, then the custom date range, which
        // is hidden unless IsCustomDateRange is true.
        bodyStack.Children.Add(CreateSearchRow());
        bodyStack.Children.Add(CreateOptionsRow(decimalConverter));
        bodyStack.Children.Add(CreateCustomDateRange());

        return body;
    }

    private Grid CreateSearchRow()
    {
        // The seven columns match group indexes 0 to 6. Tag and amount use Auto columns, so their
        // width comes from their content; the star columns split the remaining width in the ratio
        // 1 : 1.2 : 1.2 : 1 : 1.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,1.2*,1.2*,Auto,Auto,*,*"),
            RowDefinitions = new RowDefinitions("Auto"),
        };

        row.Children.Add(CreateFilterGroup(0,
            CreateFilterLabel("Account"),
            CreateFilterComboBox("AccountFilterItems", "SelectedAccountFilter",
                new FuncDataTemplate<AccountFilterItem>((item, _) => CreateAccountItemView(item)))));

        // Both the payee caption and the payee watermark are bound to properties, so the view
        // model controls their text.
        var payeeLabel = new TextBlock { [!TextBlock.TextProperty] = new Binding("PayeeFilterLabel") };
        payeeLabel.Classes.Add("filter-label");
        var payeeBox = new TextBox
        {
            FontSize = 13,
            [!TextBox.TextProperty] = new Binding("PayeeSearchText", BindingMode.TwoWay),
            [!TextBox.WatermarkProperty] = new Binding("PayeeSearchWatermark"),
        };
        row.Children.Add(CreateFilterGroup(1,
            payeeLabel,
            CreateSearchField(payeeBox, "ClearPayeeSearchCommand", "HasPayeeSearchText", "Clear payee search")));

        var categoryBox = new TextBox
        {
            Watermark = "Search category...",
            FontSize = 13,
            [!TextBox.TextProperty] = new Binding("CategorySearchText", BindingMode.TwoWay),
        };
        row.Children.Add(CreateFilterGroup(2,
            CreateFilterLabel("Category"),
            CreateSearchField(categoryBox, "ClearCategorySearchCommand", "HasCategorySearchText", "Clear category search")));

        var tagBox = new TextBox
        {
            Watermark = "Search tag...",
            FontSize = 13,
            MinWidth = 70,
            [!TextBox.TextProperty] = new Binding("TagSearchText", BindingMode.TwoWay),
        };
        var tagGroup = CreateFilterGroup(3,
            CreateFilterLabel("Tag"),
            CreateSearchField(tagBox, "ClearTagSearchCommand", "HasTagSearchText", "Clear tag search"));
        // Column 3 is Auto-sized, so this minimum keeps the tag group at least 100 wide even when
        // its box is empty.
        tagGroup.MinWidth = 100;
        row.Children.Add(tagGroup);

        var amountBox = new TextBox
        {
            Watermark = "e.g. 13.05",
            FontSize = 13,
            MinWidth = 80,
            [!TextBox.TextProperty] = new Binding("AmountSearchText", BindingMode.TwoWay),
        };
        var amountGroup = CreateFilterGroup(4,
            CreateFilterLabel("Amount"),
            CreateSearchField(amountBox, "ClearAmountSearchCommand", "HasAmountSearchText", "Clear amount search"));
        // The amount column is also Auto-sized, so its minimum width is set on the group in the
        // same way.
        amountGroup.MinWidth = 110;
        row.Children.Add(amountGroup);

        var statusGroup = CreateFilterGroup(5,
            CreateFilterLabel("Status"),
            CreateFilterComboBox("StatusFilterItems", "SelectedStatusFilter",
                new FuncDataTemplate<StatusFilterItem>((item, _) => CreateStatusItemView(item))));
        // This local margin is the same value the filter-group style would give.
        statusGroup.Margin = new Thickness(0, 0, 16, 0);
        row.Children.Add(statusGroup);

        var categoryTypeGroup = CreateFilterGroup(6,
            CreateFilterLabel("Category Type"),
            CreateFilterComboBox("CategoryTypeFilterItems", "SelectedCategoryTypeFilter",
                new FuncDataTemplate<CategoryTypeFilterItem>((item, _) => CreateCategoryTypeItemView(item))));
        // Category type is the last column, so a zero margin lets the row end flush, with no
        // trailing gap of 16.
        categoryTypeGroup.Margin = new Thickness(0);
        row.Children.Add(categoryTypeGroup);

        return row;
    }

    private Grid CreateOptionsRow(IValueConverter? decimalConverter)
    {
        // Five Auto columns size to their groups, and the trailing star column takes up whatever
        // width is left.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,Auto,*"),
            RowDefinitions = new RowDefinitions("Auto"),
        };

        var dateRangeCombo = CreateFilterComboBox("DateRangePresets", "SelectedDateRangePreset",
            new FuncDataTemplate<DateRangePresetItem>((item, _) => CreateDateRangePresetView(item)));
        dateRangeCombo.MinWidth = 140;
        row.Children.Add(CreateFilterGroup(0, CreateFilterLabel("Date Range"), dateRangeCombo));

        var typeCombo = CreateFilterComboBox("TransactionTypeFilterItems", "SelectedTransactionTypeFilter",
            new FuncDataTemplate<TransactionTypeFilterItem>((item, _) => CreateTransactionTypeItemView(item)));
        typeCombo.MinWidth = 120;
        var typeGroup = CreateFilterGroup(1, CreateFilterLabel("Type"), typeCombo);
        // A left margin replaces the style's right margin. The date-range group keeps its style
        // right margin of 16, so the gap before this group is 16 + 16 = 32, while later gaps are
        // 16.
        typeGroup.Margin = new Thickness(16, 0, 0, 0);
        row.Children.Add(typeGroup);

        var categoryCombo = CreateFilterComboBox("CategoryFilterItems", "SelectedCategoryFilter",
            new FuncDataTemplate<CategoryFilterItem>((item, _) => CreateCategoryItemView(item)));
        categoryCombo.MinWidth = 140;
        var categoryGroup = CreateFilterGroup(2, CreateFilterLabel("Category"), categoryCombo);
        categoryGroup.Margin = new Thickness(16, 0, 0, 0);
        row.Children.Add(categoryGroup);

        var providerCombo = CreateFilterComboBox("CategoryMethodFilterItems", "SelectedCategoryMethodFilter",
            new FuncDataTemplate<CategoryMethodFilterItem>((item, _) => CreateCategoryMethodItemView(item)));
        providerCombo.MinWidth = 140;
        var providerGroup = CreateFilterGroup(3, CreateFilterLabel("Provider"), providerCombo);
        providerGroup.Margin = new Thickness(16, 0, 0, 0);
        row.Children.Add(providerGroup);

        var amountRange = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto") };
        // Min and max are two-way bindings through the decimal converter. Typed text is written
        // back to MinAmountFilter and MaxAmountFilter through it, or as plain text when the
        // converter is null.
        var minBox = new TextBox
        {
            Watermark = "Min",
            FontSize = 13,
            MinWidth = 60,
            [!TextBox.TextProperty] = new Binding("MinAmountFilter", BindingMode.TwoWay) { Converter = decimalConverter },
        };
        Grid.SetColumn(minBox, 0);
        amountRange.Children.Add(minBox);
        var toText = new TextBlock
        {
            Text = "to",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0),
        };
        BindResource(toText, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        Grid.SetColumn(toText, 1);
        amountRange.Children.Add(toText);
        var maxBox = new TextBox
        {
            Watermark = "Max",
            FontSize = 13,
            MinWidth = 60,
            [!TextBox.TextProperty] = new Binding("MaxAmountFilter", BindingMode.TwoWay) { Converter = decimalConverter },
        };
        Grid.SetColumn(maxBox, 2);
        amountRange.Children.Add(maxBox);
        var amountRangeGroup = CreateFilterGroup(4, CreateFilterLabel("Amount Range"), amountRange);
        amountRangeGroup.Margin = new Thickness(16, 0, 0, 0);
        row.Children.Add(amountRangeGroup);

        var toggles = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        toggles.Children.Add(CreateShowOnlyToggle(
            new Binding("ShowOnlyUncategorized"),
            "Show only uncategorized transactions",
            Symbol.QuestionCircle,
            new TextBlock { [!TextBlock.TextProperty] = new Binding("UncategorizedFilterText") }));
        toggles.Children.Add(CreateShowOnlyToggle(
            new Binding("ShowOnlyAiSuggested"),
            "Show only transactions with AI-suggested categories",
            Symbol.Sparkle,
            new TextBlock { Text = "AI Suggested" }));
        // The splits toggle reads from the DataContext of an enclosing UserControl, not from this
        // panel's own DataContext. The fallbacks apply while that path cannot be resolved: the
        // toggle shows unchecked and the label shows plain "Splits". Once it resolves, a count of
        // 3 is shown as "Splits (3)".
        var splitsChecked = CreateParentViewModelBinding("ShowOnlySplits");
        splitsChecked.FallbackValue = "False";
        var splitsText = CreateParentViewModelBinding("SplitTransactionCount");
        splitsText.StringFormat = "Splits ({0})";
        splitsText.FallbackValue = "Splits";
        toggles.Children.Add(CreateShowOnlyToggle(
            splitsChecked,
            "Show only transactions that have been split",
            Symbol.Split,
            new TextBlock { [!TextBlock.TextProperty] = splitsText }));
        toggles.Children.Add(CreateShowOnlyToggle(
            new Binding("ShowOnlyWithAttachments"),
            "Show only transactions with attachments",
            Symbol.Attach,
            new TextBlock { [!TextBlock.TextProperty] = new Binding("AttachmentsFilterText") }));
        var showOnlyGroup = CreateFilterGroup(5, CreateFilterLabel("Show Only"), toggles);
        showOnlyGroup.Margin = new Thickness(16, 0, 0, 0);
        row.Children.Add(showOnlyGroup);

        return row;
    }

    /// <summary>
    /// The custom date range has From in column 0, a dash in column 1 and To in column 2. Its
    /// visibility follows IsCustomDateRange.
    /// </summary>
    private static Border CreateCustomDateRange()
    {
        var customRange = new Border
        {
            Padding = new Thickness(16),
            [!Visual.IsVisibleProperty] = new Binding("IsCustomDateRange"),
        };
        BindResource(customRange, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(customRange, Border.CornerRadiusProperty, "RadiusSmall");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto,Auto") };
        customRange.Child = grid;

        grid.Children.Add(CreateDateField(0, "From Date", "FromDate"));

        // The dash is bottom-aligned with a bottom margin of 10, so it sits beside the pickers
        // rather than beside their captions.
        var separator = new TextBlock
        {
            Text = "-",
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(16, 0, 16, 10),
        };
        BindResource(separator, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        Grid.SetColumn(separator, 1);
        grid.Children.Add(separator);

        grid.Children.Add(CreateDateField(2, "To Date", "ToDate"));

        return customRange;
    }

    /// <summary>
    /// The caption goes above a CalendarDatePicker whose SelectedDate is bound two-way to datePath,
    /// so picking a date writes it back to the view model.
    /// </summary>
    private static StackPanel CreateDateField(int column, string label, string datePath)
    {
        var field = new StackPanel { Spacing = 4 };
        Grid.SetColumn(field, column);

        var caption = new TextBlock { Text = label, FontSize = 12 };
        BindResource(caption, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        field.Children.Add(caption);

        field.Children.Add(new CalendarDatePicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            IsTodayHighlighted = true,
            [!CalendarDatePicker.SelectedDateProperty] = new Binding(datePath, BindingMode.TwoWay),
        });

        return field;
    }

    private static TextBlock CreateFilterLabel(string text)
    {
        var label = new TextBlock { Text = text };
        label.Classes.Add("filter-label");
        return label;
    }

    /// <summary>
    /// The group is placed in a Grid column through an attached property, so the caller must add it
    /// to a Grid. Its children stack vertically, label first, in the order they are passed.
    /// </summary>
    private static StackPanel CreateFilterGroup(int column, params Control[] children)
    {
        var group = new StackPanel();
        group.Classes.Add("filter-group");
        Grid.SetColumn(group, column);
        group.Children.AddRange(children);
        return group;
    }

    /// <summary>
    /// Each filter combo box takes its items and its selected item from two paths. SelectedItem
    /// binds two-way by default in Avalonia, so a choice in the UI is written back to selectedPath.
    /// </summary>
    private static ComboBox CreateFilterComboBox(string itemsPath, string selectedPath, IDataTemplate itemTemplate)
    {
        return new ComboBox
        {
            ItemTemplate = itemTemplate,
            [!ItemsControl.ItemsSourceProperty] = new Binding(itemsPath),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding(selectedPath),
        };
    }

    /// <summary>
    /// The text box fills the star column and the clear button sits in the Auto column beside it.
    /// The button appears only while clearVisiblePath is true, and it runs the command bound at
    /// clearCommandPath.
    /// </summary>
    private static Grid CreateSearchField(TextBox textBox, string clearCommandPath, string clearVisiblePath, string clearTip)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        Grid.SetColumn(textBox, 0);
        grid.Children.Add(textBox);

        var clearButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(4),
            Margin = new Thickness(2, 0, 0, 0),
            Content = new SymbolIcon { Symbol = Symbol.Dismiss, FontSize = 12 },
            [!Button.CommandProperty] = new Binding(clearCommandPath),
            [!Visual.IsVisibleProperty] = new Binding(clearVisiblePath),
        };
        ToolTip.SetTip(clearButton, clearTip);
        Grid.SetColumn(clearButton, 1);
        grid.Children.Add(clearButton);

        return grid;
    }

    /// <summary>
    /// The given TextBlock has its font size and alignment changed in place, then goes beside the
    /// icon. IsChecked is two-way by default on a ToggleButton, so clicking writes the new state
    /// back through the binding.
    /// </summary>
    private static ToggleButton CreateShowOnlyToggle(IBinding isChecked, string tip, Symbol symbol, TextBlock text)
    {
        text.FontSize = 13;
        text.VerticalAlignment = VerticalAlignment.Center;

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        content.Children.Add(new SymbolIcon { Symbol = symbol, FontSize = 14 });
        content.Children.Add(text);

        var toggle = new ToggleButton
        {
            Padding = new Thickness(12, 6),
            Content = content,
            [!ToggleButton.IsCheckedProperty] = isChecked,
        };
        BindResource(toggle, TemplatedControl.CornerRadiusProperty, "RadiusMedium");
        ToolTip.SetTip(toggle, tip);
        return toggle;
    }

    /// <summary>
    /// FindAncestor with AncestorLevel 2 skips the nearest UserControl, which is this panel, and
    /// resolves DataContext.path on the next UserControl up the tree.
    /// </summary>
    private static Binding CreateParentViewModelBinding(string path)
    {
        return new Binding($"DataContext.{path}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
                AncestorLevel = 2,
            },
        };
    }

    /// <summary>
    /// The indexer with ! binds the property to the resource key as a dynamic resource. The value
    /// then updates when the resource behind that key changes, for example on a theme switch.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target[!property] = new DynamicResourceExtension(key);
    }
}
