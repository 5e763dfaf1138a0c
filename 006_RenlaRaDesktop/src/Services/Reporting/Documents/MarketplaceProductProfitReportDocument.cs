/*
 * Renders a landscape PDF report of per-product marketplace profitability from a prepared data
 * object, using QuestPDF's fluent layout. The overridden Title, Subtitle and DefaultOrientation
 * properties feed the base report document, and ComposeContent supplies the body. That body stacks
 * four sections in a fixed order: a four-figure summary band, a per-product table, an optional
 * totals row and a formula legend. Every figure arrives precomputed in the data object; the code
 * here only formats and colors it. The table's header, product rows and totals row each lay out
 * the same fifteen columns, so their widths must stay identical for the columns to line up.
 */
using System;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using PdfUnit = QuestPDF.Infrastructure.Unit;

namespace RenlaRa.Desktop.Services.Reporting.Documents
{
    public class MarketplaceProductProfitReportDocument : BaseReportDocument
    {
        /// <summary>
        /// Set once by the constructor and read by both title properties and every compose method.
        /// The constructor does not check it, so all of them assume a non-null value.
        /// </summary>
        private readonly MarketplaceProductProfitReportData _data;

        public override string Title => _data.Title;
        public override string Subtitle => _data.PeriodLabel;
        /// <summary>
        /// The table's fourteen fixed columns take 687 points together
        /// (48+36+36+62+55+55+52+48+58+55+40+62+40+40). The SKU column gets only what is left of
        /// the page width, and landscape gives it more.
        /// </summary>
        public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

        /// <summary>
        /// The optional company name is handed straight to the base class; this class keeps only
        /// the data.
        /// </summary>
        public MarketplaceProductProfitReportDocument(MarketplaceProductProfitReportData data, string? companyName = null)
            : base(companyName)
        {
            _data = data;
        }

        protected override void ComposeContent(IContainer container)
        {
            container.Column(column =>
            {
                // Puts 12 points between the summary, table, totals and legend sections.
                column.Spacing(12);
                column.Item().Element(ComposeSummary);
                column.Item().Element(ComposeProductTable);
                // When the data has no Total, this item is left empty because ComposeTotalsRow
                // returns without drawing.
                column.Item().Element(ComposeTotalsRow);
                column.Item().Element(ComposeLegend);
            });
        }

        private void ComposeSummary(IContainer container)
        {
            // The four RelativeItems have the default equal weight, so each figure gets a quarter
            // of the band's width.
            container.Background(ReportStyles.HeaderBackground).Padding(10).Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("TOTAL PRODUCTS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(_data.TotalProducts.ToString()).FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);
                });
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("PROFITABLE").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(_data.ProfitableProducts.ToString()).FontSize(14).Bold().FontColor(ReportStyles.SecondaryColor);
                });
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("UNPROFITABLE").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(_data.UnprofitableProducts.ToString()).FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
                });
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("TOTAL NET PROFIT").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    // Zero counts as a profit here: a total of 0 is drawn in SecondaryColor, while
                    // -5 is drawn in NegativeColor.
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalNetProfit, true)).FontSize(14).Bold()
                        .FontColor(_data.TotalNetProfit >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
                });
            });
        }

        private void ComposeProductTable(IContainer container)
        {
            container.Column(column =>
            {
                column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("PER-PRODUCT PROFITABILITY")
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

                // Header widths must match the product rows and the totals row item by item;
                // changing a width here means changing it in both other places.
                column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4).Row(row =>
                {
                    // This is the row's only relative item, so its weight of 2 has no effect: it
                    // takes all the width the constant items leave over.
                    row.RelativeItem(2).Text("SKU").FontSize(9).Bold();
                    row.ConstantItem(48).Text("Platform").FontSize(9).Bold();
                    row.ConstantItem(36).AlignRight().Text("Ord").FontSize(9).Bold();
                    row.ConstantItem(36).AlignRight().Text("Ref").FontSize(9).Bold();
                    row.ConstantItem(62).AlignRight().Text("Gross").FontSize(9).Bold();
                    row.ConstantItem(55).AlignRight().Text("Referral").FontSize(9).Bold();
                    row.ConstantItem(55).AlignRight().Text("Fulfill.").FontSize(9).Bold();
                    row.ConstantItem(52).AlignRight().Text("Advert.").FontSize(9).Bold();
                    row.ConstantItem(48).AlignRight().Text("Other").FontSize(9).Bold();
                    row.ConstantItem(58).AlignRight().Text("Tot Fees").FontSize(9).Bold();
                    row.ConstantItem(55).AlignRight().Text("Refunds").FontSize(9).Bold();
                    row.ConstantItem(40).AlignRight().Text("Ref%").FontSize(9).Bold();
                    row.ConstantItem(62).AlignRight().Text("Net Profit").FontSize(9).Bold();
                    row.ConstantItem(40).AlignRight().Text("Mrgn").FontSize(9).Bold();
                    row.ConstantItem(40).AlignRight().Text("Rev%").FontSize(9).Bold();
                });

                // Flipped after each product, so rows alternate: the first is white, the second
                // uses AlternateRowBg, the third is white again.
                var isAlternate = false;
                foreach (var product in _data.Products)
                {
                    // AlternateRowBg is turned into a color through Color.FromHex, while the other
                    // ReportStyles values are passed to Background as they are.
                    var bgColor = isAlternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.White;
                    // The lambda captures the foreach variable, which C# binds fresh on each
                    // iteration, so each row shows its own product.
                    column.Item().Background(bgColor).PaddingVertical(3).Row(row =>
                    {
                        row.RelativeItem(2).Text(product.Sku).FontSize(10);
                        // A null platform prints as an empty cell, so the column is kept.
                        row.ConstantItem(48).Text(product.Platform ?? "").FontSize(10);
                        row.ConstantItem(36).AlignRight().Text(product.OrderCount.ToString()).FontSize(10);
                        row.ConstantItem(36).AlignRight().Text(product.RefundOrderCount.ToString()).FontSize(10);
                        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(product.GrossSales, true)).FontSize(10);
                        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(product.ReferralFees, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(product.FulfillmentFees, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(52).AlignRight().Text(ReportStyles.FormatCurrency(product.AdvertisingFees, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(48).AlignRight().Text(ReportStyles.FormatCurrency(product.OtherFees, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(58).AlignRight().Text(ReportStyles.FormatCurrency(product.TotalFees, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(product.Refunds, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        // The percentage values are printed as stored, with no scaling and one
                        // decimal under the current culture: 12.345 becomes "12.3%".
                        row.ConstantItem(40).AlignRight().Text($"{product.RefundRate:F1}%").FontSize(10);
                        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(product.NetProfit, true)).FontSize(10).Bold()
                            .FontColor(product.NetProfit >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
                        // Unlike net profit, a non-negative margin uses PrimaryColor rather than
                        // SecondaryColor.
                        row.ConstantItem(40).AlignRight().Text($"{product.MarginPercent:F1}%").FontSize(10).FontColor(product.MarginPercent >= 0 ? ReportStyles.PrimaryColor : ReportStyles.NegativeColor);
                        row.ConstantItem(40).AlignRight().Text($"{product.RevenueShare:F1}%").FontSize(10);
                    });
                    isAlternate = !isAlternate;
                }
            });
        }

        private void ComposeTotalsRow(IContainer container)
        {
            // The whole totals row is optional; with no Total, nothing is drawn.
            if (_data.Total == null) return;
            var total = _data.Total;

            container.Background(ReportStyles.HeaderBackground).PaddingVertical(4).Row(row =>
            {
                row.RelativeItem(2).PaddingLeft(6).Text("TOTAL").FontSize(10).Bold();
                // This empty cell holds the Platform column's 48 points, so the numbers below line
                // up with the table.
                row.ConstantItem(48).Text("").FontSize(10);
                row.ConstantItem(36).AlignRight().Text(total.OrderCount.ToString()).FontSize(10).Bold();
                row.ConstantItem(36).AlignRight().Text(total.RefundOrderCount.ToString()).FontSize(10).Bold();
                row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(total.GrossSales, true)).FontSize(10).Bold();
                row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(total.ReferralFees, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(total.FulfillmentFees, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(52).AlignRight().Text(ReportStyles.FormatCurrency(total.AdvertisingFees, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(48).AlignRight().Text(ReportStyles.FormatCurrency(total.OtherFees, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(58).AlignRight().Text(ReportStyles.FormatCurrency(total.TotalFees, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(total.Refunds, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(40).AlignRight().Text($"{total.RefundRate:F1}%").FontSize(10).Bold();
                row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(total.NetProfit, true)).FontSize(10).Bold()
                    .FontColor(total.NetProfit >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
                // The total margin is drawn in PrimaryColor whatever its sign, unlike the
                // per-product margin.
                row.ConstantItem(40).AlignRight().Text($"{total.MarginPercent:F1}%").FontSize(10).Bold().FontColor(ReportStyles.PrimaryColor);
                // Revenue share is written as a literal 100.0% instead of being read from the
                // total.
                row.ConstantItem(40).AlignRight().Text("100.0%").FontSize(10).Bold();
            });
        }

        private void ComposeLegend(IContainer container)
        {
            // The three spans flow into one paragraph of fixed text. It describes the formulas but
            // computes nothing: gross 1000, fees 300 and refunds 50 would give a net of 650 and a
            // margin of 65%.
            container.PaddingTop(4).Text(t =>
            {
                t.Span("Net Profit = Gross Sales - Total Fees - Refunds. ").FontSize(9).FontColor(ReportStyles.TextSecondary);
                t.Span("Margin = Net Profit / Gross Sales. ").FontSize(9).FontColor(ReportStyles.TextSecondary);
                t.Span("Rev Share = product's share of total revenue.").FontSize(9).FontColor(ReportStyles.TextSecondary);
            });
        }
    }
}
