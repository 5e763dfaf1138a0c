/*
 * Builds a clickable report row, with a constructor that loads the control's markup and a static
 * helper that assembles, in code, one line-item row whose four text cells bind to a row object's
 * Description, Detail, Amount and Percentage. Clicking the row sends that row object to a
 * drill-down command found on the enclosing items control's data context.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

public partial class TaxSummaryReport : UserControl
{
    public TaxSummaryReport()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private static Control BuildLineItemRow()
    {
        var button = new Button();
        button.Classes.Add("report-drilldown-row");
        // The row's own data context is the line item, so the binding climbs to the nearest
        // ItemsControl ancestor to reach the DrillDownCommand on that control's data context.
        button.Bind(Button.CommandProperty, new Binding("DataContext.DrillDownCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // A path-less binding passes the whole line-item object as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var border = new Border();
        button.Content = border;
        border.Classes.Add("report-line-item");
        border.Padding = new Avalonia.Thickness(12, 8, 12, 8);

        // Description takes all remaining width, while detail, amount and percentage get fixed
        // widths of 250, 100 and 60.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,250,100,60")
        };
        border.Child = grid;

        var descriptionText = new TextBlock();
        grid.Children.Add(descriptionText);
        Grid.SetColumn(descriptionText, 0);
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
        descriptionText.FontSize = 13;
        descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

        var detailText = new TextBlock();
        grid.Children.Add(detailText);
        Grid.SetColumn(detailText, 1);
        detailText.Bind(TextBlock.TextProperty, new Binding("Detail"));
        detailText.FontSize = 11;
        detailText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        detailText.TextTrimming = TextTrimming.CharacterEllipsis;

        var amountText = new TextBlock();
        grid.Children.Add(amountText);
        Grid.SetColumn(amountText, 2);
        // The currency format follows the current culture.
        amountText.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:C}" });
        amountText.Classes.Add("report-amount");
        amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticNegativeBrush"));

        var percentageText = new TextBlock();
        grid.Children.Add(percentageText);
        Grid.SetColumn(percentageText, 3);
        // Shows one decimal place, so 12.345 appears as 12.3%.
        percentageText.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
        percentageText.FontSize = 12;
        percentageText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        percentageText.TextAlignment = TextAlignment.Right;
        percentageText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        return button;
    }
}
