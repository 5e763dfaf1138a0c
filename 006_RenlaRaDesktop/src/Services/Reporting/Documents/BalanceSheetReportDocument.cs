/*
 * Lays out a balance sheet as PDF content with QuestPDF, from a BalanceSheetReportData built
 * elsewhere, by overriding BaseReportDocument's Title, Subtitle, orientation and ComposeContent.
 * ComposeContent stacks four blocks in one column: assets, liabilities, equity (ending with the
 * combined liabilities-and-equity total), then a balance check. Each section writes a header, one
 * row per line item through ComposeLineItem, and a total row. Every total is read from the data
 * object as given and never summed from the lines. The data is set once and only read.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Balance sheet (Statement of Financial Position) PDF document
/// </summary>
public class BalanceSheetReportDocument : BaseReportDocument
{
    /// <summary>
    /// Assigned only in the constructor. Every compose method and the Title and Subtitle properties
    /// read it.
    /// </summary>
    private readonly BalanceSheetReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// A balance sheet is a snapshot, so the subtitle is "As of " followed by AsOfDate formatted by
    /// ReportStyles.FormatDate.
    /// </summary>
    public override string Subtitle => $"As of {ReportStyles.FormatDate(_data.AsOfDate)}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// The data is not null-checked here, so a null argument fails only when Title or a compose
    /// method dereferences it. The company name goes to the base constructor unchanged.
    /// </summary>
    public BalanceSheetReportDocument(BalanceSheetReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 points between the four sections. Their order in the column is the order in
            // the PDF.
            column.Spacing(12);

            // Assets Section
            column.Item().Element(ComposeAssetsSection);

            // Liabilities Section
            column.Item().Element(ComposeLiabilitiesSection);

            // Equity Section
            column.Item().Element(ComposeEquitySection);

            // Balance Check
            column.Item().Element(ComposeBalanceCheck);
        });
    }

    private void ComposeAssetsSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(8)
                .Text("ASSETS")
                .FontSize(11)
                .Bold()
                .FontColor(ReportStyles.PrimaryColor);

            // Asset lines
            foreach (var line in _data.AssetLines)
            {
                // Since C# 5 each foreach iteration has its own loop variable, so each lambda
                // renders its own line, not the last one.
                column.Item().Element(c => ComposeLineItem(c, line));
            }

            // Total assets
            column.Item()
                .BorderTop(2)
                .BorderColor(ReportStyles.PrimaryColor)
                .PaddingTop(6)
                .Background(ReportStyles.HeaderBackground)
                .Padding(8)
                .Row(row =>
                {
                    // This row has a 2-point primary-colour rule and a header background, matching
                    // the liabilities-and-equity grand total, so the two figures being compared
                    // stand out. The liabilities and equity subtotals use a lighter 1-point
                    // border.
                    row.RelativeItem().Text("TOTAL ASSETS").Bold().FontSize(10);
                    // A fixed 120-point amount column, the same width ComposeLineItem uses, keeps
                    // every figure right-aligned in one vertical line across sections.
                    row.ConstantItem(120).AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalAssets, true)).Bold().FontSize(10);
                });
        });
    }

    private void ComposeLiabilitiesSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(8)
                .Text("LIABILITIES")
                .FontSize(11)
                .Bold()
                .FontColor(ReportStyles.PrimaryColor);

            // Liability lines
            foreach (var line in _data.LiabilityLines)
            {
                column.Item().Element(c => ComposeLineItem(c, line));
            }

            // Total liabilities
            column.Item()
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingTop(4)
                .PaddingHorizontal(8)
                .Row(row =>
                {
                    row.RelativeItem().Text("Total Liabilities").Bold().FontSize(10);
                    row.ConstantItem(120).AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalLiabilities, true)).Bold().FontSize(10);
                });
        });
    }

    private void ComposeEquitySection(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(8)
                .Text("EQUITY")
                .FontSize(11)
                .Bold()
                .FontColor(ReportStyles.PrimaryColor);

            // Equity lines
            foreach (var line in _data.EquityLines)
            {
                column.Item().Element(c => ComposeLineItem(c, line));
            }

            // Total equity
            column.Item()
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingTop(4)
                .PaddingHorizontal(8)
                .Row(row =>
                {
                    row.RelativeItem().Text("Total Equity").Bold().FontSize(10);
                    row.ConstantItem(120).AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalEquity, true)).Bold().FontSize(10);
                });

            // Total liabilities and equity (should match assets)
            column.Item()
                .BorderTop(2)
                .BorderColor(ReportStyles.PrimaryColor)
                .PaddingTop(6)
                .Background(ReportStyles.HeaderBackground)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem().Text("TOTAL LIABILITIES AND EQUITY").Bold().FontSize(10);
                    row.ConstantItem(120).AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalLiabilitiesAndEquity, true)).Bold().FontSize(10);
                });
        });
    }

    private void ComposeBalanceCheck(IContainer container)
    {
        // Math.Abs makes the check symmetric. Differences under 0.01 count as balanced. For
        // example, 1000.004 against 1000.00 differs by 0.004 and passes, while 1000.01 against
        // 1000.00 differs by exactly 0.01 and is reported out of balance.
        var isBalanced = Math.Abs(_data.TotalAssets - _data.TotalLiabilitiesAndEquity) < 0.01m;

        container
            .Padding(8)
            .Row(row =>
            {
                if (isBalanced)
                {
                    row.RelativeItem().AlignCenter().Text(text =>
                    {
                        text.Span("✓ ").FontSize(12).FontColor(ReportStyles.SecondaryColor);
                        text.Span("Assets equal Liabilities + Equity").FontSize(9).FontColor(ReportStyles.SecondaryColor);
                    });
                }
                else
                {
                    // Recomputed without Abs so the sign is kept: positive when assets exceed
                    // liabilities plus equity. For example, 5000 against 4750 gives 250.
                    var difference = _data.TotalAssets - _data.TotalLiabilitiesAndEquity;
                    row.RelativeItem().AlignCenter().Text(text =>
                    {
                        text.Span("⚠ ").FontSize(12).FontColor(ReportStyles.NegativeColor);
                        text.Span($"Out of balance by {ReportStyles.FormatCurrency(difference, true)}").FontSize(9).FontColor(ReportStyles.NegativeColor);
                    });
                }
            });
    }

    private void ComposeLineItem(IContainer container, ReportLineItem line)
    {
        // Each indent level adds 16 points to the base left padding of 8. Level 0 starts at 8, and
        // level 2 starts at 8 + 32 = 40 points.
        var indent = line.IndentLevel * 16;

        container
            .PaddingVertical(3)
            .PaddingLeft(8 + indent)
            .PaddingRight(8)
            .Row(row =>
            {
                row.RelativeItem().Text(text =>
                {
                    var span = text.Span(line.Name).FontSize(10);
                    // Span returns a descriptor for that span alone, so bolding is applied
                    // conditionally without duplicating the text call.
                    if (line.IsBold) span.Bold();
                });

                row.ConstantItem(120).AlignRight().Text(text =>
                {
                    var span = text.Span(ReportStyles.FormatCurrency(line.CurrentAmount, true)).FontSize(10);
                    if (line.IsBold) span.Bold();
                    // Only amounts below zero get the negative colour. Zero and positive amounts,
                    // and the name cell, keep the default colour.
                    if (line.CurrentAmount < 0) span.FontColor(ReportStyles.NegativeColor);
                });
            });
    }
}
