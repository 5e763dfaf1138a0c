/*
 * Builds one row of an annual budget table in code. The row is a bordered grid whose cells bind by
 * name to properties of its data context: category name, income flag, eight quarterly budget and
 * actual amounts, two totals, variance, and edit and remove commands. Converters and the monospace
 * font are looked up from resources once, when the row is built. Brushes bound through
 * DynamicResourceExtension keep following later resource changes.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Budgets;

namespace RenlaRa.Desktop.Views.Budgets;

public partial class AnnualBudgetView : UserControl
{
    /// <summary>
    /// Order matters: entry i goes to grid column i + 1, so Q1Budget lands in column 1 and Q4Actual
    /// in column 8, just before the totals in column 9.
    /// </summary>
    private static readonly string[] PeriodAmountPaths =
    {
        "Q1Budget", "Q1Actual", "Q2Budget", "Q2Actual",
        "Q3Budget", "Q3Actual", "Q4Budget", "Q4Actual"
    };

    public AnnualBudgetView()
    {
        InitializeComponent();
    }

    private Control BuildCategoryRow()
    {
        // If a key is not found, the `as` casts leave these null. The font is checked before use,
        // while the converters are handed to the bindings as they are.
        var incomeToBrush = this.FindResource("IncomeToBrushConverter") as IValueConverter;
        var varianceToColor = this.FindResource("VarianceToColorConverter") as IValueConverter;
        var monospace = this.FindResource("MonospaceFont") as FontFamily;

        var border = new Border
        {
            BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
            Padding = new Avalonia.Thickness(12, 8, 12, 8)
        };
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderMutedBrush"));
        border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));

        var hoverStyle = new Style(x => x.OfType<Border>().Class(":pointerover"));
        hoverStyle.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceHoverBrush")));
        border.Styles.Add(hoverStyle);

        // Thirteen columns: index 0 is the 200-wide name, indices 1–8 are the 120-wide quarter
        // amounts, indices 9–11 are the 100-wide totals and variance, and index 12 is Auto for the
        // buttons. Every Grid.SetColumn and AddAmount index below must stay in step with this
        // string.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("200,120,120,120,120,120,120,120,120,100,100,100,Auto")
        };
        border.Child = grid;

        var namePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        Grid.SetColumn(namePanel, 0);

        var incomeIcon = new SymbolIcon
        {
            Symbol = Symbol.Money,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        incomeIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("SemanticPositiveBrush"));
        ToolTip.SetTip(incomeIcon, "Income");
        // The money icon is bound to IsIncome, so it appears only on income categories.
        incomeIcon.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("IsIncome"));
        namePanel.Children.Add(incomeIcon);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
        nameText.Bind(TextBlock.ForegroundProperty, new Binding("IsIncome") { Converter = incomeToBrush });
        namePanel.Children.Add(nameText);
        grid.Children.Add(namePanel);

        // Local helper that captures grid and monospace. It right-aligns a bound amount in the
        // given column and formats it with N0. For example, 12345.6 shows as "12,346" under an
        // en-US culture. It returns the TextBlock so callers can change weight and colour
        // afterwards.
        TextBlock AddAmount(int column, string path)
        {
            var text = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(text, column);
            text.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = "{0:N0}" });
            if (monospace != null)
                text.FontFamily = monospace;
            grid.Children.Add(text);
            return text;
        }

        for (var i = 0; i < PeriodAmountPaths.Length; i++)
        {
            var amount = AddAmount(i + 1, PeriodAmountPaths[i]);
            // Quarter amounts share the name's income-dependent brush, so a whole income row reads
            // in one colour.
            amount.Bind(TextBlock.ForegroundProperty, new Binding("IsIncome") { Converter = incomeToBrush });
        }

        var totalBudget = AddAmount(9, "TotalBudget");
        totalBudget.FontWeight = FontWeight.SemiBold;
        totalBudget.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

        var totalActual = AddAmount(10, "TotalActual");
        totalActual.FontWeight = FontWeight.SemiBold;
        totalActual.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

        var variance = AddAmount(11, "Variance");
        variance.FontWeight = FontWeight.SemiBold;
        // The variance colour comes from the variance value itself through its converter, unlike
        // the two totals, which use a fixed primary text brush.
        variance.Bind(TextBlock.ForegroundProperty, new Binding("Variance") { Converter = varianceToColor });

        var actionPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        Grid.SetColumn(actionPanel, 12);

        var editButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Avalonia.Thickness(4),
            Content = new SymbolIcon { Symbol = Symbol.Edit, FontSize = 14 }
        };
        // Commands are resolved by property name on the row's data context.
        editButton.Bind(Button.CommandProperty, new Binding("EditCommand"));
        ToolTip.SetTip(editButton, "Edit category budget");
        actionPanel.Children.Add(editButton);

        var removeButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Avalonia.Thickness(4),
            Content = new SymbolIcon { Symbol = Symbol.Delete, FontSize = 14 }
        };
        removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        ToolTip.SetTip(removeButton, "Remove from budget");
        actionPanel.Children.Add(removeButton);

        grid.Children.Add(actionPanel);

        // The border is returned rather than the grid, so the bottom divider, padding and
        // backgrounds cover the whole row.
        return border;
    }
}
