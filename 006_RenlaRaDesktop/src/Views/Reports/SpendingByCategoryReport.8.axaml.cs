/*
 * Builds in code the display row for one transaction: an indented, bottom-bordered grid with date,
 * description, check-number, account and amount cells. Each cell's text binds to a property of the
 * row's own data context. The check-number and account cells get their visibility through
 * ReportBinding, which reads flags from the data context of the nearest UserControl ancestor.
 * Brushes and fonts are dynamic resources, so they follow theme changes after the row is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport : UserControl
{
    public SpendingByCategoryReport()
    {
        InitializeComponent();
    }

    private static Control BuildTransactionRow()
    {
        // The 56-pixel left margin indents every row by that amount.
        var border = new Border
        {
            Padding = new Thickness(6, 3, 6, 3),
            Margin = new Thickness(56, 0, 0, 0)
        };
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));
        // Only the bottom edge is drawn, so stacked rows get one divider line between them.
        border.BorderThickness = new Thickness(0, 0, 0, 1);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("80,*,Auto,Auto,120")
        };
        border.Child = grid;

        var dateText = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left
        };
        Grid.SetColumn(dateText, 0);
        // Uses a fixed month/day/year pattern.
        dateText.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "{0:MM/dd/yyyy}" });
        dateText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(dateText);

        var descriptionText = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 8, 0),
            TextAlignment = TextAlignment.Left,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(descriptionText, 1);
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
        descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(descriptionText);

        var checkNumberText = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(0, 0, 8, 0),
            Width = 56,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left
        };
        Grid.SetColumn(checkNumberText, 2);
        checkNumberText.Bind(TextBlock.TextProperty, new Binding("CheckNumber"));
        checkNumberText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        // Hidden unless the report-level ShowCheckNumber flag resolves to true.
        checkNumberText.Bind(Visual.IsVisibleProperty, ReportBinding("ShowCheckNumber"));
        checkNumberText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(checkNumberText);

        var accountText = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(0, 0, 8, 0),
            Width = 140,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(accountText, 3);
        accountText.Bind(TextBlock.TextProperty, new Binding("AccountName"));
        accountText.Bind(Visual.IsVisibleProperty, ReportBinding("ShowAccount"));
        accountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(accountText);

        var amountText = new TextBlock
        {
            TextAlignment = TextAlignment.Right
        };
        Grid.SetColumn(amountText, 4);
        // "C" uses the current culture's currency format, so 12.5 shows as $12.50 under en-US.
        amountText.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        amountText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        amountText.FontSize = 11;
        amountText.VerticalAlignment = VerticalAlignment.Center;
        amountText.Margin = new Thickness(12, 0, 12, 0);
        amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(amountText);

        return border;
    }

    /// <summary>
    /// The path starts at the nearest UserControl ancestor's DataContext rather than the row's data
    /// context, so one report flag drives every row. The string fallback "False" becomes false for
    /// IsVisible, which keeps the column hidden until the ancestor or property resolves.
    /// </summary>
    private static Binding ReportBinding(string propertyName) => new($"DataContext.{propertyName}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        FallbackValue = "False"
    };
}
