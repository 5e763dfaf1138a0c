/*
 * Builds, in code rather than markup, the row shown for each subcategory of the
 * spending-by-category report. A static data template calls BuildSubcategoryRow for each item.
 * That method returns a new Border holding a four-column grid whose text blocks bind to the item's
 * Name, Amount, Percentage and TransactionCount. Brushes and the monospace font come from dynamic
 * resources, so they follow theme changes at run time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport : UserControl
{
    /// <summary>
    /// Both lambda arguments are ignored, and each call builds a fresh control tree, so rows never
    /// share controls.
    /// </summary>
    private static readonly FuncDataTemplate<object> SubcategoryRowTemplate =
        new((_, _) => BuildSubcategoryRow());

    public SpendingByCategoryReport()
    {
        // Loads the control's companion .axaml markup.
        InitializeComponent();
    }

    private static Border BuildSubcategoryRow()
    {
        // The 28-pixel left margin indents subcategory rows, and the bottom-only border draws a
        // separator between them.
        var row = new Border
        {
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(28, 0, 0, 0),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        row.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));

        // Name takes the remaining width as a star column, while the three numeric columns are
        // fixed at 120, 80 and 80 pixels.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(120, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(80, GridUnitType.Pixel))
            }
        };
        row.Child = grid;

        var name = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(name, 0);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(name);

        var amount = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(amount, 1);
        // "C" uses the current culture's currency format, so 1234.5 shows as $1,234.50 under
        // en-US.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        amount.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        amount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(amount);

        var percentage = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(percentage, 2);
        // The value is expected already scaled to 0–100: 12.345 shows as 12.3%, while 0.123 would
        // show as 0.1%.
        percentage.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
        percentage.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(percentage);

        var count = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(count, 3);
        // With no StringFormat, the count shows as its plain text form.
        count.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
        count.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(count);

        return row;
    }
}
