/*
 * Lays out a PDF report of asset allocation from a caller-supplied data object, using QuestPDF's
 * fluent layout API. The content overrides stack a three-figure summary strip above a table that
 * has one striped row per allocation entry, each with a proportional bar, a value and a
 * percentage. Totals and percentages are taken from the data as given and are never computed here.
 * The date shown in the subtitle is the only value not drawn from the data.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Investment Portfolio — Asset allocation by type report document definition.
/// </summary>
public class AssetAllocationReportDocument : BaseReportDocument
{
    /// <summary>
    /// Assigned once in the constructor; all composition methods read from it.
    /// </summary>
    private readonly AssetAllocationReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// Taken from the machine clock each time the property is read, not from the report data, so a
    /// rerender on a later day shows a different date.
    /// </summary>
    public override string Subtitle => "As of " + ReportStyles.FormatDate(DateTime.Today);

    public AssetAllocationReportDocument(AssetAllocationReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);
            column.Item().Element(ComposeSummary);
            column.Item().Element(ComposeAllocationTable);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        container.Background(ReportStyles.HeaderBackground).Padding(12).Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Total Portfolio Value").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalPortfolioValue, true)).Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Holdings Count").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(_data.HoldingsCount.ToString()).Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Asset Types").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Counts list entries, so two entries with the same type name show as two types.
                col.Item().Text(_data.Allocations.Count.ToString()).Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);
            });
        });
    }

    private void ComposeAllocationTable(IContainer container)
    {
        container.Column(column =>
        {
            // Header row
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                row.RelativeItem(3).Text("Asset Type").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                // Blank cell with the same relative weight as the bar column, keeping header
                // captions aligned over the row cells below.
                row.RelativeItem(2).Text("").FontSize(9);
                row.ConstantItem(100).AlignRight().Text("Value").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(80).AlignRight().Text("Allocation").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
            });

            for (int i = 0; i < _data.Allocations.Count; i++)
            {
                var alloc = _data.Allocations[i];
                // Striping starts on the second row: index 0 is white, index 1 gets the alternate
                // colour, index 2 is white again.
                var bg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();

                column.Item().Background(bg).PaddingVertical(4).PaddingHorizontal(6).Row(row =>
                {
                    row.RelativeItem(3).Text(alloc.TypeName).Bold().FontSize(10);
                    row.RelativeItem(2).PaddingVertical(4).Column(barCol =>
                    {
                        // The bar width is 1.5 points per percentage point, so 40% draws a
                        // 60-point bar and 100% draws a 150-point bar.
                        barCol.Item().Height(10).Width((float)(alloc.Percentage * 1.5m)).Background(ReportStyles.PrimaryColor);
                    });
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(alloc.Value, true)).FontSize(10);
                    // One decimal place, so 33.333 renders as "33.3%".
                    row.ConstantItem(80).AlignRight().Text($"{alloc.Percentage:F1}%").Bold().FontSize(10);
                });
            }

            // Totals
            column.Item().BorderTop(2).BorderColor(ReportStyles.PrimaryColor).PaddingTop(6).Background(ReportStyles.HeaderBackground).Padding(6).Row(row =>
            {
                row.RelativeItem(3).Text("TOTALS").Bold().FontSize(10);
                row.RelativeItem(2).Text("").FontSize(10);
                // Uses the supplied total rather than a sum of the row values.
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalPortfolioValue, true)).Bold().FontSize(10);
                // A fixed label that is printed whatever the row percentages add up to.
                row.ConstantItem(80).AlignRight().Text("100.0%").Bold().FontSize(10);
            });
        });
    }
}

/// <summary>
/// Init-only input for the report; callers fill in the totals and the per-type figures.
/// </summary>
public class AssetAllocationReportData
{
    public string Title { get; init; } = "Asset Allocation";
    public decimal TotalPortfolioValue { get; init; }
    public int HoldingsCount { get; init; }
    public List<AllocationData> Allocations { get; init; } = new();
}

public class AllocationData
{
    public string TypeName { get; init; } = string.Empty;
    public decimal Value { get; init; }
    /// <summary>
    /// Read as a 0–100 figure: it is printed with a trailing "%" and scaled directly into the bar
    /// width.
    /// </summary>
    public decimal Percentage { get; init; }
}
