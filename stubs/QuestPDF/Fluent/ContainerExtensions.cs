// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// Fluent calls on a container. Each call puts one element into the container and returns the
/// element's own inner container, so chains nest: c.Background(x).Padding(4).Text("a").
/// </summary>
public static class ContainerExtensions
{
    private static Container Slot(IContainer container) =>
        container as Container ?? throw new ArgumentException("Not a container of this library", nameof(container));

    private static IContainer Wrap(IContainer container, WrapperElement element) =>
        Slot(container).Set(element).Inner;

    /// <summary>Hands the container to a composing method.</summary>
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(value, value, value, value));

    public static IContainer PaddingVertical(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(0, value, 0, value));

    public static IContainer PaddingHorizontal(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(value, 0, value, 0));

    public static IContainer PaddingTop(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(0, value, 0, 0));

    public static IContainer PaddingBottom(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(0, 0, 0, value));

    public static IContainer PaddingLeft(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(value, 0, 0, 0));

    public static IContainer PaddingRight(this IContainer container, float value) =>
        Wrap(container, new PaddingElement(0, 0, value, 0));

    public static IContainer Background(this IContainer container, Color color) =>
        Wrap(container, new BackgroundElement(color));

    public static IContainer Border(this IContainer container, float value) =>
        SetBorder(container, b => { b.Left = b.Top = b.Right = b.Bottom = value; });

    public static IContainer BorderTop(this IContainer container, float value) =>
        SetBorder(container, b => b.Top = value);

    public static IContainer BorderBottom(this IContainer container, float value) =>
        SetBorder(container, b => b.Bottom = value);

    /// <summary>Colours the border set just before in the chain.</summary>
    public static IContainer BorderColor(this IContainer container, Color color) =>
        SetBorder(container, b => b.Color = color);

    private static IContainer SetBorder(IContainer container, Action<BorderElement> change)
    {
        // Border calls in a row (BorderTop(1).BorderColor(c)) change one border element.
        var slot = Slot(container);
        if (slot.Owner is BorderElement existing && slot.Child == null)
        {
            change(existing);
            return container;
        }
        var border = new BorderElement();
        change(border);
        return slot.Set(border).Inner;
    }

    public static IContainer AlignLeft(this IContainer container) =>
        Wrap(container, new AlignmentElement(HorizontalAlign.Left, VerticalAlign.None));

    public static IContainer AlignCenter(this IContainer container) =>
        Wrap(container, new AlignmentElement(HorizontalAlign.Center, VerticalAlign.None));

    public static IContainer AlignRight(this IContainer container) =>
        Wrap(container, new AlignmentElement(HorizontalAlign.Right, VerticalAlign.None));

    public static IContainer AlignMiddle(this IContainer container) =>
        Wrap(container, new AlignmentElement(HorizontalAlign.None, VerticalAlign.Middle));

    /// <summary>Fixes the height; content that does not fit is cut off at the page.</summary>
    public static IContainer Height(this IContainer container, float value) =>
        Wrap(container, new SizeElement(null, value));

    public static IContainer Width(this IContainer container, float value) =>
        Wrap(container, new SizeElement(value, null));

    /// <summary>The cell spans this many table columns.</summary>
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint value)
    {
        ((TableCell)cell).Span = (int)Math.Max(1, value);
        return cell;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Element);
    }

    /// <summary>One span of text; style it through the returned descriptor.</summary>
    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        var span = descriptor.Span(text);
        Slot(container).Set(descriptor.Element);
        return span;
    }

    /// <summary>A paragraph of several spans.</summary>
    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Slot(container).Set(descriptor.Element);
    }

    /// <summary>An image file (PNG, JPEG, BMP, GIF); scaled to the width given unless FitArea is called.</summary>
    public static ImageDescriptor Image(this IContainer container, string filePath)
    {
        var element = new ImageElement(filePath, null);
        Slot(container).Set(element);
        return new ImageDescriptor(element);
    }

    /// <summary>An image made at draw time for the size laid out (PNG, JPEG or BMP bytes; null draws nothing).</summary>
    public static ImageDescriptor Image(this IContainer container, Func<ImageSize, byte[]?> source)
    {
        var element = new ImageElement(null, source);
        Slot(container).Set(element);
        return new ImageDescriptor(element);
    }
}
