/*
 * Lets the user pick a single bank statement file, reads its bytes and passes the file name,
 * bytes, a content type and the full path to the dialog's StartReconciliationViewModel through
 * SetStatementFile. A file that cannot be read is reported through the view model's
 * FetchStatusMessage instead of raising an exception.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using RenlaRa.Desktop.ViewModels.Reconciliation;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class StartReconciliationDialog
{
    public StartReconciliationDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Picks a statement file (PDF, CSV or image) and hands it to the view model, which reads the
    /// statement details from it. A cancelled picker changes nothing.
    /// </summary>
    private async void OnBrowseStatementClick(object? sender, RoutedEventArgs e)
    {
        // Without a StartReconciliationViewModel as DataContext, or without a TopLevel to supply a
        // storage provider, there is nothing to fill or open, so the click does nothing.
        if (DataContext is not StartReconciliationViewModel vm || TopLevel.GetTopLevel(this) is not { } topLevel)
            return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select Bank Statement",
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType("Statement Files") { Patterns = ["*.pdf", "*.csv", "*.png", "*.jpg", "*.jpeg"] },
                FilePickerFileTypes.All
            ]
        });
        if (files.Count == 0)
            return;

        var path = files[0].Path.LocalPath;
        // The content type comes from the extension alone, ignoring case: "Scan.JPG" gives
        // "image/jpeg", while a file such as ".txt" picked through the All filter gives
        // "application/octet-stream".
        var contentType = Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".csv" => "text/csv",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            _ => "application/octet-stream"
        };
        byte[] content;
        try
        {
            content = await File.ReadAllBytesAsync(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors are caught here; the message goes to the view model and no
            // file is set.
            vm.FetchStatusMessage = $"Could not read file: {ex.Message}";
            return;
        }
        vm.SetStatementFile(Path.GetFileName(path), content, contentType, path);
    }
}
