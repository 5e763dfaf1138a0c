/*
 * Lets an invoice detail view model ask the user where to save a PDF: whenever the data context
 * becomes an InvoiceDetailViewModel, its RequestSaveFilePath delegate is set to a method that
 * opens Avalonia's save picker and returns the chosen local path or null.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoiceDetailView : UserControl
{
    public InvoiceDetailView()
    {
        InitializeComponent();

        // Each time the data context changes, the delegate is set again, so a replacement view
        // model also gets it.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is InvoiceDetailViewModel viewModel)
        {
            viewModel.RequestSaveFilePath = RequestSaveFilePathAsync;
        }
    }

    private async Task<string?> RequestSaveFilePathAsync(string suggestedFileName)
    {
        TopLevel? topLevel = TopLevel.GetTopLevel(this);

        // A control not yet attached to a window has no top level; null here matches a cancelled
        // dialog.
        if (topLevel is null)
        {
            return null;
        }

        var file = await topLevel.StorageProvider.SaveFilePickerAsync(
            new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Save Invoice PDF",
                SuggestedFileName = suggestedFileName,
                DefaultExtension = "pdf",
                FileTypeChoices =
                [
                    new Avalonia.Platform.Storage.FilePickerFileType("PDF Document")
                                    {
                                        Patterns = ["*.pdf"],
                                        MimeTypes = ["application/pdf"],
                                    }
                ],
            });

        // The picker returns null on cancel, and LocalPath turns its file URI into a filesystem
        // path.
        return file?.Path.LocalPath;
    }
}
