/*
 * Writes an export group tree to a single-sheet Excel workbook on a thread-pool task: a styled
 * header row, then each group as a merged label row followed by its child groups or detail rows
 * and an optional subtotal row, then an optional grand total. The group writer and the row writer
 * each take the next free row number and return the one after what they wrote, so the caller
 * passes that counter through every call in order. Columns come from the configured visible
 * fields, with Amount split into Charge and Credit in debit/credit mode. Rows under each group
 * header are outlined with Excel row grouping, and the file is saved only after all rows are
 * written and columns sized.
 */
using ClosedXML.Excel;
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.Services.Reporting;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Exports grouped report data to an Excel file with proper group structure,
/// subtotals per group level, and a grand total row. Matches the preview pane layout.
/// </summary>
public static class GroupedExcelExporter
{
    /// <summary>
    /// The work runs inside Task.Run, so the workbook is built and saved off the calling thread,
    /// and any exception from building or saving surfaces when the returned task is awaited.
    /// </summary>
    public static Task ExportAsync(
        string filePath,
        ExportGroupNode rootNode,
        ExportConfiguration config,
        IReadOnlyList<ExportFieldDefinition> allFields)
    {
        return Task.Run(() =>
        {
            // The order of this list fixes every column index used below; the header, data rows
            // and total rows all index into this same list.
            var visibleFields = BuildVisibleFields(allFields, config);

            using var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Export");

            // --- Header row ---
            var currentRow = 1;
            // Cells are one-based, so field i goes in column i + 1.
            for (int i = 0; i < visibleFields.Count; i++)
            {
                var cell = worksheet.Cell(currentRow, i + 1);
                cell.Value = visibleFields[i].DisplayName;
                cell.Style.Font.Bold = true;
                cell.Style.Font.FontColor = XLColor.White;
                cell.Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.PrimaryColor);
                cell.Style.Border.BottomBorder = XLBorderStyleValues.Medium;
            }
            // Row 1 holds the header, so data starts at row 2; currentRow always points at the
            // next empty row.
            currentRow++;

            // --- Recursively export group hierarchy ---
            if (rootNode.Children.Count > 0)
            {
                foreach (var child in rootNode.Children)
                {
                    // Top-level groups start at level 1, which selects the first header color;
                    // each call returns the row after the last one it wrote.
                    currentRow = WriteGroupNode(worksheet, child, config, visibleFields, currentRow, 1);
                }
            }
            else
            {
                // No groups — flat export
                foreach (var row in rootNode.Rows)
                {
                    // With no child groups, the root's own rows are written directly, so no group
                    // headers, outline grouping or subtotal rows appear.
                    currentRow = WriteDataRow(worksheet, row, visibleFields, currentRow);
                }
            }

            // --- Grand total ---
            if (config.ShowGrandTotal)
            {
                // The plural is chosen from the count: 1 gives "Grand Total (1 transaction)", and
                // 3 gives "Grand Total (3 transactions)".
                var totalLabel = config.ShowTransactionCount 
                    ? $"Grand Total ({rootNode.TransactionCount} transaction{(rootNode.TransactionCount == 1 ? "" : "s")})"
                    : "Grand Total";
                var firstCell = worksheet.Cell(currentRow, 1);
                firstCell.Value = totalLabel;
                firstCell.Style.Font.Bold = true;
                firstCell.Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.PrimaryColor);
                firstCell.Style.Font.FontColor = XLColor.White;

                // Fill the row with the primary color
                for (int i = 2; i <= visibleFields.Count; i++)
                {
                    // Columns 2 onward get only the fill, so the colored bar spans exactly the
                    // visible columns.
                    worksheet.Cell(currentRow, i).Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.PrimaryColor);
                }

                // Put grand total value in the Amount/Credit column
                var amountColIndex = visibleFields.FindIndex(f => f.Key is "Amount" or "Credit") + 1;
                // FindIndex yields -1 when neither key is visible, so the index becomes 0 and no
                // total value is written; in debit/credit mode Amount is replaced, so the total
                // lands in the Credit column.
                if (amountColIndex > 0)
                {
                    var totalCell = worksheet.Cell(currentRow, amountColIndex);
                    // The total is written as a value with a number format rather than as
                    // formatted text, unlike the CSV export.
                    totalCell.Value = rootNode.Subtotal;
                    totalCell.Style.NumberFormat.Format = "#,##0.00";
                    totalCell.Style.Font.Bold = true;
                    totalCell.Style.Font.FontColor = XLColor.White;
                }
            }

            // Sizing runs after every row is written, so widths account for data, subtotal and
            // total cells.
            worksheet.Columns().AdjustToContents();
            worksheet.SheetView.FreezeRows(1);
            workbook.SaveAs(filePath);
        });
    }

    /// <summary>
    /// Recursively writes a group node and its children/rows to the worksheet.
    /// Structure: GroupHeader → (children: recurse, or rows: data rows) → Subtotal.
    /// </summary>
    private static int WriteGroupNode(
        IXLWorksheet worksheet,
        ExportGroupNode node,
        ExportConfiguration config,
        List<ExportFieldDefinition> visibleFields,
        int currentRow,
        int level)
    {
        // Group header row — spans all columns (like preview pane)
        var bgColor = GetGroupHeaderBackground(level);
        // Only column 1 holds the label; the merge below stretches it across all visible columns.
        var headerCell = worksheet.Cell(currentRow, 1);
        headerCell.Value = node.Label;
        headerCell.Style.Font.Bold = true;
        headerCell.Style.Font.FontSize = 11;
        headerCell.Style.Fill.BackgroundColor = XLColor.FromHtml(bgColor);
        headerCell.Style.Font.FontColor = XLColor.FromHtml(ReportStyles.PrimaryColor);

        // Merge across all columns for group headers
        worksheet.Range(currentRow, 1, currentRow, visibleFields.Count).Merge();
        currentRow++;

        // Because startRow is the first row under the header, the outline leaves out the header,
        // and the subtotal written later stays visible when the group is collapsed.
        var startRow = currentRow; // Track where data rows begin for grouping

        if (node.Children.Count > 0)
        {
            // This group has sub-groups — recurse into children
            foreach (var child in node.Children)
            {
                // Children are one level deeper, which picks a darker header color up to level 4;
                // deeper levels reuse the level 4 color.
                currentRow = WriteGroupNode(worksheet, child, config, visibleFields, currentRow, level + 1);
            }
        }
        else if (!config.SummaryOnly)
        {
            // Leaf group — write detail rows
            foreach (var row in node.Rows)
            {
                // With SummaryOnly set, leaf groups write no detail rows, so only headers and
                // subtotals remain.
                currentRow = WriteDataRow(worksheet, row, visibleFields, currentRow);
            }
        }

        // Excel Outline Grouping: Group the data rows (excluding the header row)
        if (currentRow > startRow)
        {
            // Each node groups its own span after its children have grouped theirs, so rows inside
            // nested groups are grouped once per enclosing level.
            worksheet.Rows(startRow, currentRow - 1).Group();
        }

        // Sub-group subtotal row
        if (config.ShowSubtotals)
        {
            var subtotalLabel = config.ShowTransactionCount 
                ? $"Subtotal ({node.TransactionCount} transaction{(node.TransactionCount == 1 ? "" : "s")})"
                : "Subtotal";
            var labelCell = worksheet.Cell(currentRow, 1);
            labelCell.Value = subtotalLabel;
            labelCell.Style.Font.Bold = true;
            labelCell.Style.Font.Italic = true;
            labelCell.Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.SectionHeaderBg);
            labelCell.Style.Border.TopBorder = XLBorderStyleValues.Thin;

            // Put subtotal in the Amount/Credit column
            var amtColIdx = visibleFields.FindIndex(f => f.Key is "Amount" or "Credit") + 1;
            // The same -1 to 0 rule as the grand total applies: without an Amount or Credit column
            // the subtotal row carries only its label.
            if (amtColIdx > 0)
            {
                var subtotalCell = worksheet.Cell(currentRow, amtColIdx);
                subtotalCell.Value = node.Subtotal;
                subtotalCell.Style.NumberFormat.Format = "#,##0.00";
                subtotalCell.Style.Font.Bold = true;
                subtotalCell.Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.SectionHeaderBg);
                subtotalCell.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            }

            // The counter moves only when a subtotal row was written, so with subtotals off the
            // next group starts right after this group's last row.
            currentRow++;
        }

        return currentRow;
    }

    /// <summary>
    /// Writes a single data row with the correct cell types per column.
    /// </summary>
    private static int WriteDataRow(
        IXLWorksheet worksheet,
        ExportRow row,
        List<ExportFieldDefinition> visibleFields,
        int currentRow)
    {
        // Columns follow visibleFields order, so cell c + 1 always sits under the matching header.
        for (int c = 0; c < visibleFields.Count; c++)
        {
            var field = visibleFields[c];
            var cell = worksheet.Cell(currentRow, c + 1);

            if (field.Key == "Charge")
            {
                // Display positive charge
                var amtValue = row.Values.GetValueOrDefault( "Amount");
                // A charge is a negative Amount shown as its absolute value: -12.50 writes 12.50
                // here and leaves Credit empty.
                if (amtValue is decimal d && d < 0)
                {
                    cell.Value = Math.Abs(d);
                    cell.Style.NumberFormat.Format = "#,##0.00";
                }
            }
            else if (field.Key == "Credit")
            {
                // Display positive credit
                var amtValue = row.Values.GetValueOrDefault( "Amount");
                // Zero and positive amounts go to Credit, so 0 shows as 0.00 under Credit and
                // nothing under Charge; a missing or non-decimal Amount leaves both cells empty.
                if (amtValue is decimal d && d >= 0)
                {
                    cell.Value = d;
                    cell.Style.NumberFormat.Format = "#,##0.00";
                }
            }
            else
            {
                var value = row.Values.GetValueOrDefault(field.Key);
                // A case uses continue when it writes a typed value, which skips the text
                // fallback; break means the value had another type, so control falls through to
                // the display text.
                switch (field.Type)
                {
                    case ExportFieldType.Date:
                        if (value is DateTime dt)
                        {
                            cell.Value = dt;
                            // The cell holds a real date value, and this format only controls how
                            // it is shown.
                            cell.Style.DateFormat.Format = "MM/dd/yyyy";
                            continue;
                        }
                        break;
                    case ExportFieldType.Currency:
                        if (value is decimal dec)
                        {
                            cell.Value = dec;
                            cell.Style.NumberFormat.Format = "#,##0.00";
                            // Negative currency keeps its sign and is only colored, unlike Charge,
                            // which removes the sign.
                            if (dec < 0)
                                cell.Style.Font.FontColor = XLColor.FromHtml(ReportStyles.NegativeColor);
                            continue;
                        }
                        break;
                    case ExportFieldType.Number:
                        // The Number case matches only decimal values; other numeric types fall
                        // back to text.
                        if (value is decimal intValue)
                        {
                            cell.Value = intValue;
                            continue;
                        }
                        break;
                }
                // This fallback serves fields with no typed case and typed fields whose value is
                // missing or of another type, and it writes the row's display string.
                cell.Value = row.GetDisplayValue(field.Key);
            }
        }
        // Each call writes exactly one row, so the next free row is the one below it.
        return currentRow + 1;
    }

    /// <summary>
    /// Builds visible columns with Debit/Credit expansion.
    /// </summary>
    private static List<ExportFieldDefinition> BuildVisibleFields(
        IReadOnlyList<ExportFieldDefinition> allFields,
        ExportConfiguration config)
    {
        var visible = new List<ExportFieldDefinition>();
        foreach (var field in allFields)
        {
            // Fields keep the order of allFields, not of VisibleColumnKeys, and keys that are not
            // listed are dropped.
            if (!config.VisibleColumnKeys.Contains(field.Key)) continue;

            // For example, visible Date and Amount in debit/credit mode give the columns Date,
            // Charge, Credit.
            if (field.Key == "Amount" && config.UseDebitCreditMode)
            {
                visible.Add(new ExportFieldDefinition("Charge", "Charge", ExportFieldType.Currency, false));
                visible.Add(new ExportFieldDefinition("Credit", "Credit", ExportFieldType.Currency, false));
            }
            else
            {
                visible.Add(field);
            }
        }

        if (config.ShowRunningBalance)
        {
            // The balance column is added last whenever it is enabled, without being checked
            // against VisibleColumnKeys.
            visible.Add(new ExportFieldDefinition("RunningBalance", "Balance", ExportFieldType.Currency, false));
        }

        return visible;
    }

    /// <summary>
    /// Returns the header background color for a group level, matching the preview pane.
    /// </summary>
    private static string GetGroupHeaderBackground(int level) => level switch
    {
        1 => ReportStyles.HeaderBackground,
        2 => "#d0e8f0",
        3 => "#b8dce8",
        _ => "#a0d0e0",
    };
}
