using Avalonia.Media.Imaging;
using System.Threading;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Abstraction over the PDF rasterization backend.
/// All coordinates are in PDF points with a top-left origin; width/height are in points too.
/// </summary>
public interface IPdfRendererService
{
    /// <summary>
    /// Renders a specific page (1-based) of a PDF to an Avalonia <see cref="Bitmap"/>.
    /// <paramref name="dpi"/> controls output resolution.
    /// </summary>
    Task<Bitmap> RenderPageAsync(byte[] pdfBytes, int pageNumber, int dpi = 150, CancellationToken ct = default);

    /// <summary>Returns the total number of pages in the PDF.</summary>
    Task<int> GetPageCountAsync(byte[] pdfBytes, CancellationToken ct = default);

    /// <summary>
    /// Extracts words whose bounding box intersects the given region (points, top-left origin).
    /// </summary>
    Task<string> GetTextInRegionAsync(byte[] pdfBytes, int pageNumber, decimal x, decimal y, decimal width, decimal height, CancellationToken ct = default);

    /// <summary>
    /// Returns every word on a page with its bounding box (PDF points, top-left origin).
    /// </summary>
    Task<IReadOnlyList<PdfTextBlock>> GetTextBlocksAsync(byte[] pdfBytes, int pageNumber, CancellationToken ct = default);

    /// <summary>Returns a lightweight fingerprint string used as a cache key.</summary>
    Task<string> GetFingerprintAsync(byte[] pdfBytes, CancellationToken ct = default);
}
