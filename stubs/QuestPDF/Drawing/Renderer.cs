// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing;

/// <summary>What layout needs: text measuring, fonts, the page's default style and number.</summary>
internal sealed class LayoutContext
{
    private readonly XGraphics _measure;

    public LayoutContext(XGraphics measure, FontCache fonts)
    {
        _measure = measure;
        Fonts = fonts;
    }

    public FontCache Fonts { get; }
    public TextStyle DefaultStyle { get; set; } = TextStyle.Default;
    public int PageNumber { get; set; }

    public float Measure(string text, XFont font) =>
        text.Length == 0 ? 0 : (float)_measure.MeasureString(text, font).Width;
}

/// <summary>What drawing needs: the page's graphics and the final page numbers.</summary>
internal sealed class RenderContext
{
    public RenderContext(XGraphics graphics, int pageNumber, int totalPages)
    {
        Graphics = graphics;
        PageNumber = pageNumber;
        TotalPages = totalPages;
    }

    public XGraphics Graphics { get; }
    public int PageNumber { get; }
    public int TotalPages { get; }

    public void FillRectangle(Color color, float x, float y, float width, float height)
    {
        if (color.Alpha == 0 || width <= 0 || height <= 0) return;
        Graphics.DrawRectangle(new XSolidBrush(ToXColor(color)), x, y, width, height);
    }

    public void Line(Color color, float thickness, float x1, float y1, float x2, float y2)
    {
        if (color.Alpha == 0) return;
        Graphics.DrawLine(new XPen(ToXColor(color), thickness), x1, y1, x2, y2);
    }

    public void DrawText(string text, XFont font, Color color, float x, float baseline)
    {
        if (text.Length == 0 || color.Alpha == 0) return;
        Graphics.DrawString(text, font, new XSolidBrush(ToXColor(color)), x, baseline, XStringFormats.BaseLineLeft);
    }

    private static XColor ToXColor(Color color) => XColor.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
}

/// <summary>XFont per size and face, for one document.</summary>
internal sealed class FontCache
{
    /// <summary>The family asked for; <see cref="SystemFontResolver"/> serves any family name.</summary>
    private const string Family = "Arial";

    private readonly Dictionary<(float, bool, bool), XFont> _fonts = new();

    public XFont Get(TextStyle style)
    {
        var key = (style.Size ?? 12f, style.IsBold ?? false, style.IsItalic ?? false);
        if (!_fonts.TryGetValue(key, out var font))
        {
            var fontStyle = (key.Item2 ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (key.Item3 ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            font = new XFont(Family, Math.Max(0.5f, key.Item1), fontStyle);
            _fonts[key] = font;
        }
        return font;
    }

    /// <summary>Distance from the top of a line to its baseline.</summary>
    public static float Ascent(XFont font)
    {
        var metrics = font.Metrics;
        return metrics.UnitsPerEm > 0 ? (float)(font.Size * metrics.Ascent / metrics.UnitsPerEm) : (float)font.Size * 0.8f;
    }
}

/// <summary>Lays page sequences out page by page, then draws every page into a PDF.</summary>
internal static class PdfRenderer
{
    private static readonly object FontSetupLock = new();

    private sealed record LaidPage(PageDescriptor Sequence, Slice? Header, Slice Content, Slice? Footer, float ContentHeight);

    public static void Render(IReadOnlyList<PageDescriptor> sequences, Stream output)
    {
        EnsureFontResolver();

        var fonts = new FontCache();
        var pages = new List<LaidPage>();
        using var measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        var context = new LayoutContext(measure, fonts);

        foreach (var sequence in sequences)
        {
            context.DefaultStyle = sequence.DefaultStyle;
            var size = sequence.PageSize;
            var margin = sequence.MarginPoints;
            var width = Math.Max(1, size.Width - 2 * margin);
            var height = Math.Max(1, size.Height - 2 * margin);

            Element? rest = sequence.ContentSlot ?? new Container();
            while (rest != null)
            {
                context.PageNumber = pages.Count + 1;
                var header = sequence.HeaderSlot?.Fit(context, width, height, true);
                var footer = sequence.FooterSlot?.Fit(context, width, height, true);
                var contentHeight = Math.Max(0, height - (header?.Height ?? 0) - (footer?.Height ?? 0));
                // Header, footer and content are all laid out with force, so an oversized element
                // overflows its page instead of stopping the document, unlike QuestPDF, which
                // throws a layout exception.
                var content = rest.Fit(context, width, contentHeight, true)
                    ?? throw new InvalidOperationException("The page content could not be laid out.");
                pages.Add(new LaidPage(sequence, header, content, footer, contentHeight));

                if (pages.Count > 100_000)
                    throw new InvalidOperationException("The page content makes no progress from page to page.");
                rest = content.Rest;
            }
        }

        using var document = new PdfDocument();
        for (var i = 0; i < pages.Count; i++)
        {
            var laid = pages[i];
            var size = laid.Sequence.PageSize;
            var margin = laid.Sequence.MarginPoints;
            var width = Math.Max(1, size.Width - 2 * margin);

            var page = document.AddPage();
            page.Width = XUnit.FromPoint(size.Width);
            page.Height = XUnit.FromPoint(size.Height);
            using var graphics = XGraphics.FromPdfPage(page);
            var render = new RenderContext(graphics, i + 1, pages.Count);

            var top = margin;
            if (laid.Header != null)
            {
                laid.Header.Draw(render, margin, top, width, laid.Header.Height);
                top += laid.Header.Height;
            }
            laid.Content.Draw(render, margin, top, width, laid.ContentHeight);
            if (laid.Footer != null)
                laid.Footer.Draw(render, margin, size.Height - margin - laid.Footer.Height, width, laid.Footer.Height);
        }
        if (pages.Count == 0)
            document.AddPage();
        document.Save(output, false);
    }

    private static void EnsureFontResolver()
    {
        lock (FontSetupLock)
        {
            // A resolver the program set itself is kept.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new SystemFontResolver();
        }
    }
}
