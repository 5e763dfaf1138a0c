/*
 * Translates the application's export settings into the desktop renderer's page types, and fills
 * in running balances over a grouped export. The three mapping methods are independent, and each
 * returns a fixed fallback for a value it does not list. ComputeRunningBalance walks the group
 * tree depth-first, visiting children in their listed order. One accumulator passed by reference
 * carries the total from leaf to leaf, and each leaf row gets a "RunningBalance" entry holding the
 * sum so far.
 */
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Maps export domain models to desktop renderer models.
/// </summary>
public static class ExportLayoutHelper
{
    /// <summary>
    /// Any size not listed here falls back to Letter.
    /// </summary>
    public static PaperSize MapPaperSize(ExportPaperSize size) => size switch
    {
        ExportPaperSize.Letter => PaperSize.Letter,
        ExportPaperSize.Legal => PaperSize.Legal,
        ExportPaperSize.A4 => PaperSize.A4,
        ExportPaperSize.A3 => PaperSize.A3,
        _ => PaperSize.Letter
    };

    /// <summary>
    /// An unlisted orientation becomes Landscape, not Portrait.
    /// </summary>
    public static PageOrientation MapOrientation(ExportPageOrientation orientation) => orientation switch
    {
        ExportPageOrientation.Portrait => PageOrientation.Portrait,
        ExportPageOrientation.Landscape => PageOrientation.Landscape,
        _ => PageOrientation.Landscape
    };

    /// <summary>
    /// An unlisted margin setting becomes Normal.
    /// </summary>
    public static PageMargins MapMargins(ExportPageMargins margins) => margins switch
    {
        ExportPageMargins.Normal => PageMargins.Normal,
        ExportPageMargins.Narrow => PageMargins.Narrow,
        ExportPageMargins.Wide => PageMargins.Wide,
        ExportPageMargins.None => PageMargins.None,
        _ => PageMargins.Normal
    };

    /// <summary>
    /// Computes running balance across all detail rows in the group tree.
    /// Modifies rows in-place by adding a "RunningBalance" value.
    /// </summary>
    public static void ComputeRunningBalance(ExportGroupNode node, bool resetPerGroup)
    {
        decimal balance = 0;
        // Passing the balance by ref keeps one running total across all leaves in traversal order,
        // instead of a fresh copy per branch.
        ComputeBalanceRecursive(node, ref balance, resetPerGroup);
    }

    private static void ComputeBalanceRecursive(ExportGroupNode node, ref decimal balance, bool resetPerGroup)
    {
        // Only rows of leaf nodes are summed; rows stored on a node that also has children are
        // skipped.
        if (node.Children.Count > 0)
        {
            foreach (var child in node.Children)
            {
                // The total restarts before each level-1 child. Example: level-1 groups with
                // amounts 10, 5 and then 3 give 10, 15, 18 without the reset and 10, 15, 3 with
                // it.
                if (resetPerGroup && child.Level == 1)
                {
                    balance = 0;
                }

                ComputeBalanceRecursive(child, ref balance, resetPerGroup);
            }
        }
        else
        {
            foreach (var row in node.Rows)
            {
                var amount = row.GetValue<decimal>("Amount");
                balance += amount;
                // This overwrites any RunningBalance already in the row.
                row.Values["RunningBalance"] = balance;
            }
        }
    }
}
