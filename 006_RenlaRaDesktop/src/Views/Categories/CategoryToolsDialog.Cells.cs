/*
 * Builds in code the controls the category tools dialog shows for each row: a card for one payee
 * in the consistency tab, and the amount and current-category cells of a transaction to reassign.
 * Every value is bound by property name against the DataContext the control inherits, so renaming
 * a view-model property breaks its binding at runtime, not at build time. Brushes are looked up by
 * resource key through BindResource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryToolsDialog
{
    /// <summary>
    /// One payee of the consistency tab: its check box, name, transaction count and category
    /// breakdown, the category to fix it to, and the button that applies that fix.
    /// </summary>
    private static Control BuildPayeeConsistencyRow(PayeeConsistencyRowViewModel? row)
    {
        var select = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
        // TwoWay, so ticking the box writes IsSelected back to the row view model as well as
        // showing it.
        select.Bind(ToggleButton.IsCheckedProperty, new Binding(nameof(PayeeConsistencyRowViewModel.IsSelected)) { Mode = BindingMode.TwoWay });

        var name = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold };
        name.Bind(TextBlock.TextProperty, new Binding(nameof(PayeeConsistencyRowViewModel.DisplayPayee)));
        BindResource(name, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var count = new TextBlock { FontSize = 12 };
        count.Bind(TextBlock.TextProperty, new Binding(nameof(PayeeConsistencyRowViewModel.TotalTransactionCount)) { StringFormat = "{0} transactions" });
        BindResource(count, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var breakdown = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
        breakdown.Bind(TextBlock.TextProperty, new Binding(nameof(PayeeConsistencyRowViewModel.CategoryBreakdown)));
        BindResource(breakdown, TextBlock.ForegroundProperty, "TextTertiaryBrush");

        // The name and the count sit side by side above the wrapping breakdown. This stack goes in
        // the star column, so it takes up all changes in card width.
        var details = new StackPanel
        {
            Spacing = 2,
            Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { name, count } },
                breakdown
            }
        };
        Grid.SetColumn(details, 2);

        var target = new ComboBox { MinWidth = 200, PlaceholderText = "Fix to category", VerticalAlignment = VerticalAlignment.Center };
        target.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(PayeeConsistencyRowViewModel.AvailableCategories)));
        // The list comes from the row's own AvailableCategories. Because SelectedValueBinding
        // reads each CategoryOptionItem's Id, the value written back to FixToCategoryId is the
        // chosen category's id, not the item.
        target.Bind(SelectingItemsControl.SelectedValueProperty, new Binding(nameof(PayeeConsistencyRowViewModel.FixToCategoryId)) { Mode = BindingMode.TwoWay });
        target.SelectedValueBinding = new Binding(nameof(CategoryOptionItem.Id));
        Grid.SetColumn(target, 4);

        var apply = new Button { Content = "Apply", Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        apply.Bind(Button.CommandProperty, new Binding(nameof(PayeeConsistencyRowViewModel.ApplyFixCommand)));
        // The "!" negates IsApplying, so Apply stays disabled while a fix for this row is running.
        apply.Bind(Avalonia.Input.InputElement.IsEnabledProperty, new Binding("!" + nameof(PayeeConsistencyRowViewModel.IsApplying)));
        Grid.SetColumn(apply, 5);

        // Columns are check box, a 12-unit gap, details (star), another 12-unit gap, combo box,
        // and Apply button. Only the details column shrinks or grows with the card.
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 12),
            Margin = new Thickness(0, 0, 0, 8),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,12,*,12,Auto,Auto"),
                Children = { select, details, target, apply }
            }
        };
        BindResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
        return card;
    }

    /// <summary>
    /// The amount of a transaction to reassign, right-aligned with two decimals.
    /// </summary>
    private static Control BuildAmountCell(TransactionForReassignmentRowViewModel? row)
    {
        var amount = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // N2 gives two decimals with group separators and no currency symbol, so 1234.5 shows as
        // "1,234.50" in an en-US culture.
        amount.Bind(TextBlock.TextProperty, new Binding(nameof(TransactionForReassignmentRowViewModel.Amount)) { StringFormat = "{0:N2}" });
        BindResource(amount, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return amount;
    }

    /// <summary>
    /// The category a transaction to reassign has now.
    /// </summary>
    private static Control BuildCurrentCategoryCell(TransactionForReassignmentRowViewModel? row)
    {
        // CharacterEllipsis cuts a long category name with an ellipsis instead of letting it widen
        // the column.
        var category = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        category.Bind(TextBlock.TextProperty, new Binding(nameof(TransactionForReassignmentRowViewModel.CurrentCategoryName)));
        BindResource(category, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return category;
    }
}
