/*
 * Renders a 1099 vendor report as a QuestPDF document by overriding the body composition of
 * BaseReportDocument. The body stacks four sections in one column: a threshold banner, a table of
 * vendors flagged as requiring a 1099, a table of the other vendors, and summary tiles. Every
 * section reads the same Vendor1099ReportData kept from the constructor. The two tables split the
 * vendor list on each vendor's Requires1099 flag, not on a comparison with Threshold made here,
 * and each table sorts its share by total payments, largest first.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// QuestPDF document for 1099 Vendor report.
/// </summary>
public class Vendor1099ReportDocument : BaseReportDocument
{
    /// <summary>
    /// Report input, set once in the constructor and read by every Compose method while the
    /// document is rendered.
    /// </summary>
    private readonly Vendor1099ReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => $"Tax Year {_data.TaxYear}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// companyName is optional and passed to the base class unchanged; this class only keeps the
    /// data.
    /// </summary>
    public Vendor1099ReportDocument(Vendor1099ReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 points between sections; a table section that draws nothing still takes a
            // column item.
            column.Spacing(12);

            // Threshold info
            column.Item().Element(ComposeThresholdInfo);

            // Vendors requiring 1099
            column.Item().Element(ComposeVendorsRequiring1099);

            // Vendors under threshold
            column.Item().Element(ComposeVendorsUnderThreshold);

            // Summary
            column.Item().Element(ComposeSummary);
        });
    }

    /// <summary>
    /// Shows the Threshold amount from the data as a single shaded line of three text spans.
    /// </summary>
    private void ComposeThresholdInfo(IContainer container)
    {
        container
            .Background(ReportStyles.AlternateRowBg)
            .Padding(10)
            .Row(row =>
            {
                row.RelativeItem().Text(text =>
                {
                    text.Span("1099 Reporting Threshold: ").FontSize(10).FontColor(ReportStyles.TextSecondary);
                    text.Span(ReportStyles.FormatCurrency(_data.Threshold)).Bold().FontSize(10);
                    text.Span(" (Vendors paid this amount or more require 1099)").FontSize(9).FontColor(ReportStyles.TextSecondary);
                });
            });
    }

    private void ComposeVendorsRequiring1099(IContainer container)
    {
        // Only vendors whose Requires1099 flag is set appear here, sorted by TotalPayments in
        // descending order.
        var vendorsRequiring = _data.Vendors
            .Where(v => v.Requires1099)
            .OrderByDescending(v => v.TotalPayments)
            .ToList();

        // With no flagged vendors the section returns before drawing, so neither the header nor
        // the table appears.
        if (!vendorsRequiring.Any()) return;

        container.Column(column =>
        {
            // Section header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem().Text($"VENDORS REQUIRING 1099 ({vendorsRequiring.Count})")
                        .FontSize(11)
                        .Bold()
                        .FontColor(ReportStyles.NegativeColor);
                });

            // Table
            column.Item().Table(table =>
            {
                // The two fixed columns take 100 and 60 points, and the remaining width is split
                // 3:2 between Vendor and Tax ID.
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(3);
                    columns.RelativeColumn(2);
                    columns.ConstantColumn(100);
                    columns.ConstantColumn(60);
                });

                // Header
                table.Header(header =>
                {
                    header.Cell().Padding(6).Text("Vendor").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    header.Cell().Padding(6).Text("Tax ID").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    header.Cell().Padding(6).AlignRight().Text("Total Paid").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    header.Cell().Padding(6).AlignCenter().Text("Status").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                });

                // Data rows
                var rowIndex = 0;
                // Cells are added in header order, four per vendor, so each group of four cells
                // forms one row.
                foreach (var vendor in vendorsRequiring)
                {
                    // Zebra striping: rowIndex 0 is transparent, 1 is shaded, 2 is transparent,
                    // and so on.
                    var bgColor = rowIndex % 2 == 1
                        ? Color.FromHex(ReportStyles.AlternateRowBg)
                        : Colors.Transparent;

                    // Counts both null and empty strings as having no tax ID; this flag sets the
                    // red color and the status text.
                    var hasTaxId = !string.IsNullOrEmpty(vendor.TaxId);

                    table.Cell().Background(bgColor).Padding(6)
                        .Text(vendor.VendorName).FontSize(10);

                    // A null TaxId prints the word Missing in place of the number.
                    table.Cell().Background(bgColor).Padding(6)
                        .Text(vendor.TaxId ?? "Missing")
                        .FontSize(10)
                        .FontColor(hasTaxId ? ReportStyles.TextPrimary : ReportStyles.NegativeColor);

                    table.Cell().Background(bgColor).Padding(6).AlignRight()
                        .Text(ReportStyles.FormatCurrency(vendor.TotalPayments))
                        .FontSize(10);

                    table.Cell().Background(bgColor).Padding(6).AlignCenter()
                        .Text(text =>
                        {
                            // A vendor with a tax ID is marked Ready, and one without is marked
                            // Need W-9 in the negative color.
                            if (hasTaxId)
                            {
                                text.Span("Ready").FontSize(9).FontColor(ReportStyles.SecondaryColor);
                            }
                            else
                            {
                                text.Span("Need W-9").FontSize(9).FontColor(ReportStyles.NegativeColor);
                            }
                        });

                    rowIndex++;
                }
            });
        });
    }

    private void ComposeVendorsUnderThreshold(IContainer container)
    {
        // The complement of the first table: every vendor without the Requires1099 flag, largest
        // payments first.
        var vendorsUnder = _data.Vendors
            .Where(v => !v.Requires1099)
            .OrderByDescending(v => v.TotalPayments)
            .ToList();

        // An empty list skips the whole section, header included.
        if (!vendorsUnder.Any()) return;

        container.Column(column =>
        {
            // Section header
            column.Item()
                .Background(ReportStyles.AlternateRowBg)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem().Text($"VENDORS UNDER THRESHOLD ({vendorsUnder.Count})")
                        .FontSize(11)
                        .Bold()
                        .FontColor(ReportStyles.TextSecondary);
                });

            // Table
            column.Item().Table(table =>
            {
                // Vendor takes all width left after the two 100-point amount columns.
                table.ColumnsDefinition(columns =>
                {
                    columns.RelativeColumn(3);
                    columns.ConstantColumn(100);
                    columns.ConstantColumn(100);
                });

                // Header
                table.Header(header =>
                {
                    header.Cell().Padding(6).Text("Vendor").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    header.Cell().Padding(6).AlignRight().Text("Total Paid").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    header.Cell().Padding(6).AlignRight().Text("Until Threshold").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                });

                // Data rows
                var rowIndex = 0;
                foreach (var vendor in vendorsUnder)
                {
                    var bgColor = rowIndex % 2 == 1
                        ? Color.FromHex(ReportStyles.AlternateRowBg)
                        : Colors.Transparent;

                    // Amount still to pay before reaching the threshold, e.g. Threshold 600 and
                    // TotalPayments 450 give 150. The value is not clamped, so an unflagged vendor
                    // paid more than Threshold gives a negative amount.
                    var toThreshold = _data.Threshold - vendor.TotalPayments;

                    table.Cell().Background(bgColor).Padding(6)
                        .Text(vendor.VendorName).FontSize(10);

                    table.Cell().Background(bgColor).Padding(6).AlignRight()
                        .Text(ReportStyles.FormatCurrency(vendor.TotalPayments))
                        .FontSize(10);

                    table.Cell().Background(bgColor).Padding(6).AlignRight()
                        .Text(ReportStyles.FormatCurrency(toThreshold))
                        .FontSize(9)
                        .FontColor(ReportStyles.TextSecondary);

                    rowIndex++;
                }
            });
        });
    }

    private void ComposeSummary(IContainer container)
    {
        // Counts are taken over the full vendor list on their own, not from the filtered lists
        // built by the table sections.
        var vendorsRequiring = _data.Vendors.Count(v => v.Requires1099);
        // Uses the same null-or-empty test as the table, so this count matches the rows marked
        // Need W-9.
        var vendorsMissingTaxId = _data.Vendors.Count(v => v.Requires1099 && string.IsNullOrEmpty(v.TaxId));

        container.Row(row =>
        {
            // Total payments
            row.RelativeItem()
                .Background(ReportStyles.PrimaryColor)
                .Padding(12)
                .Column(col =>
                {
                    col.Item().Text("Total Payments").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                    // Shows the TotalPayments figure stored in the data, not a sum taken over the
                    // vendor rows.
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalPayments)).FontSize(18).Bold().FontColor(Colors.White);
                });

            // Fixed 12-point gap between the two tiles, which otherwise share the row width
            // equally.
            row.ConstantItem(12);

            // 1099s to file
            row.RelativeItem()
                .Background(vendorsMissingTaxId > 0 ? ReportStyles.NegativeColor : ReportStyles.SecondaryColor)
                .Padding(12)
                .Column(col =>
                {
                    col.Item().Text($"1099s to File").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                    col.Item().Text($"{vendorsRequiring}").FontSize(18).Bold().FontColor(Colors.White);

                    // The missing-tax-ID line is added only when that count is above zero.
                    if (vendorsMissingTaxId > 0)
                    {
                        col.Item().Text($"{vendorsMissingTaxId} missing Tax ID").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                    }
                });
        });
    }
}
