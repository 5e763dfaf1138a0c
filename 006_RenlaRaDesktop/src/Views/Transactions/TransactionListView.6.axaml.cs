/*
 * Builds the category cell of the transaction list in code. The cell is a Panel holding three
 * overlaid children whose visibility comes from the row's data context. The category text shows
 * when the row has no splits. A red "!" badge shows when the transfer is broken. A "Split" badge
 * shows when there are splits, and its tooltip is assembled by BuildSplitTooltip.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    /// <summary>
    /// Category cell: the category text for plain rows, a red "!" badge when
    /// the transfer link is broken, and a "Split" badge whose tooltip lists
    /// the split lines.
    /// </summary>
    private static Control BuildCategoryCell()
    {
        // A Panel stacks its children in the same space, so the right-aligned broken-transfer
        // badge sits over the category text rather than beside it.
        var cell = new Panel();

        var categoryText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 0, 8, 0),
        };
        categoryText.Bind(TextBlock.TextProperty, new Binding("CategoryDisplay"));
        // The "!" prefix negates HasSplits, so the text and the split badge are never visible
        // together.
        categoryText.Bind(Visual.IsVisibleProperty, new Binding("!HasSplits"));
        categoryText.Bind(ToolTip.TipProperty, new Binding("CategoryTooltip"));
        // This is the base colour. The two class styles added after it set the same property and
        // take precedence when their class is on, because later styles in one collection win.
        categoryText.Styles.Add(new Style(x => x.OfType<TextBlock>())
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush")) },
        });
        // BindClass toggles the class from the bound bool. Because the "uncategorized" style is
        // added last, it decides the colour if both flags are true.
        categoryText.BindClass("transfer", new Binding("IsTransfer"), null!);
        categoryText.BindClass("uncategorized", new Binding("IsUncategorized"), null!);
        categoryText.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("transfer"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticInfoBrush")) },
        });
        categoryText.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("uncategorized"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticWarningBrush")) },
        });
        // Only transfers are italic. The converter maps true to Italic and false to Normal.
        categoryText.Bind(TextBlock.FontStyleProperty, new Binding("IsTransfer")
        {
            Converter = new BoolToFontStyleConverter { TrueValue = FontStyle.Italic, FalseValue = FontStyle.Normal },
        });
        cell.Children.Add(categoryText);

        // Broken transfer link badge.
        var brokenTransferBadge = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(3, 1, 3, 1),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 4, 0),
            Child = new TextBlock
            {
                Text = "!",
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(Colors.White),
            },
        };
        brokenTransferBadge.Bind(Visual.IsVisibleProperty, new Binding("IsBrokenTransfer"));
        // Binding a DynamicResourceExtension keeps the brush in step when the theme's resources
        // change. A plain assignment would freeze the colour at build time.
        brokenTransferBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
        // The tooltip is a fixed string, so unlike the split tooltip it needs no data binding.
        ToolTip.SetTip(brokenTransferBadge, "Transfer link is broken. Use Repair Transfers to fix.");
        cell.Children.Add(brokenTransferBadge);

        // Split badge with a tooltip that lists the split lines.
        var splitBadge = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF6366F1)),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(8, 2, 8, 2),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(8, 0, 0, 0),
            Child = new TextBlock
            {
                Text = "Split",
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(Colors.White),
            },
        };
        splitBadge.Bind(Visual.IsVisibleProperty, new Binding("HasSplits"));
        // One tooltip control is built for this cell and attached to the badge. Its contents are
        // resolved through bindings rather than values set here.
        ToolTip.SetTip(splitBadge, BuildSplitTooltip());
        cell.Children.Add(splitBadge);

        return cell;
    }

    /// <summary>
    /// Lays out the split tooltip as four stacked parts. These are a title, a rule, a three-column
    /// header and an ItemsControl of split lines, with themed brushes on the border and texts.
    /// </summary>
    private static Control BuildSplitTooltip()
    {
        var title = new TextBlock
        {
            Text = "Split Details",
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
        };
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

        // With only a top thickness of 1, this Border draws as a one-pixel horizontal rule between
        // the title and the headers.
        var separator = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        separator.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush"));

        var categoryHeader = new TextBlock
        {
            Text = "Category",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
        };
        Grid.SetColumn(categoryHeader, 0);
        categoryHeader.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        var amountHeader = new TextBlock
        {
            Text = "Amount",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(16, 0, 16, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(amountHeader, 1);
        amountHeader.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        var memoHeader = new TextBlock
        {
            Text = "Memo",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(8, 0, 0, 0),
        };
        Grid.SetColumn(memoHeader, 2);
        memoHeader.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        // The star, Auto and star columns give Category and Memo equal shares of the leftover
        // width. The Amount column takes only what its text and 16-unit side margins need.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(1, GridUnitType.Star),
            },
            Children = { categoryHeader, amountHeader, memoHeader },
        };

        // Each SplitTooltipItem gets a fresh control from BuildSplitTooltipLine. The template
        // ignores the item and parent arguments and relies on bindings inside the line.
        var lines = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SplitTooltipItem>((_, _) => BuildSplitTooltipLine()),
        };
        // This is a path binding with no explicit source, so the data context the tooltip content
        // receives must expose SplitTooltipItems. If it does not, the list stays empty and only
        // the headers show.
        lines.Bind(ItemsControl.ItemsSourceProperty, new Binding("SplitTooltipItems"));

        // Width is kept between 320 and 500 units, so long memos wrap or clip instead of
        // stretching the tooltip.
        var tooltip = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12),
            MinWidth = 320,
            MaxWidth = 500,
            Child = new StackPanel
            {
                Spacing = 8,
                Children = { title, separator, headerGrid, lines },
            },
        };
        tooltip.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
        tooltip.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderDefaultBrush"));
        return tooltip;
    }
}
