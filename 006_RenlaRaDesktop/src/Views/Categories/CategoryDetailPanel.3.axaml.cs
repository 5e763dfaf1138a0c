/*
 * Builds, in code, the row control shown for each subcategory of the selected category, plus the
 * Yes/No pill buttons it uses. Every cell binds by property path to the row's DataContext, so one
 * tree serves whichever subcategory item it is attached to. Edits don't flow back through
 * bindings: the usage-type ComboBox binds one-way and the pills bind only their colours, so
 * changes reach the view model through OnSubcategoryUsageTypeChanged and the four OnSubcategory
 * Yes/No click handlers. Colours, radii and fonts come from dynamic resources, so they follow
 * runtime resource changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Accounts;
using MediatR;
using RenlaRa.Application.Categories;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Domain;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryDetailPanel : UserControl
{
    /// <summary>
    /// Typed as object, so BuildSubcategoryRow casts it to IEnumerable for ItemsSource; a value
    /// that isn't enumerable would throw InvalidCastException when a row is built.
    /// </summary>
    public static object UsageTypeOptions => CategoryOptions.UsageTypeOptions;

    public CategoryDetailPanel()
        => InitializeComponent();

    // Row shown for each subcategory of the selected category.
    private Control BuildSubcategoryRow()
    {
        // Only the bottom edge has thickness, giving a single divider line between stacked rows.
        var row = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(8, 6, 8, 6),
        };
        // The ! indexer applies a binding rather than a fixed value, so the brush is looked up as
        // a dynamic resource and updates if the resource changes.
        row[!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundSecondaryBrush");
        row[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderDefaultBrush");

        // Seven columns: the name takes all remaining width, the rest are fixed; the
        // Grid.SetColumn indices 0 to 6 below must stay in this order.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,45,55,110,90,70,32"),
            RowDefinitions = new RowDefinitions("Auto"),
        };
        row.Child = grid;

        var namePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(namePanel, 0);
        grid.Children.Add(namePanel);

        var icon = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Bindings with no Source resolve against the inherited DataContext, i.e. the subcategory
        // item this row displays.
        icon[!TextBlock.TextProperty] = new Binding("Icon");
        namePanel.Children.Add(icon);

        var name = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        name[!TextBlock.TextProperty] = new Binding("Name");
        name[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        namePanel.Children.Add(name);

        var count = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetColumn(count, 1);
        count[!TextBlock.TextProperty] = new Binding("TransactionCount");
        count[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextTertiaryBrush");
        count[!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont");
        grid.Children.Add(count);

        var typePill = new Border
        {
            Padding = new Thickness(4, 2, 4, 2),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetColumn(typePill, 2);
        typePill[!Border.BackgroundProperty] = new DynamicResourceExtension("BackgroundTertiaryBrush");
        typePill[!Border.CornerRadiusProperty] = new DynamicResourceExtension("RadiusSmall");
        grid.Children.Add(typePill);

        var typeText = new TextBlock { FontSize = 10 };
        // The converter turns the Type value into the text shown inside the pill.
        typeText[!TextBlock.TextProperty] = new Binding("Type")
        {
            Converter = CategoryTypeDisplayNameConverter.Instance,
        };
        typeText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        typePill.Child = typeText;

        var usageType = new ComboBox
        {
            ItemsSource = (IEnumerable)UsageTypeOptions,
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 100,
            Padding = new Thickness(6, 3, 6, 3),
            FontSize = 12,
        };
        Grid.SetColumn(usageType, 3);
        // OneWay means the selection mirrors UsageType but picking an item writes nothing back;
        // the SelectionChanged handler must apply it, and it can also run when the binding itself
        // changes the selection.
        usageType[!ComboBox.SelectedItemProperty] = new Binding("UsageType") { Mode = BindingMode.OneWay };
        usageType.SelectionChanged += OnSubcategoryUsageTypeChanged;
        grid.Children.Add(usageType);

        var taxDeductiblePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetColumn(taxDeductiblePanel, 4);
        // The left pill rounds only its left corners and the right pill only its right corners, so
        // the pair reads as one segmented control; "true" or "false" tells the converters which
        // value this pill stands for.
        taxDeductiblePanel.Children.Add(CreatePillButton("Yes", "IsTaxDeductible", "true", new CornerRadius(4, 0, 0, 4), OnSubcategoryTaxDeductibleYes));
        taxDeductiblePanel.Children.Add(CreatePillButton("No", "IsTaxDeductible", "false", new CornerRadius(0, 4, 4, 0), OnSubcategoryTaxDeductibleNo));
        grid.Children.Add(taxDeductiblePanel);

        var hiddenPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        Grid.SetColumn(hiddenPanel, 5);
        hiddenPanel.Children.Add(CreatePillButton("Yes", "IsHidden", "true", new CornerRadius(4, 0, 0, 4), OnSubcategoryHiddenYes));
        hiddenPanel.Children.Add(CreatePillButton("No", "IsHidden", "false", new CornerRadius(0, 4, 4, 0), OnSubcategoryHiddenNo));
        grid.Children.Add(hiddenPanel);

        var delete = new Button
        {
            Padding = new Thickness(4),
            MinWidth = 0,
            MinHeight = 0,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = new SymbolIcon
            {
                Symbol = Symbol.Delete,
                FontSize = 14,
            },
        };
        Grid.SetColumn(delete, 6);
        delete[!Button.CommandProperty] = new Binding("DeleteCommand");
        // The "!" prefix negates the bound value, so system subcategories show no delete button.
        delete[!Visual.IsVisibleProperty] = new Binding("!IsSystem");
        ToolTip.SetTip(delete, "Delete subcategory");
        // The "danger" class lets styles give this button its destructive appearance.
        delete.Classes.Add("danger");
        grid.Children.Add(delete);

        // No DataContext is set here; the row inherits it from where it is placed.
        return row;
    }

    /// <summary>
    /// Background and Foreground both bind to the same boolean path, and each converter receives
    /// the pill's parameter along with the current value, so a Yes and a No pill on one path can be
    /// styled differently.
    /// </summary>
    private static Button CreatePillButton(
        string content,
        string path,
        string parameter,
        CornerRadius cornerRadius,
        EventHandler<RoutedEventArgs> onClick)
    {
        var button = new Button
        {
            Content = content,
            Padding = new Thickness(6, 3, 6, 3),
            MinWidth = 0,
            MinHeight = 0,
            FontSize = 11,
            CornerRadius = cornerRadius,
        };
        // The click handler is the only path that changes the value; the bindings below only
        // colour the button.
        button.Click += onClick;
        button[!TemplatedControl.BackgroundProperty] = new Binding(path)
        {
            Converter = BoolToPillBrushConverter,
            ConverterParameter = parameter,
        };
        button[!TemplatedControl.ForegroundProperty] = new Binding(path)
        {
            Converter = BoolToPillForegroundConverter,
            ConverterParameter = parameter,
        };
        return button;
    }
}
