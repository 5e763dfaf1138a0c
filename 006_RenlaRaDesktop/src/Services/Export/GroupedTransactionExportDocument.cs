/*
 * Renders a tree of grouped export rows as a QuestPDF report, either as one flat table or as
 * nested group sections with header bars, data rows, subtotals and a closing grand total. The
 * constructor works out the ordered visible column list once, and every table section reads that
 * shared list, so each section lays out the same columns in the same order. Grouped output is a
 * stack of separate tables: one header-only table, then a depth-first walk of the group nodes.
 * Each table calls DefineColumns, so columns line up vertically across sections.
 */
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.Services.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Generates a transaction export PDF with optional grouping, totals,
/// debit/credit split columns and running balances.
/// Extends <see cref="BaseReportDocument"/> to inherit company name in the header.
/// </summary>
public class GroupedTransactionExportDocument : BaseReportDocument
{
    /// <summary>
    /// Root of the group tree. In flat mode only its Rows are drawn, and its Subtotal and
    /// TransactionCount always feed the grand total.
    /// </summary>
    private readonly ExportGroupNode _rootNode;
    private readonly ExportConfiguration _config;
    /// <summary>
    /// Kept alongside the visible list so that group labels can find a field's display name even
    /// when that field is not a visible column.
    /// </summary>
    private readonly IReadOnlyList<ExportFieldDefinition> _allFields;
    /// <summary>
    /// Sets column count and order for every table, and for the ColumnSpan of full-width header and
    /// subtotal cells.
    /// </summary>
    private readonly List<ExportFieldDefinition> _visibleFields;

    public override string Title { get; }
    public override string Subtitle => string.Empty;

    /// <summary>
    /// Any orientation value other than Landscape falls back to Portrait.
    /// </summary>
    public override PageOrientation DefaultOrientation =>
        _config.Orientation == ExportPageOrientation.Landscape
            ? PageOrientation.Landscape
            : PageOrientation.Portrait;

    public GroupedTransactionExportDocument(
        ExportGroupNode rootNode,
        ExportConfiguration config,
        IReadOnlyList<ExportFieldDefinition> allFields,
        string title = "Custom Export",
        string? companyName = null)
        : base(companyName)
    {
        _rootNode = rootNode;
        _config = config;
        _allFields = allFields;
        // Built before any rendering so that all later tables share one fixed column layout.
        _visibleFields = BuildVisibleFields(allFields, config);
        Title = title;
    }

    /// <summary>
    /// Build the ordered list of fields to display based on VisibleColumnKeys and DebitCreditMode.
    /// </summary>
    private static List<ExportFieldDefinition> BuildVisibleFields(
        IReadOnlyList<ExportFieldDefinition> allFields,
        ExportConfiguration config)
    {
        // Output order follows allFields, not the order of VisibleColumnKeys. For example, visible
        // keys {Date, Amount} with debit/credit mode and running balance on give Date, Charge,
        // Credit, RunningBalance, which is four columns from two keys.
        var result = new List<ExportFieldDefinition>();

        foreach (var field in allFields)
        {
            if (!config.VisibleColumnKeys.Contains(field.Key))
                continue;

            // In debit/credit mode, replace "Amount" with "Charge" and "Credit"
            if (field.Key == "Amount" && config.UseDebitCreditMode)
            {
                // Charge and Credit are synthetic keys with no row data of their own;
                // RenderRowCells fills them from the row's Amount.
                result.Add(new ExportFieldDefinition("Charge", "Charge", ExportFieldType.Currency, false));
                result.Add(new ExportFieldDefinition("Credit", "Credit", ExportFieldType.Currency, false));
            }
            else
            {
                result.Add(field);
            }
        }

        // Running balance column
        if (config.ShowRunningBalance)
        {
            // Always appended last when enabled, whether or not it appears in VisibleColumnKeys.
            // Its cells are read from the row under the key "RunningBalance" as a normal currency
            // field.
            result.Add(new ExportFieldDefinition("RunningBalance", "Balance", ExportFieldType.Currency, false));
        }

        return result;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(4);

            // With no group levels configured, root child nodes are ignored and only the root's
            // own rows are listed.
            if (_config.GroupLevels.Count == 0)
            {
                // Flat listing — no grouping
                column.Item().Element(c => RenderFlatTable(c, _rootNode.Rows));
            }
            else
            {
                // Grouped rendering
                column.Item().Element(RenderTableHeader);

                foreach (var child in _rootNode.Children)
                {
                    column.Item().Element(c => RenderGroupNode(c, child));
                }

                // Any leftover rows at root level
                if (_rootNode.Rows.Count > 0 && !_config.SummaryOnly)
                {
                    column.Item().Element(c => RenderDataRows(c, _rootNode.Rows));
                }
            }

            // Grand total
            if (_config.ShowGrandTotal)
            {
                // Uses the totals stored on the root node rather than adding up anything here. It
                // appears in flat and grouped modes alike.
                column.Item().Element(c => RenderGrandTotal(c, _rootNode.Subtotal, _rootNode.TransactionCount));
            }
        });
    }

    /// <summary>
    /// Render a flat table with column headers and all rows (no grouping).
    /// </summary>
    private void RenderFlatTable(IContainer container, IReadOnlyList<ExportRow> rows)
    {
        container.Table(table =>
        {
            DefineColumns(table);

            table.Header(header =>
            {
                foreach (var field in _visibleFields)
                {
                    var alignRight = IsRightAligned(field);
                    AddHeaderCell(header.Cell(), field.DisplayName, alignRight);
                }
            });

            // Shading alternates starting unshaded: rows 1, 3, 5 are transparent and rows 2, 4 use
            // the alternate background.
            var isAlternate = false;
            foreach (var row in rows)
            {
                var bgColor = isAlternate
                    ? Color.FromHex(ReportStyles.AlternateRowBg)
                    : Colors.Transparent;

                // The factory returns a fresh table cell per call. QuestPDF fills cells left to
                // right and wraps after the defined column count, so RenderRowCells must produce
                // exactly one cell per visible field.
                RenderRowCells(() => table.Cell(), row, bgColor);
                isAlternate = !isAlternate;
            }
        });
    }

    // ─────────────────────────────────────────────
    //  Grouped rendering (tree-based)
    // ─────────────────────────────────────────────

    /// <summary>
    /// Render the column header row for the table (used in grouped mode once at top).
    /// </summary>
    private void RenderTableHeader(IContainer container)
    {
        container.Table(table =>
        {
            DefineColumns(table);

            table.Header(header =>
            {
                foreach (var field in _visibleFields)
                {
                    var alignRight = IsRightAligned(field);
                    AddHeaderCell(header.Cell(), field.DisplayName, alignRight);
                }
            });
        });
    }

    /// <summary>
    /// Recursively render a group node: its header bar, child nodes, leaf rows, and subtotal.
    /// </summary>
    private void RenderGroupNode(IContainer container, ExportGroupNode node)
    {
        // The order is header bar, then child groups recursively, then this node's own rows, then
        // its subtotal. A parent's subtotal therefore comes after all its descendants, and
        // recursion depth equals tree depth.
        container.Column(col =>
        {
            col.Spacing(0);

            // ── Group header bar ──
            col.Item().Element(c => RenderGroupHeader(c, node));

            // ── Recurse into child groups ──
            if (node.Children.Count > 0)
            {
                foreach (var child in node.Children)
                {
                    col.Item().Element(c => RenderGroupNode(c, child));
                }
            }

            // ── Leaf data rows ──
            if (node.Rows.Count > 0 && !_config.SummaryOnly)
            {
                col.Item().Element(c => RenderDataRows(c, node.Rows));
            }

            // ── Subtotal row ──
            if (_config.ShowSubtotals)
            {
                // Subtotals still appear under SummaryOnly, which lets a summary report show only
                // group headers and totals.
                col.Item().Element(c => RenderSubtotalRow(c, node));
            }
        });
    }

    /// <summary>
    /// Render a group level header bar (e.g. "Category: Groceries", with optional indentation per level).
    /// </summary>
    private void RenderGroupHeader(IContainer container, ExportGroupNode node)
    {
        // Level 1 uses the normal header colour, and levels 2 and 3 get lighter fixed shades.
        // Every other level, including 0 or negative values, gets the default shade.
        var bgHex = GetGroupHeaderBackground(node.Level);
        // Indent grows 12 points per level. A level-2 header gets 24 plus the base 6, so 30 points
        // of left padding.
        var indentPx = (node.Level * 12f);

        var groupLabel = GetGroupDisplayLabel(node);

        // A one-cell table spanning all columns, so the bar runs the full width of the row tables
        // beneath it.
        container.Table(table =>
        {
            DefineColumns(table);

            table.Cell()
                .ColumnSpan((uint)_visibleFields.Count)
                .Background(Color.FromHex(bgHex))
                .BorderBottom(1)
                .BorderColor(Color.FromHex(ReportStyles.BorderColor))
                .PaddingLeft(6 + indentPx)
                .PaddingVertical(6)
                .PaddingRight(6)
                .Text(groupLabel)
                .FontSize(ScaledFontSize(9f))
                .Bold()
                .FontColor(Color.FromHex(ReportStyles.PrimaryColor));
        });
    }

    /// <summary>
    /// Render regular data rows for a leaf group.
    /// </summary>
    private void RenderDataRows(IContainer container, IReadOnlyList<ExportRow> rows)
    {
        // No header row is drawn here. Shading restarts with each call, so the first row of every
        // group is unshaded.
        container.Table(table =>
        {
            DefineColumns(table);

            var isAlternate = false;
            foreach (var row in rows)
            {
                var bgColor = isAlternate
                    ? Color.FromHex(ReportStyles.AlternateRowBg)
                    : Colors.Transparent;

                RenderRowCells(() => table.Cell(), row, bgColor);
                isAlternate = !isAlternate;
            }
        });
    }

    /// <summary>
    /// Render a subtotal row for a group.
    /// </summary>
    private void RenderSubtotalRow(IContainer container, ExportGroupNode node)
    {
        var subtotalBg = Color.FromHex(ReportStyles.SectionHeaderBg);
        // For example, a count of 1 gives " (1 transaction)" and a count of 3 gives " (3
        // transactions)".
        var countText = _config.ShowTransactionCount
            ? $" ({node.TransactionCount} transaction{(node.TransactionCount == 1 ? "" : "s")})"
            : string.Empty;
        // The total comes from the node's stored Subtotal, not from summing the rows drawn above
        // it.
        var subtotalText = $"Subtotal: {ReportStyles.FormatCurrency(node.Subtotal, true)}{countText}";

        container.Table(table =>
        {
            DefineColumns(table);

            // Right-align the subtotal text spanning all columns
            table.Cell()
                .ColumnSpan((uint)_visibleFields.Count)
                .Background(subtotalBg)
                .BorderTop(1)
                .BorderColor(Color.FromHex(ReportStyles.BorderColor))
                .Padding(6)
                .AlignRight()
                .Text(subtotalText)
                .FontSize(ScaledFontSize(9f))
                .Bold()
                .FontColor(Color.FromHex(ReportStyles.PrimaryColor));
        });
    }

    /// <summary>
    /// Render the grand total bar at the end of the report.
    /// </summary>
    private void RenderGrandTotal(IContainer container, decimal total, int transactionCount)
    {
        // Same wording as the subtotal count, but preceded by two spaces instead of one.
        var countText = _config.ShowTransactionCount
            ? $"  ({transactionCount} transaction{(transactionCount == 1 ? "" : "s")})"
            : string.Empty;

        // The label item takes the remaining width and the amount item sizes to its text, which
        // pushes the amount to the right edge.
        container.Background(Color.FromHex(ReportStyles.PrimaryColor))
            .Padding(8)
            .Row(row =>
            {
                row.RelativeItem(1f).Text("Grand Total")
                    .FontSize(ScaledFontSize(10f))
                    .Bold()
                    .FontColor(Colors.White);

                row.AutoItem().AlignRight().Text(
                    $"{ReportStyles.FormatCurrency(total, true)}{countText}")
                    .FontSize(ScaledFontSize(10f))
                    .Bold()
                    .FontColor(Colors.White);
            });
    }

    /// <summary>
    /// Define the column widths for a table based on visible fields.
    /// </summary>
    private void DefineColumns(TableDescriptor table)
    {
        // Must add exactly one column per visible field in list order, or the cells from
        // RenderRowCells would land under the wrong headers. Amount, date and check-number style
        // columns get fixed widths, and the rest share the leftover width.
        table.ColumnsDefinition(columns =>
        {
            foreach (var field in _visibleFields)
            {
                switch (field.Key)
                {
                    case "Date":
                        columns.ConstantColumn(75);
                        break;
                    case "CheckNumber":
                        columns.ConstantColumn(55);
                        break;
                    case "Amount":
                    case "Charge":
                    case "Credit":
                    case "Balance":
                    case "RunningBalance":
                        columns.ConstantColumn(85);
                        break;
                    case "Memo":
                    case "Account":
                    case "Payee":
                    case "Category":
                        // Text-heavy fields get 1.5 shares of the remaining width against 1 share
                        // for unknown keys.
                        columns.RelativeColumn(1.5f);
                        break;
                    default:
                        columns.RelativeColumn(1f);
                        break;
                }
            }
        });
    }

    /// <summary>
    /// Render a body row's cells for a given export row.
    /// </summary>
    private void RenderRowCells(Func<IContainer> cellFactory, ExportRow row, Color bgColor)
    {
        // Handles the synthetic Charge and Credit columns first, then currency, then all other
        // types, each in a single cell.
        foreach (var field in _visibleFields)
        {
            var cell = cellFactory();

            // Handle special computed columns
            if (field.Key == "Charge")
            {
                // Show Amount value only if it's a debit (negative amount), else empty
                var amount = row.GetValue<decimal>("Amount");
                // A negative amount goes to Charge as its absolute value and is not coloured
                // negative. For example, -42.50 shows 42.50 under Charge and leaves Credit blank.
                if (amount < 0)
                {
                    var absValue = Math.Abs(amount);
                    AddDataCell(cell, ReportStyles.FormatCurrency(absValue, true), bgColor, alignRight: true, isNegative: false);
                }
                else
                {
                    AddDataCell(cell, string.Empty, bgColor, alignRight: true);
                }
            }
            else if (field.Key == "Credit")
            {
                // Show Amount value only if it's a credit (positive amount), else empty
                var amount = row.GetValue<decimal>("Amount");
                // Zero counts as a credit, so an amount of 0 shows under Credit and leaves Charge
                // blank.
                if (amount >= 0)
                {
                    AddDataCell(cell, ReportStyles.FormatCurrency(amount, true), bgColor, alignRight: true, isNegative: false);
                }
                else
                {
                    AddDataCell(cell, string.Empty, bgColor, alignRight: true);
                }
            }
            else if (field.Type == ExportFieldType.Currency)
            {
                // Regular currency field — apply negative coloring
                var currText = row.GetDisplayValue(field.Key);
                // The displayed text and the negative test come from separate lookups: the
                // formatted string is shown, and the raw decimal decides the colour.
                var isNeg = row.GetValue<decimal>(field.Key) < 0;
                AddDataCell(cell, currText, bgColor, alignRight: true, isNegative: isNeg);
            }
            else
            {
                var displayText = row.GetDisplayValue(field.Key);
                var isNumber = field.Type == ExportFieldType.Number;
                // Number fields are right-aligned. Every other non-currency type is left-aligned.
                AddDataCell(cell, displayText, bgColor, alignRight: isNumber);
            }
        }
    }

    /// <summary>
    /// Used only for header cells; body cells pick their alignment inside RenderRowCells, which
    /// follows the same currency and number rule.
    /// </summary>
    private static bool IsRightAligned(ExportFieldDefinition field) =>
        field.Type is ExportFieldType.Currency or ExportFieldType.Number;

    /// <summary>
    /// Header background color per nesting level.
    /// </summary>
    private static string GetGroupHeaderBackground(int level) =>
        level switch
        {
            1 => ReportStyles.HeaderBackground,
            2 => "#d0e8f0",
            3 => "#b8dce8",
            _ => "#a0d0e0"
        };

    /// <summary>
    /// Build the display label for a group node, e.g. "Category: Groceries".
    /// </summary>
    private string GetGroupDisplayLabel(ExportGroupNode node)
    {
        // Node levels are 1-based, so level 1 reads GroupLevels[0]. A level outside the configured
        // range gives the bare node label.
        var levelIndex = node.Level - 1;
        if (levelIndex >= 0 && levelIndex < _config.GroupLevels.Count)
        {
            var groupLevel = _config.GroupLevels[levelIndex];
            // Searches all fields rather than visible ones, so grouping by a hidden column still
            // gets its display-name prefix. An unknown key falls back to the bare label.
            var fieldDef = _allFields.FirstOrDefault(f => f.Key == groupLevel.FieldKey);
            if (fieldDef != null)
            {
                return $"{fieldDef.DisplayName}: {node.Label}";
            }
        }

        return node.Label;
    }

    private void AddHeaderCell(IContainer cell, string text, bool alignRight = false)
    {
        // Header cells use the primary colour for the bottom border and the text, over the header
        // background.
        var container = cell
            .Background(Color.FromHex(ReportStyles.HeaderBackground))
            .BorderBottom(1)
            .BorderColor(Color.FromHex(ReportStyles.PrimaryColor))
            .Padding(6);

        if (alignRight)
            container = container.AlignRight();

        container.Text(text)
            .FontSize(ScaledFontSize(9f))
            .Bold()
            .FontColor(Color.FromHex(ReportStyles.PrimaryColor));
    }

    private void AddDataCell(IContainer cell, string text, Color bgColor,
        bool alignRight = false, bool isNegative = false)
    {
        // Background goes on before padding so the shading covers the whole cell, padding
        // included.
        var container = cell.Background(bgColor).Padding(6);

        if (alignRight)
            container = container.AlignRight();

        // Only the isNegative flag decides colour: negative values use the negative colour and
        // everything else is black.
        var textColor = isNegative
            ? Color.FromHex(ReportStyles.NegativeColor)
            : Colors.Black;

        container.Text(text)
            .FontSize(ScaledFontSize(10f))
            .FontColor(textColor);
    }
}
