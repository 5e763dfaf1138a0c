/*
 * Loads the license agreement PDF shipped with the app, renders each page to a bitmap and exposes
 * the pages for display. The dialog's commands then record accept or decline. The owner must call
 * LoadEulaPdfAsync. Page rendering runs on the thread pool, and the finished bitmaps reach the UI
 * thread in one posted batch. Failures are written to ErrorMessage instead of being thrown. The
 * dialog only closes through CloseAction, which the view has to set.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;
using PDFtoImage;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels;

public partial class EulaDialogViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;

    /// <summary>
    /// LoadEulaPdfAsync fills this collection with one bitmap per page, in page order.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Bitmap> _pageImages = new();

    [ObservableProperty]
    private bool _hasScrolledToBottom;

    [ObservableProperty]
    private string _errorMessage = "";

    [ObservableProperty]
    private bool _isViewOnly;

    /// <summary>
    /// Only AcceptAsync sets this to true. Decline sets it to false, and CloseViewOnly leaves it
    /// unchanged.
    /// </summary>
    public bool Accepted { get; private set; }

    /// <summary>
    /// Each command invokes this with a null check, so if it is unset the commands still run but
    /// nothing closes.
    /// </summary>
    public Action? CloseAction { get; set; }



    public EulaDialogViewModel(IDesktopSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    [SupportedOSPlatform("windows")]
    [SupportedOSPlatform("macos")]
    [SupportedOSPlatform("linux")]
    public async Task LoadEulaPdfAsync()
    {
        try
        {
            // The path is built from the app's base directory, so the PDF has to be deployed next
            // to the application output.
            var eulaPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Documents", "EULA.pdf");
            if (!File.Exists(eulaPath))
            {
                // A missing file returns without throwing and leaves PageImages empty.
                ErrorMessage = "Unable to locate license agreement file.";
                return;
            }


            // Read PDF bytes once on async thread
            var pdfBytes = await File.ReadAllBytesAsync(eulaPath);

            // Offload loop rendering and decoding to background thread pool to prevent UI lag
            await Task.Run(() =>
            {
                // Use 150 DPI for EULA readability
                var renderOptions = new PDFtoImage.RenderOptions(Dpi: 150);

                // Get page count
                int pageCount;
                // Counting pages gets its own stream over the shared bytes, and each page gets a
                // fresh one, so every conversion call reads from position zero. A three-page PDF
                // therefore uses four streams over one byte array.
                using (var ms = new MemoryStream(pdfBytes))
                {
                    pageCount = PDFtoImage.Conversion.GetPageCount(ms);
                }

                var bitmaps = new System.Collections.Generic.List<Bitmap>(pageCount);

                for (int i = 0; i < pageCount; i++)
                {
                    using var msPage = new MemoryStream(pdfBytes);
                    // Each page's Skia bitmap is encoded to PNG and decoded into an Avalonia
                    // Bitmap. The Skia objects are disposed after every page.
                    using (SKBitmap skBitmap = PDFtoImage.Conversion.ToImage(msPage, i, options: renderOptions))
                    {
                        using (SKImage skImage = SKImage.FromBitmap(skBitmap))
                        {
                            using (SKData data = skImage.Encode(SKEncodedImageFormat.Png, 100))
                            {
                                using (var ms = new MemoryStream(data.ToArray()))
                                {
                                    bitmaps.Add(new Bitmap(ms));
                                }
                            }
                        }
                    }
                }

                // Batch dispatch images back to UI thread inside a single dispatcher post
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // The additions run inside the posted callback, on the UI thread that the
                    // bound collection is updated from.
                    foreach (var bmp in bitmaps)
                    {
                        PageImages.Add(bmp);
                    }
                });
            });
        }
        catch (Exception ex)
        {
            // Read, count, render and decode failures land here. No pages are added, because the
            // post only happens after the whole loop finishes.
            ErrorMessage = $"Error loading license agreement: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task AcceptAsync()
    {
        // Accepted is set first, then the setting is saved, then the dialog closes. If SaveAsync
        // throws, CloseAction is not invoked.
        Accepted = true;
        _settingsService.HasAcceptedEula = true;
        await _settingsService.SaveAsync();
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void Decline()
    {
        // Declining closes the dialog without changing or saving the stored acceptance setting.
        Accepted = false;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void CloseViewOnly()
    {
        CloseAction?.Invoke();
    }
}
