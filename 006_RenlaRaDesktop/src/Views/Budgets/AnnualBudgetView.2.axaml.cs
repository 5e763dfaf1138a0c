/*
 * Loads the view's markup when constructed, and a nested static class supplies factory methods
 * that return value converters and controls typed as plain objects. Two of them build controls: a
 * text block bound to a caller-given property path, and a horizontal wrap panel.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Budgets;

public partial class AnnualBudgetView : UserControl
{
    public AnnualBudgetView()
    {
        // Fills this control from its markup, so the content defined there exists once
        // construction finishes.
        AvaloniaXamlLoader.Load(this);
    }

    private static class LayoutParts
    {
        public static object CreateMoneyToColorConverter()
        {
            return new MoneyToColorConverter();
        }

        public static object CreateVarianceToColorConverter()
        {
            return new VarianceToColorConverter();
        }

        public static object CreateBudgetPercentToBrushConverter()
        {
            return new BudgetPercentToBrushConverter();
        }

        public static object CreateBudgetPercentToMutedBrushConverter()
        {
            return new BudgetPercentToMutedBrushConverter();
        }

        public static object CreatePercentToWidthConverter()
        {
            return new PercentToWidthConverter();
        }

        public static object CreateIncomeToBrushValueConverter()
        {
            return new IncomeToBrushValueConverter();
        }

        public static object CreateItemTextBlock(string propertyPath)
        {
            var textBlock = new TextBlock();
            // The binding has no source, so the path resolves against the text block's
            // DataContext.
            textBlock.Bind(TextBlock.TextProperty, new Binding(propertyPath));
            return textBlock;
        }

        public static object CreateItemsPanel()
        {
            var panel = new WrapPanel();
            // Template priority lets a local value set later take precedence over this
            // orientation.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }
    }
}
