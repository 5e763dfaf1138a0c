// Stand-in for the QuestPDF package, written from RenlaRa's callers; lays out and writes PDF through PDFsharp.

using QuestPDF.Drawing;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>A composed document, ready to be written as PDF.</summary>
public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> _pages = new();

    private Document() { }

    /// <summary>Runs <paramref name="handler"/> to compose the document's page sequences.</summary>
    public static Document Create(Action<IDocumentContainer> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        var document = new Document();
        handler(document);
        return document;
    }

    void IDocumentContainer.Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        _pages.Add(page);
    }

    /// <summary>Lays the document out and returns the PDF file's bytes.</summary>
    public byte[] GeneratePdf()
    {
        using var stream = new MemoryStream();
        PdfRenderer.Render(_pages, stream);
        return stream.ToArray();
    }

    /// <summary>Lays the document out and writes the PDF to <paramref name="filePath"/>.</summary>
    public void GeneratePdf(string filePath)
    {
        using var stream = File.Create(filePath);
        PdfRenderer.Render(_pages, stream);
    }
}

/// <summary>One page sequence: size, margin, default text style and the three page areas.</summary>
public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    internal float MarginPoints { get; private set; }
    internal TextStyle DefaultStyle { get; private set; } = TextStyle.Default;
    internal Container? HeaderSlot { get; private set; }
    internal Container? ContentSlot { get; private set; }
    internal Container? FooterSlot { get; private set; }

    internal PageDescriptor() { }

    public void Size(PageSize pageSize) => PageSize = pageSize ?? throw new ArgumentNullException(nameof(pageSize));

    public void Margin(float value) => MarginPoints = Math.Max(0, value);

    public void Margin(float value, Unit unit) => Margin(unit == Unit.Inch ? value * 72f : value);

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => DefaultStyle = handler(TextStyle.Default);

    public IContainer Header() => HeaderSlot ??= new Container();
    public IContainer Content() => ContentSlot ??= new Container();
    public IContainer Footer() => FooterSlot ??= new Container();
}
