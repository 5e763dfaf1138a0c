/*
 * Lets the user pick one bank statement file through the platform file dialog and returns its
 * path, bytes and MIME type to the reconciliation view model. The view hands its picker method to
 * the model's OnAttachStatement delegate, and one extension list drives both the dialog filters
 * and the acceptance check.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using Avalonia.Platform.Storage;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationView : UserControl
{
    private static readonly string[] AllowedExtensions = [".pdf", ".csv", ".png", ".jpg", ".jpeg"];

    public ReconciliationView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is ReconciliationViewModel vm)
        {
            // The model only calls this delegate, so it gets file access without holding the
            // view's TopLevel.
            vm.OnAttachStatement = PickStatementFileAsync;
        }
    }

    /// <summary>
    /// Opens Avalonia's native file picker to let the user select a bank
    /// statement file, then returns the file path, raw bytes, and content
    /// type. Returns null if the user cancels or picks an unsupported file.
    /// </summary>
    private async Task<(string FileName, byte[] Content, string ContentType)?> PickStatementFileAsync()
    {
        var topLevel = TopLevel.GetTopLevel(this);
        // A view outside the visual tree has no TopLevel or StorageProvider, so the caller gets
        // null as on cancel.
        if (topLevel is null)
        {
            return null;
        }

        var fileTypes = new List<FilePickerFileType>
        {
            new("Statement Files")
            {
                // Turns ".pdf" into "*.pdf" for each allowed extension.
                Patterns = AllowedExtensions.Select(ext => "*" + ext).ToList()
            },
            new("PDF Documents") { Patterns = ["*.pdf"] },
            new("CSV Files") { Patterns = ["*.csv"] },
            new("Images") { Patterns = ["*.png", "*.jpg", "*.jpeg"] },
            FilePickerFileTypes.All
        };

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select Bank Statement",
            AllowMultiple = false,
            FileTypeFilter = fileTypes
        });

        // An empty list means the dialog was cancelled.
        if (files.Count > 0)
        {
            var file = files[0];
            var path = file.Path.LocalPath;
            // Lowercasing lets "Scan.JPG" match ".jpg"; since the All filter permits any file,
            // this check is what rejects a ".txt" pick.
            var extension = Path.GetExtension(path).ToLowerInvariant();

            // Only accept supported statement extensions
            if (AllowedExtensions.Contains(extension))
            {
                var content = await File.ReadAllBytesAsync(path);
                var contentType = GetContentType(extension);
                return (path, content, contentType);
            }
        }

        return null;
    }

    private static string GetContentType(string extension)
    {
        // Only reached with an allowed extension, so the octet-stream fallback is not hit from the
        // picker.
        return extension.ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".csv" => "text/csv",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            _ => "application/octet-stream"
        };
    }
}
