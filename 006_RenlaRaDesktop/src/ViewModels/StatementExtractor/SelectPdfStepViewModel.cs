using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.StatementExtractor;

/// <summary>
/// ViewModel for the PDF file selection step of the Statement Extractor wizard.
/// </summary>
public partial class SelectPdfStepViewModel : ViewModelBase
{
    private readonly StatementExtractorWizardState _state;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanProceed))]
    [NotifyPropertyChangedFor(nameof(HasFile))]
    private string? _fileName;

    [ObservableProperty]
    private string? _fileSize;

    /// <summary>
    /// Gets a value indicating whether a file has been selected.
    /// </summary>
    public bool HasFile => !string.IsNullOrEmpty(FileName);

    /// <summary>
    /// Gets a value indicating whether the selected file can be used to proceed to the next step.
    /// </summary>
    public bool CanProceed => _state.PdfBytes is { Length: > 0 };

    /// <summary>
    /// Gets the top-level Avalonia window used to access the storage provider for the file picker dialog.
    /// </summary>
    public TopLevel? TopLevel { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectPdfStepViewModel"/> class.
    /// </summary>
    /// <param name="state">The shared wizard state that receives the selected PDF bytes and filename.</param>
    public SelectPdfStepViewModel(StatementExtractorWizardState state)
    {
        _state = state;
    }

    [RelayCommand]
    private async Task SelectFileAsync()
    {
        // Without a TopLevel there is no storage provider, so selection does nothing until the
        // view sets it.
        if (TopLevel == null)
        {
            return;
        }

        var files = await TopLevel.StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions
            {
                Title = "Select Bank Statement PDF",
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new FilePickerFileType("PDF Files") { Patterns = ["*.pdf"] }
                ]
            });

        // An empty result means the picker was cancelled; the earlier file and state are kept.
        if (files.Count == 0)
        {
            return;
        }

        var file = files[0];
        var stream = await file.OpenReadAsync();
        await using (stream)
        {
            // The whole file is buffered in memory, since later steps read PdfBytes rather than
            // the file.
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            _state.PdfBytes = ms.ToArray();
            _state.PdfFilename = file.Name;
            // Setting FileName raises change notifications for HasFile and CanProceed; PdfBytes is
            // assigned first so CanProceed already reads the new bytes.
            FileName = file.Name;
            FileSize = FormatFileSize(_state.PdfBytes.Length);
        }
    }

    /// <summary>
    /// Uses 1024-based units with one decimal, e.g. 1536 bytes gives "1.5 KB" and 2,621,440 bytes
    /// gives "2.5 MB".
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        return bytes switch
        {
            < 1024 => $"{bytes} B",
            < 1024 * 1024 => $"{bytes / 1024.0:F1} KB",
            _ => $"{bytes / (1024.0 * 1024.0):F1} MB"
        };
    }
}
