/*
 * Builds the cells for a report grid whose rows expose Period, Category, Income, Expenses, Net,
 * IsPositive and SavingsRate. Each static template makes a fresh TextBlock bound to one row
 * property whenever a cell is realized. The amount columns go through CreateAmountCell so they
 * share right alignment, margins and a monospace font. Colours come from theme resources, except
 * Net, which is coloured from IsPositive.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Enums;
using RenlaRa.Infrastructure.Data;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Avalonia.Platform.Storage;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
    private static readonly FuncDataTemplate<object> PeriodCellTemplate = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Period")
    });

    private static readonly FuncDataTemplate<object> CategoryCellTemplate = new((_, _) => new TextBlock
    {
        [!TextBlock.TextProperty] = new Binding("Category")
    });

    private static readonly FuncDataTemplate<object> IncomeCellTemplate = new((_, _) =>
    {
        // The "C" format uses the current culture's currency symbol and grouping.
        var textBlock = CreateAmountCell("Income", "C");
        // The brush comes from the resource observable, so it is resolved from the resources the
        // cell sees once it is in the tree.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("SemanticPositiveBrush"));
        return textBlock;
    });

    private static readonly FuncDataTemplate<object> ExpensesCellTemplate = new((_, _) =>
    {
        var textBlock = CreateAmountCell("Expenses", "C");
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("SemanticNegativeBrush"));
        return textBlock;
    });

    private static readonly FuncDataTemplate<object> NetCellTemplate = new((_, _) =>
    {
        // Two-section format: 1234.5 shows as "+$1,234.50" and -20 as "-$20.00". Zero falls in the
        // first section and shows as "+$0.00".
        var textBlock = CreateAmountCell("Net", "{0:+$#,##0.00;-$#,##0.00}");
        // Colour follows the row's IsPositive flag through the converter, not the sign of Net
        // itself.
        textBlock[!TextBlock.ForegroundProperty] = new Binding("IsPositive")
        {
            Converter = BoolToColorConverter.PositiveNegative
        };
        return textBlock;
    });

    private static readonly FuncDataTemplate<object> SavingsRateCellTemplate = new((_, _) =>
    {
        // Built directly rather than through CreateAmountCell, so this column keeps the default
        // font. For example, 12.345 displays as "12.3%".
        var textBlock = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("SavingsRate") { StringFormat = "{0:F1}%" },
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("TextSecondaryBrush"));
        return textBlock;
    });

    public IncomeVsExpenseReport()
    {
        InitializeComponent();
    }

    private static TextBlock CreateAmountCell(string path, string stringFormat)
    {
        var textBlock = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(path) { StringFormat = stringFormat },
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        // A fixed-width font keeps the digits of right-aligned amounts lined up in a column.
        textBlock.Bind(TextBlock.FontFamilyProperty, textBlock.GetResourceObservable("MonospaceFont"));
        return textBlock;
    }
}
