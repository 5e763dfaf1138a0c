/*
 * Renders a landscape PDF table, built with QuestPDF, that compares profit-and-loss amounts across
 * periods. Each period column can be followed by optional prior-year, dollar change, percent
 * change and percent-of-revenue columns. GetLayoutInfo describes that column grid in unscaled
 * widths, while ComposeContent draws a header row, a rule and one row per report line, limited to
 * the ColumnStartIndex..ColumnEndIndex range. The same Show flags decide both the layout
 * description and the cells drawn, so the header and data rows line up.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Report document for P&L Prior Year Comparison, optimized for landscape multi-period view.
/// </summary>
public class ProfitLossComparisonReportDocument : BaseReportDocument
{
    /// <summary>
    /// The only state the document keeps: it is set once in the constructor and read by every
    /// title, layout and rendering member.
    /// </summary>
    private readonly ProfitLossComparisonReportData _data;

    // Base column widths (will be scaled at render time)
    private const float BaseCategoryColumnWidth = 200f;
    private const float BaseDataColumnWidth = 90f;
    /// <summary>
    /// PercentColumnWidth is shared by both the "% Chg" and "% Rev" columns, so a change here
    /// resizes both of them.
    /// </summary>
    private const float BasePyColumnWidth = 80f;
    private const float BaseDollarChangeColumnWidth = 80f;
    private const float BasePercentColumnWidth = 60f;

    /// <summary>
    /// Data is stored without a null check, so a null argument only fails later, when Title,
    /// GetLayoutInfo or rendering first reads it.
    /// </summary>
    public ProfitLossComparisonReportDocument(ProfitLossComparisonReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    public override string Title => _data.Title;

    /// <summary>
    /// Prints both dates as abbreviated month, day and four-digit year, followed by the period type
    /// in parentheses.
    /// </summary>
    public override string Subtitle =>
        $"{_data.StartDate:MMM d, yyyy} - {_data.EndDate:MMM d, yyyy} ({_data.PeriodType})";

    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// Category column width based on user preference.
    /// </summary>
    private float CategoryColumnWidth => ScaledSize(BaseCategoryColumnWidth);

    /// <summary>
    /// Data column width based on user preference.
    /// </summary>
    private float DataColumnWidth => ScaledSize(BaseDataColumnWidth);

    /// <summary>
    /// Prior year column width based on user preference.
    /// </summary>
    private float PyColumnWidth => ScaledSize(BasePyColumnWidth);

    /// <summary>
    /// Dollar change column width based on user preference.
    /// </summary>
    private float DollarChangeColumnWidth => ScaledSize(BaseDollarChangeColumnWidth);

    /// <summary>
    /// Percent column width based on user preference.
    /// </summary>
    private float PercentColumnWidth => ScaledSize(BasePercentColumnWidth);

    /// <summary>
    /// Returns the base (unscaled) widths, whereas rendering uses the ScaledSize versions. The
    /// extras are listed in the same order they are drawn. For example, with PY and % Chg on and
    /// three headers, each period takes 90+80+60 = 230 units, so the row totals 200 + 3×230 = 890
    /// units.
    /// </summary>
    public override ReportLayoutInfo GetLayoutInfo()
    {
        // Calculate extra columns per data column
        var extraColumns = new List<(float Width, string Label)>();
        if (_data.ShowPriorYear)
            extraColumns.Add((BasePyColumnWidth, "PY"));
        if (_data.ShowDollarChange)
            extraColumns.Add((BaseDollarChangeColumnWidth, "$ Chg"));
        if (_data.ShowPercentChange)
            extraColumns.Add((BasePercentColumnWidth, "% Chg"));
        if (_data.ShowPercentOfIncome)
            extraColumns.Add((BasePercentColumnWidth, "% Rev"));

        return new ReportLayoutInfo
        {
            CategoryColumnWidth = BaseCategoryColumnWidth,
            DataColumnCount = _data.ColumnHeaders.Count,
            DataColumnWidth = BaseDataColumnWidth,
            BaseFontSize = 9,
            ExtraColumnsPerDataColumn = extraColumns,
            ColumnLabels = _data.ColumnHeaders.ToList()
        };
    }

    /// <summary>
    /// A null start or end index means the full range. With no headers, endCol is -1, so both loops
    /// draw nothing after the Category cell.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        // Use column range for repeating headers on new page groups
        var startCol = ColumnStartIndex ?? 0;
        var endCol = ColumnEndIndex ?? (_data.ColumnHeaders.Count - 1);

        container.Column(column =>
        {
            column.Spacing(ScaledSize(2));

            // Header row
            column.Item().Element(c => ComposeColumnHeaders(c, startCol, endCol));
            // This empty item draws only its bottom border, which separates the header row from
            // the data rows.
            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor);

            // Data rows
            foreach (var line in _data.Lines)
            {
                // Rows print in the order of _data.Lines, and each line becomes its own column
                // item.
                column.Item().Element(c => ComposeDataRow(c, line, startCol, endCol));
            }
        });
    }

    /// <summary>
    /// The loop stops at endCol or at the last header, whichever comes first, so an end index
    /// beyond the header list is clipped rather than throwing.
    /// </summary>
    private void ComposeColumnHeaders(IContainer container, int startCol, int endCol)
    {
        container.Background(ReportStyles.SectionHeaderBg).PaddingVertical(ScaledSize(4)).Row(row =>
        {
            // Category header
            row.ConstantItem(CategoryColumnWidth).PaddingLeft(ScaledSize(4)).Text("Category")
                .FontSize(ScaledFontSize(9)).Bold().FontColor(ReportStyles.TextSecondary);

            // Data column headers
            for (int col = startCol; col <= endCol && col < _data.ColumnHeaders.Count; col++)
            {
                var header = _data.ColumnHeaders[col];

                row.ConstantItem(DataColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text(header)
                    .FontSize(ScaledFontSize(9)).Bold().FontColor(ReportStyles.TextSecondary);

                // The extra headers must keep the same order as in GetLayoutInfo and
                // ComposeDataRow. Reordering one of them makes the header labels sit over the
                // wrong values.
                if (_data.ShowPriorYear)
                {
                    row.ConstantItem(PyColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text("PY")
                        .FontSize(ScaledFontSize(9)).Bold().FontColor(ReportStyles.TextSecondary);
                }

                if (_data.ShowDollarChange)
                {
                    row.ConstantItem(DollarChangeColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text("$ Chg")
                        .FontSize(ScaledFontSize(9)).Bold().FontColor(ReportStyles.TextSecondary);
                }

                if (_data.ShowPercentChange)
                {
                    row.ConstantItem(PercentColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text("% Chg")
                        .FontSize(ScaledFontSize(9)).Bold().FontColor(ReportStyles.TextSecondary);
                }

                if (_data.ShowPercentOfIncome)
                {
                    row.ConstantItem(PercentColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text("% Rev")
                        .FontSize(ScaledFontSize(9)).Bold().FontColor(ReportStyles.TextSecondary);
                }
            }
        });
    }

    private void ComposeDataRow(IContainer container, ComparisonReportLine line, int startCol, int endCol)
    {
        // Section header takes precedence over grand total when both flags are set, and every
        // other line gets a white background.
        string background = line.IsSectionHeader ? ReportStyles.SectionHeaderBg :
                        line.IsGrandTotal ? ReportStyles.HeaderBackground :
                        Colors.White;
        // Grand totals render one point larger than other lines (10 versus 9) before scaling.
        var fontSizeBase = line.IsGrandTotal ? 10f : 9f;
        var fontSize = ScaledFontSize(fontSizeBase);
        var isBold = line.IsSectionHeader || line.IsSubtotal || line.IsGrandTotal;

        container.Background(background).PaddingVertical(ScaledSize(2)).Row(row =>
        {
            // Category column with indent
            var indentPadding = line.IndentLevel * ScaledSize(12);
            // Indent grows by 12 scaled units per level on top of the base padding. At level 2, if
            // ScaledSize returned its argument unchanged, the padding would be 4 + 24 = 28.
            row.ConstantItem(CategoryColumnWidth).PaddingLeft(ScaledSize(4) + indentPadding).Text(text =>
            {
                var span = text.Span(line.Name).FontSize(fontSize);
                if (isBold) span.Bold();
                if (line.IsSectionHeader) span.FontColor(ReportStyles.PrimaryColor);
            });

            // Data columns
            for (int col = startCol; col <= endCol && col < line.Amounts.Count; col++)
            {
                // This loop is bounded by the line's own Amounts count rather than by the headers,
                // so a line with fewer amounts than headers ends its row early.
                var amount = line.Amounts[col];

                row.ConstantItem(DataColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text(text =>
                {
                    if (line.IsSectionHeader)
                    {
                        // Section header rows still create every cell so the row keeps its column
                        // grid; only the text is left blank.
                        text.Span("").FontSize(fontSize);
                        return;
                    }

                    var formatted = FormatCurrency(amount);
                    var span = text.Span(formatted).FontSize(fontSize);
                    if (isBold) span.Bold();
                    // Only negative current-period amounts turn red. Zero prints as a dash via
                    // FormatCurrency.
                    if (amount < 0) span.FontColor(ReportStyles.NegativeColor);
                });

                // Prior Year column
                if (_data.ShowPriorYear)
                {
                    // A missing or short ComparisonAmounts list falls back to 0, which
                    // FormatCurrency then shows as "-".
                    var pyAmount = line.ComparisonAmounts != null && col < line.ComparisonAmounts.Count
                        ? line.ComparisonAmounts[col]
                        : 0;

                    row.ConstantItem(PyColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text(text =>
                    {
                        if (line.IsSectionHeader)
                        {
                            text.Span("").FontSize(fontSize);
                            return;
                        }

                        var formatted = FormatCurrency(pyAmount);
                        // Prior-year values always use the secondary text color and are never
                        // colored red, even when negative.
                        var span = text.Span(formatted).FontSize(fontSize).FontColor(ReportStyles.TextSecondary);
                        if (isBold) span.Bold();
                    });
                }

                // Dollar Change column
                if (_data.ShowDollarChange)
                {
                    // This uses the same fallback as the prior-year cell: an absent value becomes
                    // 0 and prints as a dash.
                    var dollarChange = line.DollarChanges != null && col < line.DollarChanges.Count
                        ? line.DollarChanges[col]
                        : 0;

                    row.ConstantItem(DollarChangeColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text(text =>
                    {
                        if (line.IsSectionHeader)
                        {
                            text.Span("").FontSize(fontSize);
                            return;
                        }

                        var formatted = FormatCurrency(dollarChange);
                        var span = text.Span(formatted).FontSize(fontSize);
                        if (isBold) span.Bold();
                        if (dollarChange < 0) span.FontColor(ReportStyles.NegativeColor);
                    });
                }

                // Percent Change column
                if (_data.ShowPercentChange)
                {
                    // Unlike the currency columns, the fallback here is null rather than 0, so "no
                    // value" prints as "-" instead of as a zero percent.
                    var percentChange = line.PercentChanges != null && col < line.PercentChanges.Count
                        ? line.PercentChanges[col]
                        : null;

                    row.ConstantItem(PercentColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text(text =>
                    {
                        if (line.IsSectionHeader)
                        {
                            text.Span("").FontSize(fontSize);
                            return;
                        }

                        // N1 rounds to one decimal place using the current culture. For example,
                        // 12.345 becomes "12.3%" and -5 becomes "-5.0%", which the next lines
                        // color red.
                        var formatted = percentChange.HasValue ? $"{percentChange:N1}%" : "-";
                        var span = text.Span(formatted).FontSize(fontSize);
                        if (isBold) span.Bold();
                        if (percentChange.HasValue && percentChange < 0) span.FontColor(ReportStyles.NegativeColor);
                    });
                }

                // Percent of Income column
                if (_data.ShowPercentOfIncome)
                {
                    // Percent of income follows the same null-to-dash rule as percent change.
                    var percentOfIncome = line.PercentOfIncomes != null && col < line.PercentOfIncomes.Count
                        ? line.PercentOfIncomes[col]
                        : null;

                    row.ConstantItem(PercentColumnWidth).AlignRight().PaddingRight(ScaledSize(4)).Text(text =>
                    {
                        if (line.IsSectionHeader)
                        {
                            text.Span("").FontSize(fontSize);
                            return;
                        }

                        var formatted = percentOfIncome.HasValue ? $"{percentOfIncome:N1}%" : "-";
                        // It is drawn in the secondary color and, unlike percent change, is never
                        // colored red for negative values.
                        var span = text.Span(formatted).FontSize(fontSize).FontColor(ReportStyles.TextSecondary);
                        if (isBold) span.Bold();
                    });
                }
            }
        });
    }

    /// <summary>
    /// Zero is shown as a dash so empty cells stand out. Other values use the "C2" currency format
    /// of the current culture, so 1234.5 prints as "$1,234.50" under en-US.
    /// </summary>
    private static string FormatCurrency(decimal amount)
    {
        if (amount == 0) return "-";
        return amount.ToString("C2");
    }
}
