// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.
//
// The layout engine. Every element answers Layout(width, height): how much of it fits in that
// space (a Slice: its size, how to draw it, and the Rest that goes on the next page), or null
// when nothing fits. "force" asks for at least some progress even when it overflows, so a page
// that starts with an element too big for any page still moves on.

using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Drawing;

internal delegate void DrawAction(RenderContext context, float x, float y, float width, float height);

/// <summary>The placed part of an element.</summary>
internal sealed record Slice(float Width, float Height, DrawAction Draw, Element? Rest);

internal abstract class Element
{
    protected static readonly DrawAction Nothing = (_, _, _, _, _) => { };

    public abstract Slice? Layout(LayoutContext context, float width, float height, bool force);

    /// <summary>Layout, refusing a slice taller than the space unless forced.</summary>
    public Slice? Fit(LayoutContext context, float width, float height, bool force)
    {
        var slice = Layout(context, Math.Max(0, width), Math.Max(0, height), force);
        // When forced, a slice taller than the space is kept and overflows the page, so layout
        // always moves on; QuestPDF instead throws a layout exception when content can never fit
        // on a page.
        if (slice != null && !force && slice.Height > height + 0.01f)
            return null;
        return slice;
    }
}

/// <summary>A slot that takes one element; empty, it takes no space.</summary>
internal class Container : Element, IContainer
{
    public Element? Child { get; private set; }

    /// <summary>The element whose inner slot this is, if any.</summary>
    public Element? Owner { get; init; }

    public T Set<T>(T element) where T : Element
    {
        if (Child != null)
            throw new InvalidOperationException("This container already holds an element; a container takes one.");
        Child = element;
        return element;
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force) =>
        Child == null ? new Slice(0, 0, Nothing, null) : Child.Fit(context, width, height, force);
}

/// <summary>An element around one inner element, whose rest keeps the same wrapper.</summary>
internal abstract class WrapperElement : Element
{
    private Element? _inner;

    /// <summary>The inner slot the fluent call returns.</summary>
    public Container Inner => (Container)(_inner ??= new Container { Owner = this });

    protected Element InnerElement => _inner ??= new Container { Owner = this };

    protected T WithInner<T>(T copy, Element inner) where T : WrapperElement
    {
        copy._inner = inner;
        return copy;
    }
}

internal sealed class PaddingElement : WrapperElement
{
    private readonly float _left, _top, _right, _bottom;

    public PaddingElement(float left, float top, float right, float bottom)
    {
        (_left, _top, _right, _bottom) = (left, top, right, bottom);
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var inner = InnerElement.Fit(context, width - _left - _right, height - _top - _bottom, force);
        if (inner == null) return null;
        return new Slice(
            inner.Width + _left + _right,
            inner.Height + _top + _bottom,
            (c, x, y, w, h) => inner.Draw(c, x + _left, y + _top, Math.Max(0, w - _left - _right), Math.Max(0, h - _top - _bottom)),
            inner.Rest == null ? null : WithInner(new PaddingElement(_left, _top, _right, _bottom), inner.Rest));
    }
}

internal sealed class BackgroundElement : WrapperElement
{
    private readonly Color _color;

    public BackgroundElement(Color color) => _color = color;

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var inner = InnerElement.Fit(context, width, height, force);
        if (inner == null) return null;
        return new Slice(inner.Width, inner.Height, (c, x, y, w, h) =>
            {
                c.FillRectangle(_color, x, y, w, h);
                inner.Draw(c, x, y, w, h);
            },
            inner.Rest == null ? null : WithInner(new BackgroundElement(_color), inner.Rest));
    }
}

/// <summary>Lines along the edges; they take no space.</summary>
internal sealed class BorderElement : WrapperElement
{
    public float Left { get; set; }
    public float Top { get; set; }
    public float Right { get; set; }
    public float Bottom { get; set; }
    public Color Color { get; set; } = new(0xFF000000);

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var inner = InnerElement.Fit(context, width, height, force);
        if (inner == null) return null;
        var rest = inner.Rest == null
            ? null
            : WithInner(new BorderElement { Left = Left, Top = Top, Right = Right, Bottom = Bottom, Color = Color }, inner.Rest);
        return new Slice(inner.Width, inner.Height, (c, x, y, w, h) =>
        {
            inner.Draw(c, x, y, w, h);
            if (Top > 0) c.Line(Color, Top, x, y, x + w, y);
            if (Bottom > 0) c.Line(Color, Bottom, x, y + h, x + w, y + h);
            if (Left > 0) c.Line(Color, Left, x, y, x, y + h);
            if (Right > 0) c.Line(Color, Right, x + w, y, x + w, y + h);
        }, rest);
    }
}

internal enum HorizontalAlign { None, Left, Center, Right }
internal enum VerticalAlign { None, Middle }

/// <summary>Shrinks the inner element to its own size and places it in the space given.</summary>
internal sealed class AlignmentElement : WrapperElement
{
    private readonly HorizontalAlign _horizontal;
    private readonly VerticalAlign _vertical;

    public AlignmentElement(HorizontalAlign horizontal, VerticalAlign vertical)
    {
        (_horizontal, _vertical) = (horizontal, vertical);
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var inner = InnerElement.Fit(context, width, height, force);
        if (inner == null) return null;
        return new Slice(inner.Width, inner.Height, (c, x, y, w, h) =>
            {
                var dx = _horizontal switch
                {
                    HorizontalAlign.Center => (w - inner.Width) / 2,
                    HorizontalAlign.Right => w - inner.Width,
                    _ => 0
                };
                var dy = _vertical == VerticalAlign.Middle ? (h - inner.Height) / 2 : 0;
                inner.Draw(c, x + Math.Max(0, dx), y + Math.Max(0, dy),
                    _horizontal == HorizontalAlign.None ? w : Math.Min(w, inner.Width),
                    _vertical == VerticalAlign.None ? h : Math.Min(h, inner.Height));
            },
            inner.Rest == null ? null : WithInner(new AlignmentElement(_horizontal, _vertical), inner.Rest));
    }
}

/// <summary>A fixed width and/or height. A fixed-height box does not split across pages.</summary>
internal sealed class SizeElement : WrapperElement
{
    private readonly float? _width;
    private readonly float? _height;

    public SizeElement(float? width, float? height)
    {
        (_width, _height) = (width, height);
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var w = _width.HasValue ? Math.Min(_width.Value, width) : width;
        if (_height.HasValue)
        {
            if (_height.Value > height && !force) return null;
            // The content is forced into the fixed height and may overflow the box; QuestPDF
            // reports content that exceeds a fixed height as a layout error instead.
            var boxed = InnerElement.Fit(context, w, _height.Value, true);
            var boxHeight = _height.Value;
            return new Slice(_width.HasValue ? w : boxed?.Width ?? 0, boxHeight,
                (c, x, y, aw, _) => boxed?.Draw(c, x, y, _width.HasValue ? w : aw, boxHeight), null);
        }

        var inner = InnerElement.Fit(context, w, height, force);
        if (inner == null) return null;
        return new Slice(w, inner.Height, (c, x, y, _, h) => inner.Draw(c, x, y, w, h),
            inner.Rest == null ? null : WithInner(new SizeElement(_width, null), inner.Rest));
    }
}

/// <summary>Items stacked top to bottom with spacing between them; splits between and inside items.</summary>
internal sealed class ColumnElement : Element
{
    public List<Element> Items { get; }
    public float Spacing { get; set; }

    public ColumnElement(List<Element> items, float spacing)
    {
        Items = items;
        Spacing = spacing;
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var placed = new List<(Slice Slice, float Y)>();
        List<Element>? remaining = null;
        float used = 0;

        for (var i = 0; i < Items.Count; i++)
        {
            var gap = placed.Count > 0 ? Spacing : 0;
            var slice = Items[i].Fit(context, width, height - used - gap, force && placed.Count == 0);
            if (slice == null)
            {
                remaining = Items.GetRange(i, Items.Count - i);
                break;
            }
            placed.Add((slice, used + gap));
            used += gap + slice.Height;
            if (slice.Rest != null)
            {
                remaining = new List<Element> { slice.Rest };
                remaining.AddRange(Items.Skip(i + 1));
                break;
            }
        }

        if (placed.Count == 0 && Items.Count > 0) return null;

        var naturalWidth = placed.Count == 0 ? 0 : placed.Max(p => p.Slice.Width);
        return new Slice(naturalWidth, used, (c, x, y, w, _) =>
            {
                foreach (var (slice, top) in placed)
                    slice.Draw(c, x, y + top, w, slice.Height);
            },
            remaining == null ? null : new ColumnElement(remaining, Spacing));
    }
}

internal enum RowItemKind { Constant, Relative, Auto }

internal sealed record RowItem(RowItemKind Kind, float Size, Element Content);

/// <summary>Items side by side; the row is as tall as its tallest item.</summary>
internal sealed class RowElement : Element
{
    public List<RowItem> Items { get; }
    public float Spacing { get; set; }

    public RowElement(List<RowItem> items, float spacing)
    {
        Items = items;
        Spacing = spacing;
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        var widths = new float[Items.Count];
        var free = width - Spacing * Math.Max(0, Items.Count - 1);
        float relativeTotal = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var item = Items[i];
            switch (item.Kind)
            {
                case RowItemKind.Constant:
                    widths[i] = item.Size;
                    break;
                case RowItemKind.Auto:
                    widths[i] = item.Content.Fit(context, Math.Max(0, free), height, true)?.Width ?? 0;
                    break;
                default:
                    relativeTotal += Math.Max(0, item.Size);
                    continue;
            }
            free -= widths[i];
        }
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind == RowItemKind.Relative)
                widths[i] = relativeTotal > 0 ? Math.Max(0, free) * Math.Max(0, Items[i].Size) / relativeTotal : 0;
        }

        var slices = new Slice[Items.Count];
        float rowHeight = 0;
        var split = false;
        for (var i = 0; i < Items.Count; i++)
        {
            var slice = Items[i].Content.Fit(context, widths[i], height, force);
            if (slice == null) return null;
            slices[i] = slice;
            rowHeight = Math.Max(rowHeight, slice.Height);
            split |= slice.Rest != null;
        }
        // A row splits across pages only when it starts the page; otherwise it moves whole.
        if (split && !force) return null;

        Element? rest = null;
        if (split)
        {
            var restItems = Items.Select((item, i) => item with { Content = slices[i].Rest ?? new Container() }).ToList();
            rest = new RowElement(restItems, Spacing);
        }

        var totalWidth = widths.Sum() + Spacing * Math.Max(0, Items.Count - 1);
        return new Slice(Math.Min(width, totalWidth), rowHeight, (c, x, y, _, h) =>
        {
            var left = x;
            for (var i = 0; i < slices.Length; i++)
            {
                slices[i].Draw(c, left, y, widths[i], h);
                left += widths[i] + Spacing;
            }
        }, rest);
    }
}

/// <summary>An image from a file, or made for the laid-out size by a callback.</summary>
internal sealed class ImageElement : Element
{
    private readonly string? _path;
    private readonly Func<ImageSize, byte[]?>? _source;
    private XImage? _image;
    private bool _loadFailed;

    public bool FitArea { get; set; }

    public ImageElement(string? path, Func<ImageSize, byte[]?>? source)
    {
        _path = path;
        _source = source;
    }

    public override Slice? Layout(LayoutContext context, float width, float height, bool force)
    {
        if (_source != null)
            return new Slice(width, height, (c, x, y, w, h) => DrawGenerated(c, x, y, w, h), null);

        // A missing or unreadable file becomes a text note here; QuestPDF fails with an exception
        // when the image file cannot be loaded.
        var image = Load();
        if (image == null)
        {
            // A file PDFsharp cannot read (a format it lacks, or a missing file) shows as a note.
            var note = new TextElement();
            note.Spans.Add(new TextSpan(SpanKind.Plain, $"Image could not be shown: {Path.GetFileName(_path)}"));
            return note.Fit(context, width, height, force);
        }

        var aspect = image.PixelWidth > 0 ? (float)image.PixelHeight / image.PixelWidth : 1f;
        float w = width, h = width * aspect;
        if (FitArea || (h > height && force))
        {
            var scale = Math.Min(width / Math.Max(1, image.PixelWidth), height / Math.Max(1, image.PixelHeight));
            (w, h) = (image.PixelWidth * scale, image.PixelHeight * scale);
        }
        if (h > height && !force) return null;
        return new Slice(w, h, (c, x, y, aw, ah) => c.Graphics.DrawImage(image, x, y, w, h), null);
    }

    private XImage? Load()
    {
        if (_image != null || _loadFailed) return _image;
        try
        {
            _image = XImage.FromFile(_path!);
        }
        catch (Exception)
        {
            _loadFailed = true;
        }
        return _image;
    }

    private void DrawGenerated(RenderContext context, float x, float y, float width, float height)
    {
        if (width < 1 || height < 1) return;
        var bytes = _source!(new ImageSize((int)width, (int)height));
        if (bytes == null || bytes.Length == 0) return;
        // The stream stays open: PDFsharp reads it when the page is written.
        var image = XImage.FromStream(new MemoryStream(bytes, writable: false));
        context.Graphics.DrawImage(image, x, y, width, height);
    }
}
