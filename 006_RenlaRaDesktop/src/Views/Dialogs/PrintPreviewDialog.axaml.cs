/*
 * Runs a print preview window around a view model that gets three callbacks: print, cancel and
 * save-as-PDF. Print and cancel close the window with the chosen settings or null as the dialog
 * result, which Result also exposes afterwards. Saving asks the view model for PDF bytes, shows a
 * save picker with a name built from the document title, and writes the bytes. Closing the window
 * by any route triggers view model cleanup.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using global::Avalonia.Controls.Primitives;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Dialogs;
using PDFtoImage;
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using Serilog;

namespace RenlaRa.Desktop.Views.Dialogs
{
    public partial class PrintPreviewDialog : Window
    {
        /// <summary>
        /// Stays null unless OnPrint ran, so closing through the title bar reads as cancelled.
        /// </summary>
        private PrintSettings? _result;
        private PrintPreviewViewModel? _viewModel;
        private PrintableDocument? _document;
        public PrintPreviewDialog()
        {
            InitializeComponent();

            // Handle dialog closing - cleanup ViewModel resources
            Closed += OnDialogClosed;
        }

        public PrintPreviewDialog(PrintableDocument document) : this()
        {
            _document = document;
            _viewModel = new PrintPreviewViewModel(
              document,
              OnPrint,
              OnCancel,
              OnSavePdfAsync);

            DataContext = _viewModel;
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
            if (screen != null)
            {
                // WorkingArea is in physical pixels, so dividing by Scaling matches Height's
                // units; a 2160-pixel screen at scaling 2.0 gives 1080, capped at 756.
                var maxHeight = (int)(screen.WorkingArea.Height / screen.Scaling * 0.7);
                if (Height > maxHeight)
                    Height = maxHeight;
            }
        }

        private void OnPrint(PrintSettings settings)
        {
            _result = settings;
            Close(_result);
        }

        private void OnCancel()
        {
            _result = null;
            Close(null);
        }
        private async Task OnSavePdfAsync()
        {
            try
            {
                var pdfBytes = _viewModel?.GetPdfBytes();
                // With no PDF content the picker is never shown.
                if (pdfBytes == null || pdfBytes.Length == 0)
                    return;

                var topLevel = TopLevel.GetTopLevel(this);
                var storageProvider = topLevel?.StorageProvider;
                if (storageProvider == null)
                    return;

                var defaultFileName = SanitizeFileName(_document?.Title ?? "Report") + ".pdf";

                var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Save PDF",
                    SuggestedFileName = defaultFileName,
                    FileTypeChoices = new[]
                    {
            new FilePickerFileType("PDF Document")
            {
                Patterns = new[] { "*.pdf" },
                MimeTypes = new[] { "application/pdf" }
            }
        },
                    DefaultExtension = "pdf"
                });

                // The picker returns null when the user cancels it.
                if (file != null)
                {
                    await using var stream = await file.OpenWriteAsync();
                    await stream.WriteAsync(pdfBytes);
                    Log.Information("Saved PDF to: {Path}", file.Path);
                }
            }
            catch (Exception ex)
            {
                // Picker and write errors are only logged, so the dialog stays open.
                Log.Error(ex, "Failed to save PDF");
            }
        }

        private static string SanitizeFileName(string fileName)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Each run of invalid characters becomes one underscore and leading or trailing ones
            // vanish: "a/b//c" gives "a_b_c", while a title made only of invalid characters gives
            // an empty name.
            return string.Join("_", fileName.Split(invalid, StringSplitOptions.RemoveEmptyEntries));
        }


        private void OnDialogClosed(object? sender, EventArgs e)
        {
            // Cleanup PDF data when dialog is closed to prevent memory leaks
            _viewModel?.Cleanup();
        }


        public PrintSettings? Result => _result;
    }
}
