/*
 * Builds a portrait PDF valuation report for one property by stacking sections into a single
 * column: property details, a three-figure value summary, an optional value trend chart, an
 * optional sources table, an optional history table and a closing disclaimer. Every section reads
 * the same PropertyValuationReportData, which the constructor stores in _data. The trend chart is
 * drawn with SkiaSharp onto an off-screen surface and encoded as PNG bytes, which QuestPDF places
 * as an image sized to the space the layout gives it.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class PropertyValuationReportDocument : BaseReportDocument
{
    private readonly PropertyValuationReportData _data;

    public override string Title => "Property Valuation Report";

    /// <summary>
    /// With no address, the subtitle falls back to the account name; otherwise City, State and Zip
    /// are inserted as they are, without the trimming that the City/State detail row applies.
    /// </summary>
    public override string Subtitle => string.IsNullOrEmpty(_data.Address) ? _data.AccountName : $"{_data.Address}, {_data.City}, {_data.State} {_data.Zip}";

    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    public PropertyValuationReportDocument(PropertyValuationReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts a 12-unit vertical gap between consecutive sections.
            column.Spacing(12);

            column.Item().Element(ComposePropertyDetails);

            column.Item().Element(ComposeValueSummary);

            // A trend line needs at least two points, so the chart is left out for zero or one
            // history entries.
            if (_data.History.Count >= 2)
            {
                column.Item().Element(ComposeValueChart);
            }

            if (_data.Sources.Count > 0)
            {
                column.Item().Element(ComposeValuationSources);
            }

            // The history table appears even for a single entry, which is enough for a table but
            // not for the chart.
            if (_data.History.Count > 0)
            {
                column.Item().Element(ComposeValuationHistory);
            }

            // The disclaimer is always the last section and gets 12 units of extra space above it.
            column.Item().PaddingTop(12).Element(ComposeDisclaimer);
        });
    }

    private void ComposePropertyDetails(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("PROPERTY DETAILS")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // The row has two equal-width columns with a fixed 20-unit gutter between them. Each
            // side lists only the fields that have values, so the two columns can end up with
            // different heights.
            col.Item().PaddingTop(8).Row(row =>
            {
                row.RelativeItem(1).Column(left =>
                {
                    if (!string.IsNullOrEmpty(_data.PropertyType))
                    {
                        ComposeDetailRow(left, "Property Type", FormatPropertyType(_data.PropertyType));
                    }
                    if (!string.IsNullOrEmpty(_data.Address))
                    {
                        ComposeDetailRow(left, "Address", _data.Address);
                    }
                    if (!string.IsNullOrEmpty(_data.City) || !string.IsNullOrEmpty(_data.State))
                    {
                        // Trim removes spaces and commas from both ends only. City "Austin" with
                        // empty State and Zip gives "Austin,  ", which becomes "Austin". Empty
                        // City with "TX 78701" gives ", TX 78701", which becomes "TX 78701".
                        ComposeDetailRow(left, "City/State", $"{_data.City}, {_data.State} {_data.Zip}".Trim(' ', ','));
                    }
                    if (_data.YearBuilt.HasValue)
                    {
                        ComposeDetailRow(left, "Year Built", _data.YearBuilt.Value.ToString());
                    }
                });

                row.ConstantItem(20);

                row.RelativeItem(1).Column(right =>
                {
                    if (_data.Bedrooms.HasValue)
                    {
                        ComposeDetailRow(right, "Bedrooms", _data.Bedrooms.Value.ToString());
                    }
                    if (_data.Bathrooms.HasValue)
                    {
                        // F1 always shows one decimal place, so 2 prints as "2.0" and 2.5 prints
                        // as "2.5".
                        ComposeDetailRow(right, "Bathrooms", _data.Bathrooms.Value.ToString("F1"));
                    }
                    if (_data.SquareFeet.HasValue)
                    {
                        // N0 adds group separators and drops decimals, so 1850 prints as "1,850"
                        // under the current culture.
                        ComposeDetailRow(right, "Square Feet", _data.SquareFeet.Value.ToString("N0"));
                    }
                    if (_data.LotSizeAcres.HasValue)
                    {
                        ComposeDetailRow(right, "Lot Size", $"{_data.LotSizeAcres.Value:F2} acres");
                    }
                });
            });

            col.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor);
        });
    }

    /// <summary>
    /// The fixed 90-unit label cell lines up the values across all detail rows, and the value cell
    /// takes the remaining width.
    /// </summary>
    private static void ComposeDetailRow(ColumnDescriptor column, string label, string value)
    {
        column.Item().PaddingVertical(2).Row(row =>
        {
            row.ConstantItem(90).Text(label).FontSize(9).FontColor(ReportStyles.TextSecondary);
            row.RelativeItem().Text(value).FontSize(10).FontColor(ReportStyles.TextPrimary);
        });
    }

    /// <summary>
    /// Shows estimated value, purchase price and appreciation as three equal-width columns on a
    /// shaded band.
    /// </summary>
    private void ComposeValueSummary(IContainer container)
    {
        container.Background(ReportStyles.HeaderBackground).Padding(12).Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Estimated Value").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.ConsensusValue, true)).FontSize(14).Bold()
                    .FontColor(ReportStyles.PrimaryColor);
                if (!string.IsNullOrEmpty(_data.LastUpdated))
                {
                    col.Item().Text($"Updated: {_data.LastUpdated}").FontSize(8).FontColor(ReportStyles.TextSecondary);
                }
            });

            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Purchase Price").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.PurchasePrice, true)).FontSize(14).Bold()
                    .FontColor(ReportStyles.PrimaryColor);
                if (_data.PurchaseDate.HasValue)
                {
                    col.Item().Text($"Purchased: {_data.PurchaseDate.Value:MMM d, yyyy}").FontSize(8)
                        .FontColor(ReportStyles.TextSecondary);
                }
            });

            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Appreciation").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Zero appreciation counts as non-negative, so it gets SecondaryColor and a "+"
                // prefix.
                var appreciationColor = _data.Appreciation >= 0
                    ? ReportStyles.SecondaryColor
                    : ReportStyles.NegativeColor;
                // The explicit sign goes only on the percentage line. For a negative value the
                // minus comes from number formatting, so 4.56 shows "+4.6%" and -3.2 shows
                // "-3.2%".
                var sign = _data.Appreciation >= 0 ? "+" : "";
                col.Item().Text(ReportStyles.FormatCurrency(_data.Appreciation, true)).FontSize(14).Bold()
                    .FontColor(appreciationColor);
                col.Item().Text($"{sign}{_data.AppreciationPercent:F1}%").FontSize(9).FontColor(appreciationColor);
            });
        });
    }

    private void ComposeValueChart(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("VALUE TREND")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // The height is fixed at 180 and the width comes from the column. QuestPDF passes the
            // resolved size to the callback, and the int casts drop any fractional part.
            col.Item().PaddingTop(8).Height(180)
                .Image(size => RenderValueTrendChart((int)size.Width, (int)size.Height));

            col.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor);
        });
    }

    /// <summary>
    /// Draws a line chart of consensus value over time, with gridlines, axis labels, an optional
    /// dashed purchase-price line and a dot per valuation. It returns the result as PNG bytes. With
    /// fewer than two entries it returns a blank white image.
    /// </summary>
    private byte[]? RenderValueTrendChart(int width, int height)
    {
        // The surface has twice as many pixels in each direction and the canvas is scaled by 2.
        // All drawing below then uses layout units while the PNG keeps double resolution, so
        // 500×180 becomes a 1000×360 bitmap.
        var scale = 2;
        var actualWidth = width * scale;
        var actualHeight = height * scale;

        using var surface = SKSurface.Create(new SKImageInfo(actualWidth, actualHeight));
        var canvas = surface.Canvas;
        canvas.Scale(scale);
        canvas.Clear(SKColors.White);

        // Sorting by date ascending keeps x increasing along the path, so the line runs left to
        // right whatever order the history list is in.
        var history = _data.History.OrderBy(hv => hv.ValuationDate).ToList();
        if (history.Count < 2)
        {
            return EncodeToBytes(surface);
        }

        // rightMargin and bottomMargin are absolute coordinates, not widths. For 500×180 the plot
        // spans x 70–480 and y 15–150, giving chartWidth 410 and chartHeight 135.
        var leftMargin = 70f;
        var rightMargin = width - 20f;
        var topMargin = 15f;
        var bottomMargin = height - 30f;
        var chartWidth = rightMargin - leftMargin;
        var chartHeight = bottomMargin - topMargin;

        var minValue = history.Min(hv => hv.ConsensusValue);
        var maxValue = history.Max(hv => hv.ConsensusValue);

        // Include purchase price in range if available
        if (_data.PurchasePrice > 0)
        {
            // Widening the range to include the purchase price keeps the dashed reference line
            // inside the plot.
            minValue = Math.Min(minValue, _data.PurchasePrice);
            maxValue = Math.Max(maxValue, _data.PurchasePrice);
        }

        var valueRange = maxValue - minValue;
        // When all values are equal, 10% of the value is used as the range so that padding opens a
        // band around the line. For a flat 300,000 the range becomes 30,000, and after padding the
        // axis runs 297,000 to 303,000.
        if (valueRange == 0)
        {
            valueRange = (maxValue * 0.1m);
        }

        // Add padding
        minValue -= valueRange * 0.1m;
        maxValue += valueRange * 0.1m;
        // The range is recomputed after adding 10% padding on each side. A range of 200,000 to
        // 300,000 becomes 190,000 to 310,000, with a range of 120,000.
        valueRange = maxValue - minValue;

        var startDate = history.First().ValuationDate.ToDateTime(TimeOnly.MinValue);
        var endDate = history.Last().ValuationDate.ToDateTime(TimeOnly.MinValue);
        var totalDays = (endDate - startDate).TotalDays;
        // If every entry shares one date, the span is forced to 1 day to avoid dividing by zero,
        // and all points land on the left edge.
        if (totalDays <= 0) totalDays = 1;

        using var paint = new SKPaint { Color = SKColor.Parse("#e0e0e0"), StrokeWidth = 0.5f, IsAntialias = true, Style = SKPaintStyle.Stroke };
        using var font = new SKFont(SKTypeface.Default, 8);
        using var textPaint = new SKPaint { Color = SKColor.Parse(ReportStyles.TextSecondary), IsAntialias = true };

        // Y-axis gridlines
        for (var i = 0; i <= 5; i++)
        {
            // Six gridlines (i = 0 to 5) run top to bottom, labelled from maxValue down to
            // minValue in steps of one fifth of the range.
            var y = topMargin + (chartHeight * i / 5);
            canvas.DrawLine(leftMargin, y, rightMargin, y, paint);
            var val = maxValue - (valueRange * i / 5);
            // Labels are abbreviated by magnitude: 1,340,000 shows "$1.3M", 310,000 shows "$310K"
            // and 950 shows "$950".
            var label = val >= 1000000 ? $"${val / 1000000m:F1}M" : val >= 1000 ? $"${val / 1000m:F0}K" : $"${val:F0}";
            var labelWidth = font.MeasureText(label);
            // Labels are right-aligned 5 units left of the axis, and the +3 moves the baseline
            // down so the text sits on its gridline.
            canvas.DrawText(label, leftMargin - 5 - labelWidth, y + 3, font, textPaint);
        }

        // X-axis date labels
        var labelInterval = Math.Max(1, history.Count / Math.Min(history.Count, 6));
        for (var i = 0; i < history.Count; i += labelInterval)
        {
            var date = history[i].ValuationDate.ToDateTime(TimeOnly.MinValue);
            // x is proportional to days elapsed, not to the index, so uneven gaps between
            // valuations show as uneven spacing. Each labelled date also gets a vertical gridline.
            var x = leftMargin + (float)((date - startDate).TotalDays / totalDays * chartWidth);
            var label = history[i].ValuationDate.ToString("MMM yy");
            var labelWidth = font.MeasureText(label);
            canvas.DrawText(label, x - labelWidth / 2, bottomMargin + 15, font, textPaint);
            canvas.DrawLine(x, topMargin, x, bottomMargin, paint);
        }

        // Purchase price reference line
        if (_data.PurchasePrice > 0 && valueRange > 0)
        {
            // Uses the same linear mapping as the points: maxValue maps to topMargin and minValue
            // maps to bottomMargin. Decimals are converted to double for the float geometry.
            var purchaseY = topMargin + (float)((double)(maxValue - _data.PurchasePrice) / (double)valueRange * chartHeight);
            using var refPaint = new SKPaint
            {
                Color = SKColor.Parse(ReportStyles.TextSecondary),
                StrokeWidth = 1f,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                PathEffect = SKPathEffect.CreateDash(new[] { 6f, 4f }, 0)
            };
            // The dash pattern is 6 units drawn and 4 units skipped.
            canvas.DrawLine(leftMargin, purchaseY, rightMargin, purchaseY, refPaint);

            using var refLabelFont = new SKFont(SKTypeface.Default, 7);
            using var refLabelPaint = new SKPaint { Color = SKColor.Parse(ReportStyles.TextSecondary), IsAntialias = true };
            var refLabel = "Purchase Price";
            var refLabelWidth = refLabelFont.MeasureText(refLabel);
            // The caption sits right-aligned at the end of the dashed line, 3 units above it.
            canvas.DrawText(refLabel, rightMargin - 2 - refLabelWidth, purchaseY - 3, refLabelFont, refLabelPaint);
        }

        // Valuation trend line
        using var linePaint = new SKPaint { Color = SKColor.Parse(ReportStyles.PrimaryColor), StrokeWidth = 2, IsAntialias = true, Style = SKPaintStyle.Stroke };
        using var pointPaint = new SKPaint { Color = SKColor.Parse(ReportStyles.PrimaryColor), IsAntialias = true, Style = SKPaintStyle.Fill };
        using var path = new SKPath();

        // Points are collected so the dots can be drawn after the whole path, which places them on
        // top of the line.
        var points = new List<SKPoint>();
        for (var i = 0; i < history.Count; i++)
        {
            var date = history[i].ValuationDate.ToDateTime(TimeOnly.MinValue);
            var x = leftMargin + (float)((date - startDate).TotalDays / totalDays * chartWidth);
            var y = topMargin + (float)((double)(maxValue - history[i].ConsensusValue) / (double)valueRange * chartHeight);
            points.Add(new SKPoint(x, y));

            // The first point starts the path, and each later point extends it with a straight
            // segment.
            if (i == 0)
                path.MoveTo(x, y);
            else
                path.LineTo(x, y);
        }

        canvas.DrawPath(path, linePaint);

        foreach (var point in points)
        {
            canvas.DrawCircle(point, 3.5f, pointPaint);
        }

        // Draw axis lines
        using var axisPaint = new SKPaint { Color = SKColor.Parse(ReportStyles.BorderColor), StrokeWidth = 1, IsAntialias = true, Style = SKPaintStyle.Stroke };
        // The axes are drawn last, so they sit over the gridlines at the left and bottom edges of
        // the plot.
        canvas.DrawLine(leftMargin, topMargin, leftMargin, bottomMargin, axisPaint);
        canvas.DrawLine(leftMargin, bottomMargin, rightMargin, bottomMargin, axisPaint);

        return EncodeToBytes(surface);
    }

    /// <summary>
    /// Snapshots everything drawn so far and returns it as PNG bytes for QuestPDF's image callback.
    /// </summary>
    private static byte[]? EncodeToBytes(SKSurface surface)
    {
        using var img = surface.Snapshot();
        using var data = img.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    private void ComposeValuationSources(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.RelativeItem().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("VALUATION SOURCES").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

                // The confidence badge is a fixed 120-unit cell beside the header and appears only
                // when Confidence is non-empty.
                if (!string.IsNullOrEmpty(_data.Confidence))
                {
                    row.ConstantItem(120).Background(ReportStyles.SectionHeaderBg).Padding(6)
                        .AlignRight().Text($"Confidence: {_data.Confidence}").FontSize(9)
                        .FontColor(ReportStyles.PrimaryColor);
                }
            });

            // The header cells use the same widths as the data rows below (relative 2, 100, 110),
            // so the columns line up.
            col.Item().PaddingTop(4).PaddingHorizontal(6).Row(row =>
            {
                row.RelativeItem(2).Text("Source").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text("Estimated Value").FontSize(9).Bold()
                    .FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(110).AlignRight().Text("Retrieved").FontSize(9).Bold()
                    .FontColor(ReportStyles.TextSecondary);
            });

            for (var i = 0; i < _data.Sources.Count; i++)
            {
                var source = _data.Sources[i];
                // Rows alternate background: the first row is white and every odd index uses
                // AlternateRowBg.
                var rowBg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();

                col.Item().Background(rowBg).PaddingVertical(3).PaddingHorizontal(6).Row(row =>
                {
                    row.RelativeItem(2).Text(source.SourceName).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(source.EstimatedValue, true))
                        .FontSize(10);
                    // The time is shown in 12-hour form with AM/PM, using the current culture's
                    // month names.
                    row.ConstantItem(110).AlignRight().Text(source.RetrievedAt.ToString("MMM d, yyyy h:mm tt")).FontSize(9)
                        .FontColor(ReportStyles.TextSecondary);
                });
            }

            col.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor);
        });
    }

    private void ComposeValuationHistory(IContainer container)
    {
        container.Column(col =>
        {
            col.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("VALUATION HISTORY")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            col.Item().PaddingTop(4).PaddingHorizontal(6).Row(row =>
            {
                row.ConstantItem(80).Text("Date").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text("Value").FontSize(9).Bold()
                    .FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(80).AlignCenter().Text("Method").FontSize(9).Bold()
                    .FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(70).AlignCenter().Text("Confidence").FontSize(9).Bold()
                    .FontColor(ReportStyles.TextSecondary);
                row.RelativeItem().Text("Notes").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // The table lists the newest valuation first, the opposite of the chart's ascending
            // order.
            var history = _data.History.OrderByDescending(h => h.ValuationDate).ToList();
            for (var i = 0; i < history.Count; i++)
            {
                var item = history[i];
                var rowBg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();

                col.Item().Background(rowBg).PaddingVertical(3).PaddingHorizontal(6).Row(row =>
                {
                    row.ConstantItem(80).Text(item.ValuationDate.ToString("MMM d, yyyy")).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(item.ConsensusValue, true)).FontSize(10);
                    row.ConstantItem(80).AlignCenter().Text(item.Method).FontSize(9)
                        .FontColor(ReportStyles.TextSecondary);
                    row.ConstantItem(70).AlignCenter().Text(item.Confidence).FontSize(9)
                        .FontColor(ReportStyles.TextSecondary);
                    // A null note shows as an empty cell.
                    row.RelativeItem().Text(item.Notes ?? "").FontSize(9).FontColor(ReportStyles.TextSecondary);
                });
            }
        });
    }

    private void ComposeDisclaimer(IContainer container)
    {
        container.Background(ReportStyles.AlternateRowBg).Padding(8).Text(
            "Values are AI-generated estimates and may not reflect actual market value. Consult a licensed appraiser for accurate valuations.")
            .FontSize(8).FontColor(ReportStyles.TextSecondary).Italic();
    }

    /// <summary>
    /// Only "SingleFamily" and "MultiFamily" are reworded. Any other value is returned unchanged.
    /// </summary>
    private static string FormatPropertyType(string propertyType)
    {
        return propertyType switch
        {
            "SingleFamily" => "Single Family",
            "MultiFamily" => "Multi-Family",
            _ => propertyType
        };
    }
}
