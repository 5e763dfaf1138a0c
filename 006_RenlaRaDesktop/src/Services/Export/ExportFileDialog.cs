using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Shows a save file dialog and returns the selected path.
/// </summary>
public static class ExportFileDialog
{
    /// <summary>
    /// Opens a save file picker dialog and returns the chosen file path.
    /// Returns null if the user cancels.
    /// </summary>
    public static async Task<string?> RequestSavePathAsync(TopLevel topLevel, string suggestedFileName, string format)
    {
        // A null top level returns null, the same as a cancelled dialog.
        if (topLevel == null)
        {
            return null;
        }

        // Unknown formats use the format string itself as the extension and offer an all-files
        // filter.
        var (title, extension, fileType) = format switch
        {
            "csv" => ("Export as CSV", "csv", new FilePickerFileType("CSV Files") { Patterns = ["*.csv"] }),
            "pdf" => ("Export as PDF", "pdf", new FilePickerFileType("PDF Document") { Patterns = ["*.pdf"] }),
            "xlsx" => ("Export as Excel", "xlsx", new FilePickerFileType("Excel Workbook") { Patterns = ["*.xlsx"] }),
            _ => ("Export", format, new FilePickerFileType("All Files") { Patterns = ["*.*"] })
        };

        var options = new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName + "." + extension,
            DefaultExtension = extension,
            FileTypeChoices = [fileType]
        };

        var result = await topLevel.StorageProvider.SaveFilePickerAsync(options);
        // Null when the user cancels. LocalPath assumes a file URI.
        return result?.Path.LocalPath;
    }
}
