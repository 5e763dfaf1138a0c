/*
 * Loads the report's XAML layout and supplies a code-built row template for tax line items. Each
 * row is a button wrapping a bordered three-column grid that shows the description, the tax amount
 * as currency and the effective rate. The button's command comes from the enclosing ItemsControl's
 * DataContext, and the row's data item is passed as its parameter. Colours and font come from
 * resource lookups that keep tracking those resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class TaxSummaryReport : UserControl
{
    public TaxSummaryReport()
    {
        // Parses the companion XAML into this instance; without this call the control has no
        // content.
        AvaloniaXamlLoader.Load(this);
    }

    // Row template for a single tax line item; clicking it drills down via the report view model.
    private static Control BuildLineItemRow()
    {
        var button = new Button();
        button.Classes.Add("report-drilldown-row");
        // The row's DataContext is the line item itself, so the command is looked up on the
        // nearest ItemsControl ancestor's DataContext instead.
        button.Bind(Button.CommandProperty, new Binding($"DataContext.DrillDownCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // An empty-path binding passes the whole row item as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var border = new Border
        {
            Padding = new Thickness(12, 8, 12, 8)
        };
        border.Classes.Add("report-line-item");
        button.Content = border;

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,100,60")
        };
        border.Child = grid;

        var description = new TextBlock
        {
            FontSize = 13
        };
        Grid.SetColumn(description, 0);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextPrimaryBrush"));
        grid.Children.Add(description);

        var amount = new TextBlock();
        Grid.SetColumn(amount, 1);
        // C formats with the current culture's currency, e.g. 1234.5 gives "$1,234.50" under
        // en-US.
        amount.Bind(TextBlock.TextProperty, new Binding("TaxAmount")
        {
            StringFormat = "{0:C}"
        });
        amount.Classes.Add("report-amount");
        amount.Bind(TextBlock.ForegroundProperty, amount.GetResourceObservable("SemanticNegativeBrush"));
        grid.Children.Add(amount);

        var rate = new TextBlock
        {
            FontSize = 12,
            TextAlignment = TextAlignment.Right
        };
        Grid.SetColumn(rate, 2);
        // F1 prints the value as-is with one decimal and a literal percent sign, so 22.04 gives
        // "22.0%" and 0.22 gives "0.2%".
        rate.Bind(TextBlock.TextProperty, new Binding("EffectiveRate")
        {
            StringFormat = "{0:F1}%"
        });
        rate.Bind(TextBlock.FontFamilyProperty, rate.GetResourceObservable("MonospaceFont"));
        rate.Bind(TextBlock.ForegroundProperty, rate.GetResourceObservable("TextSecondaryBrush"));
        grid.Children.Add(rate);

        // The button is the template root, so the whole row is clickable.
        return button;
    }
}
