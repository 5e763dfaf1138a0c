/*
 * Renders a profit-and-loss statement as a QuestPDF document from one ProfitLossReportData object
 * that is held for the document's lifetime. ComposeContent stacks the sections top to bottom, and
 * each section method draws its rows through ComposeLineItem, ComposeSubtotalLine or
 * ComposeTotalLine. Every row shares one grid: a label column of relative weight 3, a 100-wide
 * current amount column and, when ShowComparison is set, a 100-wide comparison column and a
 * 70-wide change column. Change figures come from GetChangePercent, which returns null when there
 * is no usable comparison, and a null is drawn as a dash. All totals and subtotals are read from
 * the data rather than summed here.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class ProfitLossReportDocument : BaseReportDocument
{
    /// <summary>
    /// Source of every label, amount and flag the document draws; it is assigned once in the
    /// constructor and only read after that.
    /// </summary>
    private readonly ProfitLossReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// Built from the period label and the start and end dates;
    /// ReportStyles.FormatPeriodOrDateRange decides how they are combined.
    /// </summary>
    public override string Subtitle => ReportStyles.FormatPeriodOrDateRange(
        _data.PeriodLabel, _data.StartDate, _data.EndDate);
    /// <summary>
    /// A comparison adds 170 width units of fixed columns to every row (100 for the comparison
    /// amount and 70 for the change), so landscape gives the label column more room.
    /// </summary>
    public override PageOrientation DefaultOrientation =>
        _data.ShowComparison ? PageOrientation.Landscape : PageOrientation.Portrait;

    /// <summary>
    /// The company name is only passed on to the base document; this class keeps no copy of it.
    /// </summary>
    public ProfitLossReportDocument(
        ProfitLossReportData data,
        string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    /// <summary>
    /// The order of the items below sets the printed order, so that each summary band appears
    /// directly after the sections that feed it.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);

            // Period header columns
            if (_data.ShowComparison)
            {
                // Column captions are drawn only in comparison mode; with a single amount column
                // the period is already stated in the subtitle.
                column.Item().Element(ComposeColumnHeaders);
            }

            // Revenue section
            column.Item().Element(ComposeRevenueSection);

            // COGS section
            if (_data.CogsLines.Any())
            {
                // Any() requires CogsLines to be non-null; an empty list drops the whole section,
                // including its total, while Gross Profit is still drawn.
                column.Item().Element(ComposeCogsSection);
            }

            // Gross Profit
            column.Item().Element(ComposeGrossProfit);

            // Operating Expenses
            if (_data.OperatingExpenseGroups.Any())
            {
                // Operating expenses follow the same rule: no groups means no header and no total
                // line.
                column.Item().Element(ComposeOperatingExpenses);
            }

            // Operating Income
            column.Item().Element(ComposeOperatingIncome);

            // Other Income/Expenses
            if (_data.OtherLines.Any())
            {
                // Other income and expenses are omitted when empty, and Net Income is still drawn
                // after them.
                column.Item().Element(ComposeOtherSection);
            }

            // Net Income
            column.Item().Element(ComposeNetIncome);
        });
    }

    /// <summary>
    /// The widths here (3 relative, 100, 100, 70) must stay in step with the data rows so that each
    /// caption sits above its column; the right padding of 8 matches the amount cells.
    /// </summary>
    private void ComposeColumnHeaders(IContainer container)
    {
        container.Row(row =>
        {
            // Empty cell for label column
            row.RelativeItem(3);

            // Current period header
            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(_data.PeriodLabel)
                .Bold()
                .FontSize(9)
                .FontColor(ReportStyles.TextSecondary);

            // The comparison and Change captions need both the comparison flag and a non-null
            // ComparisonPeriodLabel; data rows check only the flag.
            if (_data.ShowComparison && _data.ComparisonPeriodLabel != null)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(_data.ComparisonPeriodLabel)
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text("Change")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);
            }
        });
    }

    /// <summary>
    /// The revenue section is always drawn, even with no lines, so its header and Total Revenue row
    /// always appear.
    /// </summary>
    private void ComposeRevenueSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item().Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Text("REVENUE")
                .Bold()
                .FontSize(11)
                .FontColor(ReportStyles.PrimaryColor);

            // Line items
            foreach (var line in _data.RevenueLines)
            {
                // Passing 1 as the default indent gives 12 points of left padding unless the line
                // sets its own IndentLevel.
                column.Item().Element(c => ComposeLineItem(c, line, 1));
            }

            // Total Revenue
            column.Item().PaddingTop(4)
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .Element(c => ComposeTotalLine(c, "Total Revenue",
                    _data.TotalRevenue, _data.ComparisonTotalRevenue));
        });
    }

    /// <summary>
    /// Uses the same layout as revenue, with a header, indented lines and a bordered total row.
    /// </summary>
    private void ComposeCogsSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item().Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Text("COST OF GOODS SOLD")
                .Bold()
                .FontSize(11)
                .FontColor(ReportStyles.PrimaryColor);

            // Line items
            foreach (var line in _data.CogsLines)
            {
                column.Item().Element(c => ComposeLineItem(c, line, 1));
            }

            // Total COGS
            column.Item().PaddingTop(4)
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .Element(c => ComposeTotalLine(c, "Total Cost of Goods Sold",
                    _data.TotalCogs, _data.ComparisonTotalCogs));
        });
    }

    /// <summary>
    /// Draws a shaded summary band. The gross profit figure keeps its normal colour even when it is
    /// negative, and only the change cell is colour-coded.
    /// </summary>
    private void ComposeGrossProfit(IContainer container)
    {
        // The change is computed once, outside the row lambda, so that the change cell uses the
        // same value that drove the colour choice.
        var changePercent = GetChangePercent(_data.GrossProfit, _data.ComparisonGrossProfit);

        container.Background(ReportStyles.HeaderBackground).Padding(8)
            .Row(row =>
        {
            row.RelativeItem(3)
                .Text("GROSS PROFIT")
                .Bold()
                .FontSize(10)
                .FontColor(ReportStyles.PrimaryColor);

            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(ReportStyles.FormatCurrency(_data.GrossProfit))
                .Bold()
                .FontSize(10);

            // Without a comparison the band has only the label and the current amount, which
            // matches the two-column data rows.
            if (_data.ShowComparison)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(_data.ComparisonGrossProfit.HasValue
                        ? ReportStyles.FormatCurrency(_data.ComparisonGrossProfit.Value)
                        : "—")
                    .FontSize(10);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text(text =>
                    {
                        if (changePercent.HasValue)
                        {
                            // A change of exactly zero counts as non-negative and gets
                            // SecondaryColor.
                            var color = changePercent.Value >= 0
                                ? ReportStyles.SecondaryColor
                                : ReportStyles.NegativeColor;
                            text.Span(ReportStyles.FormatPercent(changePercent))
                                .FontSize(9)
                                .FontColor(color);
                        }
                        else
                        {
                            text.Span("—").FontSize(9)
                                .FontColor(ReportStyles.TextSecondary);
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Nests two levels: group headers are padded 12 points, their items default to indent level 2
    /// (24 points) and each group subtotal is padded 24 points to line up with its items.
    /// </summary>
    private void ComposeOperatingExpenses(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item().Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Text("OPERATING EXPENSES")
                .Bold()
                .FontSize(11)
                .FontColor(ReportStyles.PrimaryColor);

            // Expense groups
            foreach (var group in _data.OperatingExpenseGroups)
            {
                // Group header
                column.Item()
                    .PaddingLeft(12)
                    .PaddingVertical(4)
                    .Text(group.GroupName)
                    .SemiBold()
                    .FontSize(10)
                    .FontColor(ReportStyles.TextPrimary);

                // Group items
                foreach (var item in group.Items)
                {
                    // Level 2 applies only to items whose own IndentLevel is 0 or less.
                    column.Item().Element(c => ComposeLineItem(c, item, 2));
                }

                // Group subtotal
                column.Item().PaddingLeft(24).PaddingTop(2)
                    .BorderTop(1)
                    .BorderColor(ReportStyles.AlternateRowBg)
                    .Element(c => ComposeSubtotalLine(c, $"Total {group.GroupName}",
                        group.Subtotal, group.ComparisonSubtotal));
            }

            // Total Operating Expenses
            column.Item().PaddingTop(4)
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .Element(c => ComposeTotalLine(c, "Total Operating Expenses",
                    _data.TotalOperatingExpenses, _data.ComparisonTotalOperatingExpenses));
        });
    }

    /// <summary>
    /// Works like Gross Profit, except that the operating income amount itself turns NegativeColor
    /// below zero; zero stays TextPrimary.
    /// </summary>
    private void ComposeOperatingIncome(IContainer container)
    {
        var changePercent = GetChangePercent(_data.OperatingIncome, _data.ComparisonOperatingIncome);

        container.Background(ReportStyles.HeaderBackground).Padding(8)
            .Row(row =>
        {
            row.RelativeItem(3)
                .Text("OPERATING INCOME")
                .Bold()
                .FontSize(10)
                .FontColor(ReportStyles.PrimaryColor);

            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(text =>
                {
                    // The colour is chosen inside the text lambda because the span has to be
                    // created before its colour can be set.
                    var color = _data.OperatingIncome >= 0
                        ? ReportStyles.TextPrimary
                        : ReportStyles.NegativeColor;
                    text.Span(ReportStyles.FormatCurrency(_data.OperatingIncome))
                        .Bold().FontSize(10).FontColor(color);
                });

            // The comparison amount here is not recoloured by sign, and only the change cell uses
            // colour.
            if (_data.ShowComparison)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(_data.ComparisonOperatingIncome.HasValue
                        ? ReportStyles.FormatCurrency(_data.ComparisonOperatingIncome.Value)
                        : "—")
                    .FontSize(10);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text(text =>
                    {
                        if (changePercent.HasValue)
                        {
                            var color = changePercent.Value >= 0
                                ? ReportStyles.SecondaryColor
                                : ReportStyles.NegativeColor;
                            text.Span(ReportStyles.FormatPercent(changePercent))
                                .FontSize(9)
                                .FontColor(color);
                        }
                        else
                        {
                            text.Span("—").FontSize(9)
                                .FontColor(ReportStyles.TextSecondary);
                        }
                    });
            }
        });
    }

    private void ComposeOtherSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item().Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Text("OTHER INCOME/EXPENSES")
                .Bold()
                .FontSize(11)
                .FontColor(ReportStyles.PrimaryColor);

            // Line items
            foreach (var line in _data.OtherLines)
            {
                column.Item().Element(c => ComposeLineItem(c, line, 1));
            }

            // Total Other
            column.Item().PaddingTop(4)
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .Element(c => ComposeTotalLine(c, "Total Other Income/Expenses",
                    _data.TotalOther, _data.ComparisonTotalOther));
        });
    }

    /// <summary>
    /// The band is filled with PrimaryColor and all of its text is white, so no cell here is
    /// colour-coded by sign; a decline shows only through the text FormatPercent produces.
    /// </summary>
    private void ComposeNetIncome(IContainer container)
    {
        var changePercent = GetChangePercent(_data.NetIncome, _data.ComparisonNetIncome);

        container.Background(ReportStyles.PrimaryColor).Padding(10)
            .Row(row =>
        {
            row.RelativeItem(3)
                .Text("NET INCOME")
                .Bold()
                .FontSize(12)
                .FontColor(Colors.White);

            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(text =>
                {
                    var netIncomeStr = ReportStyles.FormatCurrency(_data.NetIncome);
                    text.Span(netIncomeStr)
                        .Bold().FontSize(12).FontColor(Colors.White);
                });

            // The comparison value uses size 10 against 12 for the current net income, so the
            // current figure stands out.
            if (_data.ShowComparison)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(_data.ComparisonNetIncome.HasValue
                        ? ReportStyles.FormatCurrency(_data.ComparisonNetIncome.Value)
                        : "—")
                    .FontSize(10)
                    .FontColor(Colors.White);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text(text =>
                    {
                        if (changePercent.HasValue)
                        {
                            text.Span(ReportStyles.FormatPercent(changePercent))
                                .FontSize(9)
                                .FontColor(Colors.White);
                        }
                        else
                        {
                            // A dash in white marks a missing or zero prior net income, because
                            // GetChangePercent returns null for both.
                            text.Span("—")
                                .FontSize(9)
                                .FontColor(Colors.White);
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Draws one account row. Indent is IndentLevel × 12 when IndentLevel is positive, otherwise
    /// defaultIndent × 12. For example, IndentLevel 0 with default 2 gives 24, and IndentLevel 3
    /// gives 36 whatever the default is.
    /// </summary>
    private void ComposeLineItem(IContainer container, ReportLineItem item, int defaultIndent)
    {
        var indentPixels = (item.IndentLevel > 0 ? item.IndentLevel : defaultIndent) * 12;
        // Computed once and shared by the colour test and the text of the change cell.
        var changePercent = GetChangePercent(item.CurrentAmount, item.ComparisonAmount);

        container.PaddingLeft(indentPixels).PaddingVertical(2).Row(row =>
        {
            row.RelativeItem(3)
                .Text(text =>
                {
                    // IsBold bolds both the name and the current amount, but not the comparison
                    // amount.
                    var span = text.Span(item.Name).FontSize(10);
                    if (item.IsBold) span.Bold();
                });

            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(text =>
                {
                    var span = text.Span(ReportStyles.FormatCurrency(item.CurrentAmount))
                        .FontSize(10);
                    if (item.IsBold) span.Bold();
                    // Only a strictly negative current amount turns red; zero and the comparison
                    // amount keep the default colour.
                    if (item.CurrentAmount < 0)
                        span.FontColor(ReportStyles.NegativeColor);
                });

            // The row gains its comparison cells from the document-wide flag, so a null
            // ComparisonAmount still produces a row, with dashes in both cells.
            if (_data.ShowComparison)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(item.ComparisonAmount.HasValue
                        ? ReportStyles.FormatCurrency(item.ComparisonAmount.Value)
                        : "—")
                    .FontSize(10);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text(text =>
                    {
                        if (changePercent.HasValue)
                        {
                            var color = changePercent.Value >= 0
                                ? ReportStyles.SecondaryColor
                                : ReportStyles.NegativeColor;
                            text.Span(ReportStyles.FormatPercent(changePercent))
                                .FontSize(9)
                                .FontColor(color);
                        }
                        else
                        {
                            text.Span("—").FontSize(9)
                                .FontColor(ReportStyles.TextSecondary);
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Used for group subtotals. It adds no left padding of its own, so the caller's
    /// PaddingLeft(24) sets where it sits, and italics set it apart from the bold section totals.
    /// </summary>
    private void ComposeSubtotalLine(IContainer container, string label,
        decimal amount, decimal? comparisonAmount)
    {
        // Subtotals use the same null-or-zero rule as every other change cell.
        var changePercent = GetChangePercent(amount, comparisonAmount);

        container.PaddingVertical(2).Row(row =>
        {
            row.RelativeItem(3)
                .Text(label)
                .Italic()
                .FontSize(10)
                .FontColor(ReportStyles.TextSecondary);

            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(ReportStyles.FormatCurrency(amount))
                .Italic()
                .FontSize(10);

            // The italic style carries over to the comparison amount, unlike the total rows.
            if (_data.ShowComparison)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(comparisonAmount.HasValue
                        ? ReportStyles.FormatCurrency(comparisonAmount.Value)
                        : "—")
                    .Italic()
                    .FontSize(10);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text(text =>
                    {
                        if (changePercent.HasValue)
                        {
                            var color = changePercent.Value >= 0
                                ? ReportStyles.SecondaryColor
                                : ReportStyles.NegativeColor;
                            text.Span(ReportStyles.FormatPercent(changePercent))
                                .FontSize(9)
                                .FontColor(color);
                        }
                        else
                        {
                            text.Span("—").FontSize(9)
                                .FontColor(ReportStyles.TextSecondary);
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Used for section totals. The label is padded 12 points inside its column, so it lines up
    /// with default level-1 items while the amounts stay right-aligned.
    /// </summary>
    private void ComposeTotalLine(IContainer container, string label,
        decimal amount, decimal? comparisonAmount)
    {
        // Called with the section total and its optional prior value, for example TotalRevenue and
        // ComparisonTotalRevenue.
        var changePercent = GetChangePercent(amount, comparisonAmount);

        container.PaddingVertical(4).Row(row =>
        {
            row.RelativeItem(3)
                .PaddingLeft(12)
                .Text(label)
                .Bold()
                .FontSize(10);

            row.ConstantItem(100)
                .AlignRight()
                .PaddingRight(8)
                .Text(ReportStyles.FormatCurrency(amount))
                .Bold()
                .FontSize(10);

            // The comparison amount is not bold, which keeps the current total visually dominant.
            if (_data.ShowComparison)
            {
                row.ConstantItem(100)
                    .AlignRight()
                    .PaddingRight(8)
                    .Text(comparisonAmount.HasValue
                        ? ReportStyles.FormatCurrency(comparisonAmount.Value)
                        : "—")
                    .FontSize(10);

                row.ConstantItem(70)
                    .AlignRight()
                    .Text(text =>
                    {
                        if (changePercent.HasValue)
                        {
                            var color = changePercent.Value >= 0
                                ? ReportStyles.SecondaryColor
                                : ReportStyles.NegativeColor;
                            text.Span(ReportStyles.FormatPercent(changePercent))
                                .FontSize(9)
                                .FontColor(color);
                        }
                        else
                        {
                            text.Span("—").FontSize(9)
                                .FontColor(ReportStyles.TextSecondary);
                        }
                    });
            }
        });
    }

    /// <summary>
    /// Returns the percentage change relative to the size of the prior value. Dividing by the
    /// absolute value keeps the sign tied to the direction of movement: current 150 against 100
    /// gives 50, and current -50 against -100 gives (−50 + 100) / 100 × 100 = 50, so a smaller loss
    /// reads as a positive change. No rounding is done here.
    /// </summary>
    private static decimal? GetChangePercent(decimal current, decimal? comparison)
    {
        // A missing prior value has nothing to compare against, and a prior value of zero would
        // make the decimal division throw DivideByZeroException; both return null, which callers
        // draw as a dash.
        if (!comparison.HasValue || comparison.Value == 0)
            return null;
        return (current - comparison.Value) / Math.Abs(comparison.Value) * 100;
    }
}
