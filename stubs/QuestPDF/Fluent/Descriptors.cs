// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Items stacked top to bottom.</summary>
public sealed class ColumnDescriptor
{
    internal ColumnElement Element { get; } = new(new List<Element>(), 0);

    internal ColumnDescriptor() { }

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer Item()
    {
        var item = new Container();
        Element.Items.Add(item);
        return item;
    }
}

/// <summary>Items side by side: fixed width, a share of the rest, or as wide as their content.</summary>
public sealed class RowDescriptor
{
    internal RowElement Element { get; } = new(new List<RowItem>(), 0);

    internal RowDescriptor() { }

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer ConstantItem(float size) => Add(RowItemKind.Constant, size);
    public IContainer RelativeItem(float size = 1) => Add(RowItemKind.Relative, size);
    public IContainer AutoItem() => Add(RowItemKind.Auto, 0);

    private IContainer Add(RowItemKind kind, float size)
    {
        var item = new Container();
        Element.Items.Add(new RowItem(kind, size, item));
        return item;
    }
}

/// <summary>A table: column widths, header cells repeated on every page, then body cells.</summary>
public sealed class TableDescriptor
{
    internal TableElement Element { get; } = new();

    internal TableDescriptor() { }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        var columns = new TableColumnsDefinitionDescriptor(Element.Columns);
        handler(columns);
    }

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Element.HeaderCells));

    /// <summary>The next body cell; cells fill rows left to right.</summary>
    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Element.BodyCells.Add(cell);
        return cell;
    }
}

/// <summary>Table column widths.</summary>
public sealed class TableColumnsDefinitionDescriptor
{
    private readonly List<TableColumn> _columns;

    internal TableColumnsDefinitionDescriptor(List<TableColumn> columns) => _columns = columns;

    public void ConstantColumn(float width) => _columns.Add(new TableColumn(false, width));
    public void RelativeColumn(float size = 1) => _columns.Add(new TableColumn(true, size));
}

/// <summary>Cells of a table header.</summary>
public sealed class TableCellDescriptor
{
    private readonly List<TableCell> _cells;

    internal TableCellDescriptor(List<TableCell> cells) => _cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        _cells.Add(cell);
        return cell;
    }
}

/// <summary>A paragraph built from spans.</summary>
public sealed class TextDescriptor
{
    internal TextElement Element { get; } = new();

    internal TextDescriptor() { }

    public TextSpanDescriptor Span(string? text) => Add(new TextSpan(SpanKind.Plain, text ?? string.Empty));

    public TextPageNumberDescriptor CurrentPageNumber() => (TextPageNumberDescriptor)Add(new TextSpan(SpanKind.PageNumber, string.Empty));

    public TextPageNumberDescriptor TotalPages() => (TextPageNumberDescriptor)Add(new TextSpan(SpanKind.TotalPages, string.Empty));

    private TextSpanDescriptor Add(TextSpan span)
    {
        Element.Spans.Add(span);
        return span.Kind == SpanKind.Plain ? new TextSpanDescriptor(span) : new TextPageNumberDescriptor(span);
    }
}

/// <summary>Style of one span; every call returns the same descriptor for chaining.</summary>
public class TextSpanDescriptor
{
    internal TextSpan Span { get; }

    internal TextSpanDescriptor(TextSpan span) => Span = span;

    public TextSpanDescriptor FontSize(float value)
    {
        Span.Style = Span.Style.Copy(size: value);
        return this;
    }

    public TextSpanDescriptor FontColor(Color value)
    {
        Span.Style = Span.Style.Copy(color: value);
        return this;
    }

    public TextSpanDescriptor Bold()
    {
        Span.Style = Span.Style.Copy(bold: true);
        return this;
    }

    /// <summary>Drawn bold: the system fonts used have no semibold face.</summary>
    public TextSpanDescriptor SemiBold() => Bold();

    public TextSpanDescriptor Italic()
    {
        Span.Style = Span.Style.Copy(italic: true);
        return this;
    }
}

/// <summary>A span whose text is the current page number or the page count.</summary>
public sealed class TextPageNumberDescriptor : TextSpanDescriptor
{
    internal TextPageNumberDescriptor(TextSpan span) : base(span) { }
}

/// <summary>How an image is scaled.</summary>
public sealed class ImageDescriptor
{
    private readonly ImageElement _element;

    internal ImageDescriptor(ImageElement element) => _element = element;

    /// <summary>Scales the image to fit the whole space given, keeping its proportions.</summary>
    public ImageDescriptor FitArea()
    {
        _element.FitArea = true;
        return this;
    }
}
