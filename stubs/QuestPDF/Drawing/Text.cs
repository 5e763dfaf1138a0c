// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using System.Globalization;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing;

internal enum SpanKind { Plain, PageNumber, TotalPages }

internal sealed class TextSpan
{
    public SpanKind Kind { get; }
    public string Text { get; }
    public TextStyle Style { get; set; } = TextStyle.Default;

    public TextSpan(SpanKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }
}

/// <summary>A run of text in one font and colour, placed at X within its line.</summary>
internal sealed record TextRun(string Text, XFont Font, Color Color, float X, SpanKind Kind);

internal sealed record TextLine(IReadOnlyList<TextRun> Runs, float Width, float Height, float Ascent);

/// <summary>A paragraph: spans broken into lines at spaces to fit the width.</summary>
internal sealed class TextElement : Element
{
    public List<TextSpan> Spans { get; } = new();

    public override Slice? Layout(LayoutContext context, float width, float height, bool force) =>
        new TextLinesElement(BreakLines(context, width)).Layout(context, width, height, force);

    private List<TextLine> BreakLines(LayoutContext context, float width)
    {
        var lines = new List<TextLine>();
        var runs = new List<TextRun>();
        float x = 0;
        XFont? lastFont = null;
        var wrapped = false;

        void EndLine()
        {
            // Trailing spaces neither count toward the width nor get drawn.
            while (runs.Count > 0 && string.IsNullOrWhiteSpace(runs[^1].Text) && runs[^1].Kind == SpanKind.Plain)
                runs.RemoveAt(runs.Count - 1);
            var font = runs.Count > 0 ? runs.MaxBy(r => r.Font.Size)!.Font : lastFont ?? context.Fonts.Get(TextStyle.Default.Over(context.DefaultStyle));
            var lineWidth = runs.Count > 0 ? runs[^1].X + context.Measure(runs[^1].Text, runs[^1].Font) : 0;
            lines.Add(new TextLine(runs.ToList(), lineWidth, (float)font.GetHeight(), FontCache.Ascent(font)));
            runs.Clear();
            x = 0;
        }

        void Add(string text, XFont font, Color color, SpanKind kind)
        {
            var w = context.Measure(text, font);
            var isSpace = string.IsNullOrWhiteSpace(text);
            if (isSpace && runs.Count == 0 && wrapped) return; // no leading space on a wrapped line
            if (!isSpace && x + w > width + 0.01f && runs.Count > 0)
            {
                EndLine();
                wrapped = true;
            }
            if (!isSpace && w > width + 0.01f && runs.Count == 0 && text.Length > 1)
            {
                // A word wider than the whole line is cut where it fills the line.
                var cut = 1;
                while (cut < text.Length && context.Measure(text[..(cut + 1)], font) <= width) cut++;
                runs.Add(new TextRun(text[..cut], font, color, x, kind));
                EndLine();
                wrapped = true;
                Add(text[cut..], font, color, kind);
                return;
            }
            runs.Add(new TextRun(text, font, color, x, kind));
            x += w;
        }

        foreach (var span in Spans)
        {
            var style = span.Style.Over(TextStyle.Default.Over(context.DefaultStyle));
            var font = context.Fonts.Get(style);
            var color = style.Color ?? new Color(0xFF000000);
            lastFont = font;
            switch (span.Kind)
            {
                case SpanKind.PageNumber:
                    Add(context.PageNumber.ToString(CultureInfo.InvariantCulture), font, color, span.Kind);
                    continue;
                case SpanKind.TotalPages:
                    // The count is known only once all pages are laid out; room is kept for three digits.
                    Add("999", font, color, span.Kind);
                    continue;
            }

            var paragraphs = span.Text.Replace("\r\n", "\n").Split('\n');
            for (var p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0)
                {
                    EndLine();
                    wrapped = false;
                }
                foreach (var token in Tokens(paragraphs[p]))
                    Add(token, font, color, span.Kind);
            }
        }
        EndLine();
        return lines;
    }

    /// <summary>Splits text into words and runs of spaces.</summary>
    private static IEnumerable<string> Tokens(string text)
    {
        var start = 0;
        for (var i = 1; i <= text.Length; i++)
        {
            if (i == text.Length || char.IsWhiteSpace(text[i]) != char.IsWhiteSpace(text[i - 1]))
            {
                yield return text[start..i];
                start = i;
            }
        }
    }
}

/// <summary>Lines already broken; splits between lines.</summary>
internal sealed class TextLinesElement : Element
{
    private readonly List<TextLine> _lines;

    public TextLinesElement(List<TextLine> lines) => _lines = lines;

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        float used = 0;
        var count = 0;
        while (count < _lines.Count && (used + _lines[count].Height <= height + 0.01f || (force && count == 0)))
            used += _lines[count++].Height;
        if (count == 0) return null;

        var placed = _lines.GetRange(0, count);
        var rest = count < _lines.Count ? new TextLinesElement(_lines.GetRange(count, _lines.Count - count)) : null;
        return new Slice(Math.Min(width, placed.Max(l => l.Width)), used, (c, x, y, _, _) =>
        {
            var top = y;
            foreach (var line in placed)
            {
                foreach (var run in line.Runs)
                {
                    // The page count replaces the three-digit "999" only here, at draw time, so a
                    // count of other length is drawn into the width laid out for "999" and can
                    // overlap or leave a gap before the runs after it on that line. QuestPDF lays
                    // the document out in two passes, so its page count is measured at its real
                    // width.
                    var text = run.Kind == SpanKind.TotalPages ? c.TotalPages.ToString(CultureInfo.InvariantCulture) : run.Text;
                    c.DrawText(text, run.Font, run.Color, x + run.X, top + line.Ascent);
                }
                top += line.Height;
            }
        }, rest);
    }
}
