using System;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Base class for QuestPDF report documents. Provides common page layout, header, footer, and styling.
/// </summary>
public abstract class BaseReportDocument : IReportDocument
{
    /// <summary>Document title rendered in the page header.</summary>
    public abstract string Title { get; }

    /// <summary>Optional subtitle or date-range label below the title.</summary>
    public abstract string Subtitle { get; }

    /// <summary>Company name printed at the top-left of each page.</summary>
    protected string CompanyName { get; }

    /// <summary>Date/time the report was generated.</summary>
    protected DateTime GeneratedAt { get; } = DateTime.Now;

    /// <summary>Current page scale factor (1.0 = original size, less than 1.0 = compressed).</summary>
    protected float Scale { get; private set; } = 1f;

    /// <summary>Scaling mode used for the current print configuration.</summary>
    protected PrintScalingMode ScalingMode { get; private set; } = PrintScalingMode.NoScaling;

    /// <summary>
    /// When companyName is null, empty or only whitespace, the header, footer and PDF metadata fall
    /// back to a fixed name instead of printing a blank.
    /// </summary>
    protected BaseReportDocument(string? companyName = null)
    {
        CompanyName = string.IsNullOrWhiteSpace(companyName) ? "ValsaLin" : companyName;
    }

    /// <summary>
    /// Applies scaling information to this document before generating PDF or layout.
    /// Must be called before <see cref="Compose"/> or <see cref="GetLayoutInfo"/>.
    /// </summary>
    public void ConfigureScaling(ScalingResult scalingResult, int? columnGroupIndex = null)
    {
        Scale = scalingResult.Scale;
        ScalingMode = scalingResult.Mode;
        ColumnGroupIndex = columnGroupIndex;
        // ColumnGroupCount is taken from TotalPageSets even when no group index is given, so it
        // can be non-null while ColumnGroupIndex is null.
        ColumnGroupCount = scalingResult.TotalPageSets;

        // A group index that is null, past the end of ColumnGroups, or used when ColumnGroups is
        // null clears the label and column range, so the whole width renders as one page. A
        // negative index is not caught here, and the list indexer throws on it.
        if (columnGroupIndex.HasValue && scalingResult.ColumnGroups != null
            && columnGroupIndex.Value < scalingResult.ColumnGroups.Count)
        {
            var cg = scalingResult.ColumnGroups[columnGroupIndex.Value];
            ContinuationLabel = cg.ContinuationLabel;
            ColumnStartIndex = cg.StartIndex;
            ColumnEndIndex = cg.EndIndex;
        }
        else
        {
            ContinuationLabel = null;
            ColumnStartIndex = null;
            ColumnEndIndex = null;
        }
    }

    /// <summary>
    /// Which column group this document is rendering (0-based). Null for non-column-break documents.
    /// </summary>
    protected int? ColumnGroupIndex { get; private set; }

    /// <summary>
    /// Total number of column groups. Null for non-column-break documents.
    /// </summary>
    protected int? ColumnGroupCount { get; private set; }

    /// <summary>
    /// Continuation text to show in the page header when this is a secondary page
    /// (e.g. "Columns 9–22"). Null for the first page.
    /// </summary>
    protected string? ContinuationLabel { get; private set; }

    /// <summary>Index of the first data column in this page (0-based, inclusive).</summary>
    protected int? ColumnStartIndex { get; private set; }

    /// <summary>Index of the last data column in this page (0-based, inclusive).</summary>
    protected int? ColumnEndIndex { get; private set; }

    /// <summary>Configured paper size for the page layout.</summary>
    protected PaperSize? ConfiguredPaperSize { get; private set; }

    /// <summary>Configured page orientation for the page layout.</summary>
    protected PageOrientation? ConfiguredOrientation { get; private set; }

    /// <summary>Configured margin preset for the page layout.</summary>
    protected PageMargins? ConfiguredMargins { get; private set; }

    /// <summary>
    /// Applies page layout settings (paper size, orientation, margins).
    /// Must be called before <see cref="Compose"/> or <see cref="GetLayoutInfo"/>.
    /// </summary>
    public void ConfigurePageLayout(PaperSize paperSize, PageOrientation orientation, PageMargins margins)
    {
        ConfiguredPaperSize = paperSize;
        ConfiguredOrientation = orientation;
        ConfiguredMargins = margins;
    }

    /// <summary>Scale a base size by the current scale factor.</summary>
    protected float ScaledSize(float baseSize) => MathF.Max(baseSize * Scale, 2f);

    /// <summary>Scale a base font size by the current scale factor (clamped to minimum for readability).</summary>
    protected float ScaledFontSize(float baseSize) => MathF.Max(baseSize * Scale, ScalingMode == PrintScalingMode.NoScaling ? 7f : 2f);

    /// <summary>
    /// Returns layout metrics for this report. Returns null by default (use estimation).
    /// Override in subclasses to provide precise layout data.
    /// </summary>
    public virtual ReportLayoutInfo? GetLayoutInfo() => null;

    /// <summary>
    /// Configures page setup, margins, header, and footer.
    /// </summary>
    public virtual void Compose(IDocumentContainer container)
    {
        container.Page(page =>
        {
            ConfigurePageSize(page);
            var margin = GetMarginPoints();
            page.Margin(margin);
            // Text without its own style gets 10 points run through ScaledFontSize, so the
            // no-scaling 7-point floor does not cut in. Header and footer sizes set with a literal
            // FontSize are not scaled.
            page.DefaultTextStyle(x => x.FontSize(ScaledFontSize(10)).FontColor(ReportStyles.TextPrimary));

            page.Header().Element(ComposeHeader);
            page.Content().Element(ComposeContent);
            page.Footer().Element(ComposeFooter);
        });
    }

    /// <summary>
    /// Composes a single page with the given continuation label.
    /// Used by column-break rendering to produce one page per column group.
    /// </summary>
    protected void ComposeSinglePage(IDocumentContainer container, string? continuationLabel)
    {
        // The label is swapped in only for this page and restored in finally, so a throw while
        // composing cannot leave a later page or Compose call showing this page's continuation
        // text.
        var originalContinuation = ContinuationLabel;
        ContinuationLabel = continuationLabel;
        try
        {
            // This page setup repeats Compose; keep the two in step, or column-break pages will
            // differ in size, margins or default text style from normal output.
            container.Page(page =>
            {
                ConfigurePageSize(page);
                var margin = GetMarginPoints();
                page.Margin(margin);
                page.DefaultTextStyle(x => x.FontSize(ScaledFontSize(10)).FontColor(ReportStyles.TextPrimary));

                page.Header().Element(ComposeHeader);
                page.Content().Element(ComposeContent);
                page.Footer().Element(ComposeFooter);
            });
        }
        finally
        {
            ContinuationLabel = originalContinuation;
        }
    }

    private void ConfigurePageSize(PageDescriptor page)
    {
        // Until ConfigurePageLayout runs, pages use the subclass's DefaultOrientation and Letter
        // paper.
        var orientation = ConfiguredOrientation ?? DefaultOrientation;
        var paperSize = ConfiguredPaperSize ?? PaperSize.Letter;

        // Any paper size not listed here, Letter included, maps to Letter.
        PageSize pageSize = paperSize switch
        {
            PaperSize.Legal => PageSizes.Legal,
            PaperSize.A4 => PageSizes.A4,
            PaperSize.A3 => PageSizes.A3,
            _ => PageSizes.Letter
        };

        // Landscape swaps width and height of the chosen size, so margins and content width follow
        // the rotated page.
        if (orientation == PageOrientation.Landscape)
            page.Size(pageSize.Landscape());
        else
            page.Size(pageSize);
    }

    private float GetMarginPoints()
    {
        // QuestPDF measures margins in points at 72 per inch. When no preset has been configured,
        // or the value is not listed, the margin is 36 points, the same as Narrow.
        return ConfiguredMargins switch
        {
            PageMargins.Normal => 72f,   // 1 inch
            PageMargins.Narrow => 36f,   // 0.5 inch
            PageMargins.Wide => 108f,    // 1.5 inch
            PageMargins.None => 0f,
            _ => 36f
        };
    }

    /// <summary>Default orientation. Override in subclasses for landscape reports.</summary>
    public virtual PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// Standard header: company name + title + date range.
    /// </summary>
    protected virtual void ComposeHeader(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem(1).Text(CompanyName)
                    .FontSize(9).FontColor(ReportStyles.TextSecondary);
                row.RelativeItem(1).AlignRight()
                    .Text($"Generated: {GeneratedAt:g}")
                    .FontSize(9).FontColor(ReportStyles.TextSecondary);
            });

            // This empty padded item only adds 4 points of vertical space between the top row and
            // the title.
            column.Item().PaddingVertical(4);
            ReportStyles.Title(column.Item().AlignCenter().Text(Title));

            if (!string.IsNullOrEmpty(Subtitle))
            {
                ReportStyles.Subtitle(column.Item().AlignCenter().PaddingTop(2).Text(Subtitle));
            }

            // The continuation label appears only on column-group pages that have one. An empty
            // string is treated like null.
            if (!string.IsNullOrEmpty(ContinuationLabel))
            {
                column.Item().AlignCenter().PaddingTop(2).Text(ContinuationLabel)
                    .FontSize(9).FontColor(ReportStyles.TextSecondary).Italic();
            }

            // The rule under the header and the 12-point gap after it belong to the header area,
            // so every page repeats them.
            column.Item().PaddingTop(8).BorderBottom(1).BorderColor(ReportStyles.BorderColor);
            column.Item().PaddingBottom(12);
        });
    }

    /// <summary>
    /// Standard footer: page number + company label.
    /// </summary>
    protected virtual void ComposeFooter(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().BorderTop(1).BorderColor(ReportStyles.BorderColor);
            column.Item().PaddingTop(4).Row(row =>
            {
                row.RelativeItem(1).Text(text =>
                {
                    text.Span("Page ").FontSize(8).FontColor(ReportStyles.TextSecondary);
                    // QuestPDF fills in the page number and total page count at render time, so
                    // the footer stays right however many pages the content spills onto.
                    text.CurrentPageNumber().FontSize(8).FontColor(ReportStyles.TextSecondary);
                    text.Span(" of ").FontSize(8).FontColor(ReportStyles.TextSecondary);
                    text.TotalPages().FontSize(8).FontColor(ReportStyles.TextSecondary);
                });
                row.RelativeItem(1).AlignCenter()
                    .Text(CompanyName).FontSize(8).FontColor(ReportStyles.TextSecondary);
                row.RelativeItem(1).AlignRight()
                    .Text(Title).FontSize(8).FontColor(ReportStyles.TextSecondary);
            });
        });
    }

    /// <summary>
    /// Subclasses must override this to provide main page content.
    /// </summary>
    protected abstract void ComposeContent(IContainer container);

    /// <summary>Generate PDF bytes.</summary>
    public byte[] GeneratePdf() => Document.Create(Compose).GeneratePdf();

    /// <summary>Generate PDF to a file path.</summary>
    public void GeneratePdf(string filePath) => Document.Create(Compose).GeneratePdf(filePath);

    /// <summary>Document metadata.</summary>
    public DocumentMetadata GetMetadata() => new()
    {
        Title = Title,
        Author = CompanyName,
        Subject = Subtitle,
        Creator = $"{CompanyName} Desktop",
        Producer = "QuestPDF",
        CreationDate = GeneratedAt
    };
}
