/*
 * Builds, in code, the visual row that shows one loan schedule entry, through a shared template.
 * The template calls BuildScheduleRow, which lays out a ten-column grid and fills each column with
 * CreateCell. Each cell binds its text to a named property of the row's data context and its
 * colour to a theme resource. The row's "paid" and "future" style classes follow the item's IsPaid
 * and IsFuture values.
 */
namespace RenlaRa.Desktop.Views.Loans;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Loans;

public partial class LoanCenterView : UserControl
{
    /// <summary>
    /// The true argument lets Avalonia recycle built rows for other items, which works because
    /// every value is bound rather than copied from the item.
    /// </summary>
    internal static readonly FuncDataTemplate<object> ScheduleRowTemplate =
        new((_, _) => BuildScheduleRow(), true);

    // The constructor is in LoanCenterView.axaml.cs.

    private static Control BuildScheduleRow()
    {
        var row = new Border
        {
            Padding = new Thickness(12, 8, 12, 8),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        // A resource observable, unlike a one-time lookup, keeps the brush current when the theme
        // changes.
        row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("BorderDefaultBrush"));
        // The class is present only while IsPaid is true.
        row.BindClass("paid", new Binding("IsPaid"), null!);
        row.BindClass("future", new Binding("IsFuture"), null!);

        // The first two columns are fixed at 45 and 85 pixels, and the other eight split the
        // remaining width equally.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("45,85,*,*,*,*,*,*,*,*"),
        };

        grid.Children.Add(CreateCell(0, "PaymentNumber", null, "TextSecondaryBrush", false, null));
        grid.Children.Add(CreateCell(1, "DueDate", "{0:M/d/yy}", "TextPrimaryBrush", false, null));
        grid.Children.Add(CreateCell(2, "BeginningBalance", "{0:C}", "TextPrimaryBrush", true, new Thickness(0, 0, 6, 0)));
        grid.Children.Add(CreateCell(3, "Payment", "{0:C}", "TextPrimaryBrush", true, new Thickness(0, 0, 6, 0)));
        grid.Children.Add(CreateCell(4, "Principal", "{0:C}", "AccentPrimaryBrush", true, new Thickness(0, 0, 6, 0)));
        grid.Children.Add(CreateCell(5, "Interest", "{0:C}", "TextPrimaryBrush", true, new Thickness(0, 0, 6, 0)));
        grid.Children.Add(CreateCell(6, "ExtraPayment", "{0:C}", "SemanticSuccessBrush", true, new Thickness(0, 0, 6, 0)));
        grid.Children.Add(CreateCell(7, "Escrow", "{0:C}", "SemanticWarningBrush", true, new Thickness(0, 0, 6, 0)));

        // Kept in a variable so that its weight can be set before it is added.
        var total = CreateCell(8, "TotalPayment", "{0:C}", "TextPrimaryBrush", true, new Thickness(0, 0, 6, 0));
        total.FontWeight = FontWeight.SemiBold;
        grid.Children.Add(total);

        grid.Children.Add(CreateCell(9, "EndingBalance", "{0:C}", "TextSecondaryBrush", true, new Thickness(0, 0, 8, 0)));

        row.Child = grid;
        return row;
    }

    /// <summary>
    /// Builds one bound cell. For example, "{0:C}" turns 1234.5 into "$1,234.50" under en-US
    /// culture.
    /// </summary>
    private static TextBlock CreateCell(int column, string path, string? format, string brushKey, bool alignRight, Thickness? margin)
    {
        var cell = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(cell, column);

        var binding = new Binding(path);
        // A null format shows the bound value's plain text.
        if (format != null)
        {
            binding.StringFormat = format;
        }

        cell.Bind(TextBlock.TextProperty, binding);
        cell.Bind(TextBlock.ForegroundProperty, cell.GetResourceObservable(brushKey));

        if (alignRight)
        {
            cell.TextAlignment = TextAlignment.Right;
        }

        if (margin.HasValue)
        {
            cell.Margin = margin.Value;
        }

        return cell;
    }
}
