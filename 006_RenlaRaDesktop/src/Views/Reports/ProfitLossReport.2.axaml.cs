using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Profit and loss report — sectioned table of Revenue, Cost of Sales, Gross Profit,
/// Expenses, Net Income, with prior period when available.
/// </summary>
public partial class ProfitLossReport : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProfitLossReport"/> class.
    /// </summary>
    public ProfitLossReport() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Cell showing the row title.
    /// </summary>
    internal static IDataTemplate TitleCellTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        // The binding is by property name against the row's DataContext, so renaming the row
        // property leaves the cell blank with no compile error.
        text[!TextBlock.TextProperty] = new Binding("Title");
        return text;
    });

    /// <summary>
    /// Cell showing the account name with an optional badge.
    /// </summary>
    internal static IDataTemplate AccountCellTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };

        var name = new TextBlock();
        name[!TextBlock.TextProperty] = new Binding("AccountName");
        // A dynamic resource lets the brush follow theme changes while the report is open.
        name[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        panel.Children.Add(name);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The badge is shown only when HasBadge is true, so BadgeText is ignored on rows without
        // it.
        badge[!Visual.IsVisibleProperty] = new Binding("HasBadge");
        badge[!Border.BackgroundProperty] = new DynamicResourceExtension("AccentBackgroundBrush");

        var badgeText = new TextBlock { FontSize = 11 };
        badgeText[!TextBlock.TextProperty] = new Binding("BadgeText");
        badgeText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush");
        badge.Child = badgeText;
        panel.Children.Add(badge);

        return panel;
    });

    /// <summary>
    /// Cell showing the current period amount as currency.
    /// </summary>
    internal static IDataTemplate AmountCellTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        // The "C" format uses the current culture, so in en-US 1234.5 renders as "$1,234.50".
        text[!TextBlock.TextProperty] = new Binding("Amount") { StringFormat = "C" };
        text[!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont");
        return text;
    });

    /// <summary>
    /// Cell showing the prior period amount, hidden when there is none.
    /// </summary>
    internal static IDataTemplate PriorAmountCellTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
    {
        // The 12-unit side margins match the other cells so the columns line up.
        var text = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        text[!TextBlock.TextProperty] = new Binding("PriorAmountDisplay");
        text[!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont");
        // The cell is shown only when PriorAmount is non-null, while its text comes from
        // PriorAmountDisplay, so a row with no prior value shows an empty cell rather than a zero.
        text[!Visual.IsVisibleProperty] = new Binding("PriorAmount") { Converter = ObjectConverters.IsNotNull };
        return text;
    });
}
