/*
 * Lays out a portrait PDF health-check report with QuestPDF's fluent API from one data object
 * passed to the constructor. ComposeContent, overridden from the base document, stacks an
 * overall-score banner and then up to five sections, adding each only when its collection has
 * entries. Each section is a shaded header, an optional bold column-label row, and one row per
 * item. No figures are computed beyond a pass count; status strings pick colors and labels through
 * switch expressions, and unknown values fall back to a neutral color.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class MarketplaceHealthCheckReportDocument : BaseReportDocument
{
    /// <summary>
    /// Assigned once in the constructor and read by every compose method and by Subtitle.
    /// </summary>
    private readonly MarketplaceHealthCheckReportData _data;

    public override string Title => "Marketplace Health Check";
    /// <summary>
    /// Formats CheckedAt as abbreviated month, day, four-digit year and 12-hour time with AM/PM.
    /// </summary>
    public override string Subtitle => $"Generated {_data.CheckedAt:MMM d, yyyy h:mm tt}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    public MarketplaceHealthCheckReportDocument(
        MarketplaceHealthCheckReportData data,
        string? companyName = null) : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 points of space between the banner and each section.
            column.Spacing(12);
            // The banner is added even when Scores is empty: then both counts are 0, they compare
            // equal, and it shows a green "0 / 0 checks passing".
            column.Item().Element(ComposeOverallScore);
            // Each empty collection skips its whole section, so no header appears without rows.
            if (_data.Scores.Count > 0)
                column.Item().Element(ComposeScores);
            if (_data.ClearingBalances.Count > 0)
                column.Item().Element(ComposeClearingBalances);
            if (_data.SettlementGaps.Count > 0)
                column.Item().Element(ComposeSettlementGaps);
            if (_data.FeeAnomalies.Count > 0)
                column.Item().Element(ComposeFeeAnomalies);
            if (_data.UnmatchedSettlements.Count > 0)
                column.Item().Element(ComposeUnmatchedSettlements);
        });
    }

    private void ComposeOverallScore(IContainer container)
    {
        // Only the exact lowercase string "green" counts as passing; "yellow", "red" or anything
        // else counts against the total.
        var healthyCount = _data.Scores.Count(s => s.Status == "green");
        var totalChecks = _data.Scores.Count;
        // The halfway test uses integer division: with 5 checks, 5/2 is 2, so 5 passing gives
        // green, 2 to 4 give yellow and 0 or 1 give red. With a single check, 1/2 is 0, so a
        // failing check still gets yellow.
        var bgColor = healthyCount == totalChecks ? ReportStyles.StatusGreenBg
            : healthyCount >= totalChecks / 2 ? ReportStyles.StatusYellowBg
            : ReportStyles.StatusRedBg;

        container.Background(Color.FromHex(bgColor))
            .Padding(12)
            .Row(row =>
            {
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("OVERALL HEALTH").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text($"{healthyCount} / {totalChecks} checks passing").FontSize(16).Bold();
                });
            });
    }

    private void ComposeScores(IContainer container)
    {
        container.Column(column =>
        {
            // Header
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("DIAGNOSTIC SCORES").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            foreach (var score in _data.Scores)
            {
                // The color and label switches below use the same three keys; any other status
                // gets the secondary text color and a dash instead of PASS, WARN or FAIL.
                var statusColor = score.Status switch
                {
                    "green" => ReportStyles.SecondaryColor,
                    "yellow" => ReportStyles.StatusYellowText,
                    "red" => ReportStyles.NegativeColor,
                    _ => ReportStyles.TextSecondary
                };
                var statusIcon = score.Status switch
                {
                    "green" => "PASS",
                    "yellow" => "WARN",
                    "red" => "FAIL",
                    _ => "—"
                };

                // Fixed widths of 50 and 160 keep the labels and check names aligned, and the
                // summary takes whatever width remains.
                column.Item().PaddingVertical(3).BorderBottom(1).BorderColor(ReportStyles.BorderColor)
                    .Row(row =>
                    {
                        row.ConstantItem(50).Text(statusIcon).FontSize(10).Bold().FontColor(statusColor);
                        row.ConstantItem(160).Text(score.CheckName).FontSize(10).Bold();
                        row.RelativeItem()
                            .Text(score.Summary).FontSize(10).FontColor(ReportStyles.TextSecondary);
                    });
            }
        });
    }

    private void ComposeClearingBalances(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("CLEARING ACCOUNT BALANCES").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // The label row's widths (relative 2, 100, 80) must match the data rows below, or the
            // columns drift out of line.
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4)
                .Row(row =>
                {
                    row.RelativeItem(2).Text("Account").FontSize(9).Bold();
                    row.ConstantItem(100).AlignRight().Text("Balance").FontSize(9).Bold();
                    row.ConstantItem(80).AlignCenter().Text("Status").FontSize(9).Bold();
                });

            foreach (var bal in _data.ClearingBalances)
            {
                column.Item().PaddingVertical(3).Row(row =>
                {
                    row.RelativeItem(2).Text(bal.AccountName).FontSize(10);
                    // A balance counts as zero when its absolute value is under 0.01, so -0.004
                    // reads Balanced in green while 0.01 reads Unbalanced in red. This test is
                    // repeated for the amount color, the label and the label color, so all three
                    // must change together.
                    row.ConstantItem(100).AlignRight()
                        .Text(ReportStyles.FormatCurrency(bal.Balance, true))
                        .FontSize(10).FontColor(Math.Abs(bal.Balance) < 0.01m ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
                    row.ConstantItem(80).AlignCenter()
                        .Text(Math.Abs(bal.Balance) < 0.01m ? "Balanced" : "Unbalanced")
                        .FontSize(9).FontColor(Math.Abs(bal.Balance) < 0.01m ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
                });
            }
        });
    }

    private void ComposeSettlementGaps(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("SETTLEMENT GAPS").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // Header widths (relative 2, three 80s, 60) mirror the data rows so the columns line
            // up.
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4)
                .Row(row =>
                {
                    row.RelativeItem(2).Text("Platform").FontSize(9).Bold();
                    row.ConstantItem(80).AlignRight().Text("Avg Interval").FontSize(9).Bold();
                    row.ConstantItem(80).AlignRight().Text("Last Received").FontSize(9).Bold();
                    row.ConstantItem(80).AlignRight().Text("Days Since").FontSize(9).Bold();
                    row.ConstantItem(60).AlignCenter().Text("Status").FontSize(9).Bold();
                });

            foreach (var gap in _data.SettlementGaps)
            {
                // Status keys here are "ok", "late" and "overdue", not the green/yellow/red keys
                // of the scores section.
                var statusColor = gap.Status switch
                {
                    "ok" => ReportStyles.SecondaryColor,
                    "late" => ReportStyles.StatusYellowText,
                    "overdue" => ReportStyles.NegativeColor,
                    _ => ReportStyles.TextSecondary
                };

                column.Item().PaddingVertical(3).Row(row =>
                {
                    row.RelativeItem(2).Text(gap.PlatformName).FontSize(10);
                    // F0 rounds the average interval to a whole number, so 13.6 prints as "14
                    // days".
                    row.ConstantItem(80).AlignRight().Text($"{gap.AvgIntervalDays:F0} days").FontSize(10);
                    // A missing LastReceived prints as a dash; otherwise the date uses a two-digit
                    // year.
                    row.ConstantItem(80).AlignRight().Text(gap.LastReceived?.ToString("MM/dd/yy") ?? "—").FontSize(10);
                    row.ConstantItem(80).AlignRight().Text($"{gap.DaysSinceLast}").FontSize(10);
                    row.ConstantItem(60).AlignCenter()
                        .Text(gap.Status.ToUpper())
                        .FontSize(9).Bold().FontColor(statusColor);
                });
            }
        });
    }

    private void ComposeFeeAnomalies(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("FEE ANOMALIES").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4)
                .Row(row =>
                {
                    // All five columns are fixed widths totalling 420 points with no relative
                    // column, so this table does not stretch to the page width.
                    row.ConstantItem(100).Text("Settlement").FontSize(9).Bold();
                    row.ConstantItem(80).Text("Date").FontSize(9).Bold();
                    row.ConstantItem(80).AlignRight().Text("Fee Ratio").FontSize(9).Bold();
                    row.ConstantItem(80).AlignRight().Text("Avg Ratio").FontSize(9).Bold();
                    row.ConstantItem(80).AlignRight().Text("Deviation").FontSize(9).Bold();
                });

            foreach (var anomaly in _data.FeeAnomalies)
            {
                column.Item().PaddingVertical(3).Row(row =>
                {
                    row.ConstantItem(100).Text(anomaly.SettlementId).FontSize(10);
                    row.ConstantItem(80).Text(anomaly.DepositDate?.ToString("MM/dd/yy") ?? "—").FontSize(10);
                    // The F format does no scaling and the percent sign is literal, so FeeRatio
                    // must already be in percent: 3.5 prints as "3.50%", whereas 0.035 would print
                    // as "0.04%".
                    row.ConstantItem(80).AlignRight().Text($"{anomaly.FeeRatio:F2}%").FontSize(10).FontColor(ReportStyles.NegativeColor);
                    // The average ratio stays in the default color, while the row's ratio and
                    // deviation are highlighted in the negative color.
                    row.ConstantItem(80).AlignRight().Text($"{anomaly.AverageRatio:F2}%").FontSize(10);
                    // Deviation is shown with two decimals and a sigma suffix, so 2.5 prints as
                    // "2.50σ".
                    row.ConstantItem(80).AlignRight().Text($"{anomaly.Deviation:F2}σ").FontSize(10).FontColor(ReportStyles.NegativeColor);
                });
            }
        });
    }

    private void ComposeUnmatchedSettlements(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("UNMATCHED SETTLEMENTS").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // Column widths (100, relative 2, 80, 90) are repeated in the data rows so the account
            // name takes the flexible width in both.
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4)
                .Row(row =>
                {
                    row.ConstantItem(100).Text("Settlement ID").FontSize(9).Bold();
                    row.RelativeItem(2).Text("Account").FontSize(9).Bold();
                    row.ConstantItem(80).Text("Deposit Date").FontSize(9).Bold();
                    row.ConstantItem(90).AlignRight().Text("Net Payout").FontSize(9).Bold();
                });

            foreach (var s in _data.UnmatchedSettlements)
            {
                column.Item().PaddingVertical(3).Row(row =>
                {
                    row.ConstantItem(100).Text(s.SettlementId).FontSize(10);
                    row.RelativeItem(2).Text(s.AccountName).FontSize(10);
                    row.ConstantItem(80).Text(s.DepositDate?.ToString("MM/dd/yy") ?? "—").FontSize(10);
                    // Net payout uses the same currency formatter as the clearing balances but
                    // keeps the default color regardless of sign.
                    row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(s.NetPayout, true)).FontSize(10);
                });
            }
        });
    }
}
