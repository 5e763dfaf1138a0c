using Avalonia.Controls;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for printing documents to local or network printers.
/// </summary>
public interface IPrintService
{
    /// <summary>
    /// Shows a print preview dialog.
    /// </summary>
    /// <param name="document">The document to preview.</param>
    /// <param name="parentWindow">Parent window for modal display (optional).</param>
    /// <returns>True if user clicked Print, false if cancelled.</returns>
    Task<bool> ShowPrintPreviewAsync(
        PrintableDocument document,
        Window? parentWindow = null);

    /// <summary>
    /// Prints a document to local or network printer.
    /// </summary>
    /// <param name="document">The document to print.</param>
    /// <param name="settings">Printer and page settings.</param>
    /// <returns>True if print job was submitted, false on error.</returns>
    Task<bool> PrintAsync(
        PrintableDocument document,
        PrintSettings settings);

    /// <summary>
    /// Exports printable document to PDF file.
    /// </summary>
    /// <param name="document">The document to export.</param>
    /// <param name="filePath">Output PDF file path.</param>
    /// <returns>True if export successful, false on error.</returns>
    Task<bool> ExportToPdfAsync(
        PrintableDocument document,
        string filePath);
}
