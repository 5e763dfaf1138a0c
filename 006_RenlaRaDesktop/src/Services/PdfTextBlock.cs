namespace RenlaRa.Desktop.Services;

/// <summary>
/// A block of text extracted from a PDF page with its position and size.
/// </summary>
public record PdfTextBlock(
    string Text,
    int PageNumber,
    decimal X,
    decimal Y,
    decimal Width,
    decimal Height);
