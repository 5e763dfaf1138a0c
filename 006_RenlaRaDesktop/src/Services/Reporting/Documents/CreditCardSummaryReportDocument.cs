using RenlaRa.Desktop.Resources;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// PDF document for credit card summary reports.
/// Generates a portrait-oriented document with summary cards and a card listing table.
/// </summary>
public class CreditCardSummaryReportDocument : BaseReportDocument
{
    private readonly CreditCardSummaryReportData _data;

    /// <summary>
    /// Gets the document title.
    /// </summary>
    public override string Title => _data.Title;

    /// <summary>
    /// Gets the document subtitle.
    /// </summary>
    public override string? Subtitle => $"As of {ReportStyles.FormatDate(DateTime.Today)}";

    /// <summary>
    /// Gets the default page orientation (Portrait for cards list).
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreditCardSummaryReportDocument"/> class.
    /// </summary>
    /// <param name="data">The credit card summary data to render.</param>
    /// <param name="companyName">Optional company name for the report header.</param>
    public CreditCardSummaryReportDocument(CreditCardSummaryReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    /// <inheritdoc />
    protected override void ComposeContent(IContainer container)
    {
        // Summary band first, then the card table, with 12 points between them.
        container.Column(column =>
        {
            column.Spacing(12);

            column.Item().Element(ComposeSummary);
            column.Item().Element(ComposeCardTable);
        });
    }

    /// <summary>
    /// Four equal-width summary figures. Balance and minimum due use the primary colour, available
    /// credit uses the secondary colour, and utilization is coloured by its level.
    /// </summary>
    private void ComposeSummary(IContainer container)
    {
        container.Background(ReportStyles.HeaderBackground).Padding(12).Row(row =>
        {
            row.RelativeItem(1).Column(col =>
            {
                col.Item().Text("Total Balance").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalBalance, showDollarSign: true))
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem(1).Column(col =>
            {
                col.Item().Text("Available Credit").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalAvailableCredit, showDollarSign: true))
                    .FontSize(11).Bold().FontColor(ReportStyles.SecondaryColor);
            });
            row.RelativeItem(1).Column(col =>
            {
                col.Item().Text("Utilization").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Utilization is compared as a percentage, not a fraction: under 30 uses the
                // secondary colour, 30 up to under 70 uses primary text, 70 and above uses the
                // negative colour. For example, 29.9 is secondary, 30.0 is primary text and 70.0
                // is negative.
                var utilColor = _data.OverallUtilization < 30 ? ReportStyles.SecondaryColor :
                    _data.OverallUtilization < 70 ? ReportStyles.TextPrimary : ReportStyles.NegativeColor;
                // F1 prints one decimal place, so 45.678 shows as "45.7%". The value is assumed to
                // already be a percentage and is not multiplied by 100.
                col.Item().Text($"{_data.OverallUtilization:F1}%").FontSize(11).Bold().FontColor(utilColor);
            });
            row.RelativeItem(1).Column(col =>
            {
                col.Item().Text("Min Due").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalMinPayment, showDollarSign: true))
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });
        });
    }

    /// <summary>
    /// Widths here must match the data and totals rows column for column (2 relative, then 90, 90,
    /// 65, 55, 80, 70); changing one row without the others misaligns the table.
    /// </summary>
    private void ComposeCardTable(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                row.RelativeItem(2).Text("Card Name").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(90).AlignRight().Text("Balance").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(90).AlignRight().Text("Limit").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(65).AlignRight().Text("Util %").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(55).AlignRight().Text("APR").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(80).AlignRight().Text("Min Payment").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(70).AlignRight().Text("Annual Fee").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
            });

            // With an empty Cards list only the header and totals rows render.
            for (var i = 0; i < _data.Cards.Count; i++)
            {
                var card = _data.Cards[i];
                // Zebra striping: even indexes (the first row included) get white and odd indexes
                // get the alternate background, so with three cards rows 0 and 2 are white.
                var bgColor = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();
                // Same thresholds as the summary colour, so each card is coloured the same way as
                // the overall figure; keep the two in step if the bands change.
                var utilizationColor = card.Utilization < 30 ? ReportStyles.SecondaryColor :
                    card.Utilization < 70 ? ReportStyles.TextPrimary : ReportStyles.NegativeColor;

                column.Item().Background(bgColor).PaddingVertical(4).PaddingHorizontal(6).Row(row =>
                {
                    row.RelativeItem(2).Text(card.Name).FontSize(10);
                    row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(card.Balance, showDollarSign: true)).FontSize(10);
                    row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(card.CreditLimit, showDollarSign: true)).FontSize(10);
                    row.ConstantItem(65).AlignRight().Text($"{card.Utilization:F1}%").FontSize(10).FontColor(utilizationColor);
                    // APR is shown with two decimals (for example 19.99 shows as "19.99%") and is
                    // also taken as already being a percentage.
                    row.ConstantItem(55).AlignRight().Text($"{card.Apr:F2}%").FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(card.MinPayment, showDollarSign: true)).FontSize(10);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(card.AnnualFee, showDollarSign: true)).FontSize(10);
                });
            }

            // Totals come from the precomputed fields on the data object, not from summing Cards,
            // so this row shows whatever the caller supplied even if it differs from the listed
            // rows.
            column.Item().BorderTop(2).BorderColor(ReportStyles.PrimaryColor).PaddingTop(6)
                .Background(ReportStyles.HeaderBackground).Padding(6).Row(row =>
                {
                    row.RelativeItem(2).Text("TOTALS").FontSize(10).Bold();
                    row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalBalance, showDollarSign: true)).FontSize(10).Bold();
                    row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalCreditLimit, showDollarSign: true)).FontSize(10).Bold();
                    row.ConstantItem(65).AlignRight().Text($"{_data.OverallUtilization:F1}%").FontSize(10).Bold();
                    // Blank cell keeps the APR column's 55-point width so the minimum payment and
                    // fee totals stay under their headers; APR has no total.
                    row.ConstantItem(55).Text("").FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalMinPayment, showDollarSign: true)).FontSize(10).Bold();
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalAnnualFees, showDollarSign: true)).FontSize(10).Bold();
                });
        });
    }
}

/// <summary>
/// Data transfer object for the Credit Card Summary report containing one or more credit cards.
/// </summary>
public class CreditCardSummaryReportData
{
    /// <summary>
    /// Gets the report title.
    /// </summary>
    public string Title { get; init; } = "Credit Card Summary";

    /// <summary>
    /// Gets the total current balance across all credit cards.
    /// </summary>
    public decimal TotalBalance { get; init; }

    /// <summary>
    /// Gets the total credit limit across all credit cards.
    /// </summary>
    public decimal TotalCreditLimit { get; init; }

    /// <summary>
    /// Gets the total available credit remaining across all credit cards.
    /// </summary>
    public decimal TotalAvailableCredit { get; init; }

    /// <summary>
    /// Gets the overall credit utilization percentage.
    /// </summary>
    public decimal OverallUtilization { get; init; }

    /// <summary>
    /// Gets the total minimum payment due across all credit cards.
    /// </summary>
    public decimal TotalMinPayment { get; init; }

    /// <summary>
    /// Gets the total annual fees across all credit cards.
    /// </summary>
    public decimal TotalAnnualFees { get; init; }

    /// <summary>
    /// Gets the list of credit card data items with balances, limits, and rates.
    /// </summary>
    public List<CreditCardItemData> Cards { get; init; } = new();
}

/// <summary>
/// Data transfer object representing a single credit card's financial details.
/// </summary>
public class CreditCardItemData
{
    /// <summary>
    /// Gets the credit card name.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Gets the current balance on the credit card.
    /// </summary>
    public decimal Balance { get; init; }

    /// <summary>
    /// Gets the credit limit of the credit card.
    /// </summary>
    public decimal CreditLimit { get; init; }

    /// <summary>
    /// Gets the credit utilization percentage (Balance / CreditLimit).
    /// </summary>
    public decimal Utilization { get; init; }

    /// <summary>
    /// Gets the annual percentage rate (APR).
    /// </summary>
    public decimal Apr { get; init; }

    /// <summary>
    /// Gets the minimum payment due.
    /// </summary>
    public decimal MinPayment { get; init; }

    /// <summary>
    /// Gets the annual fee associated with the credit card.
    /// </summary>
    public decimal AnnualFee { get; init; }
}
