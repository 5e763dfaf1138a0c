using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using Serilog;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using PDFtoImage;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

/// <summary>
/// ViewModel for the print preview dialog.
/// </summary>
public partial class PrintPreviewViewModel : ViewModelBase
{
    private readonly PrintableDocument _document;
    private readonly Action<PrintSettings>? _onPrint;
    private readonly Action? _onCancel;
    private readonly Func<Task>? _onSavePdf;

    private List<SKBitmap>? _pageImages;
    private byte[]? _pdfBytes;
    private CancellationTokenSource? _regenerateCts;

    /// <summary>
    /// Returns the display text for page navigation (e.g., "Page 1 of 5").
    /// </summary>
    public string PageDisplayText => $"Page {CurrentPage} of {TotalPages}";

    /// <summary>
    /// Returns the display text for zoom level (e.g., "100%").
    /// </summary>
    public string ZoomDisplayText => $"{ZoomLevel * 100:F0}%";

    /// <summary>
    /// Gets the document title.
    /// </summary>
    [ObservableProperty]
    private string _documentTitle = string.Empty;

    /// <summary>
    /// Gets the orientation options.
    /// </summary>
    public ObservableCollection<PageOrientationItem> OrientationOptions { get; } = new();

    /// <summary>
    /// Gets the paper size options.
    /// </summary>
    public ObservableCollection<PaperSizeItem> PaperSizeOptions { get; } = new();

    /// <summary>
    /// Gets the margin options.
    /// </summary>
    public ObservableCollection<PageMarginsItem> MarginOptions { get; } = new();

    /// <summary>
    /// Gets the scaling mode options.
    /// </summary>
    public ObservableCollection<ScalingModeItem> ScalingModeOptions { get; } = new();

    /// <summary>
    /// Gets or sets the selected orientation.
    /// </summary>
    [ObservableProperty]
    private PageOrientationItem? _selectedOrientation;

    /// <summary>
    /// Gets or sets the selected paper size.
    /// </summary>
    [ObservableProperty]
    private PaperSizeItem? _selectedPaperSize;

    /// <summary>
    /// Gets or sets the selected margins.
    /// </summary>
    [ObservableProperty]
    private PageMarginsItem? _selectedMargins;

    /// <summary>
    /// Gets or sets the selected scaling mode.
    /// </summary>
    [ObservableProperty]
    private ScalingModeItem? _selectedScalingMode;

    /// <summary>
    /// Gets the current page number (1-based).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PageDisplayText))]
    [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
    [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
    private int _currentPage = 1;

    /// <summary>
    /// Gets the total number of pages.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PageDisplayText))]
    [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand))]
    [NotifyCanExecuteChangedFor(nameof(NextPageCommand))]
    private int _totalPages = 1;

    /// <summary>
    /// Gets the current preview image.
    /// </summary>
    [ObservableProperty]
    private Bitmap? _previewImage;

    /// <summary>
    /// Gets content for the preview display.
    /// </summary>
    [ObservableProperty]
    private object? _previewContent;

    /// <summary>
    /// Gets the preview width in pixels.
    /// </summary>
    [ObservableProperty]
    private double _previewWidth = 612; // 8.5 inches * 72 points

    /// <summary>
    /// Gets the preview height in pixels.
    /// </summary>
    [ObservableProperty]
    private double _previewHeight = 792; // 11 inches * 72 points

    /// <summary>
    /// Gets whether the preview is loading.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    /// <summary>
    /// Gets the status message to display when preview image is not available.
    /// </summary>
    [ObservableProperty]
    private string _statusMessage = "Generating preview...";

    /// <summary>
    /// Gets or sets the zoom level (1.0 = 100%).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomDisplayText))]
    private double _zoomLevel = 1.0;

    /// <summary>
    /// Gets the error message to display when content exceeds a constrained area.
    /// </summary>
    [ObservableProperty]
    private string? _scalingErrorMessage;

    /// <summary>
    /// Initializes a new instance of the PrintPreviewViewModel class.
    /// </summary>
    public PrintPreviewViewModel(
        PrintableDocument document,
        Action<PrintSettings>? onPrint = null,
        Action? onCancel = null,
        Func<Task>? onSavePdf = null)
    {
        _document = document;
        _onPrint = onPrint;
        _onCancel = onCancel;
        _onSavePdf = onSavePdf;

        DocumentTitle = document.Title;

        InitializeOptions();
        SetDefaultSelections();
        // Fire-and-forget. GeneratePreviewAsync catches its own exceptions and reports them
        // through StatusMessage, so nothing is lost by discarding the task.
        _ = GeneratePreviewAsync();
    }

    private void InitializeOptions()
    {
        // Orientation options
        OrientationOptions.Add(new PageOrientationItem(PageOrientation.Portrait));
        OrientationOptions.Add(new PageOrientationItem(PageOrientation.Landscape));

        // Paper size options
        PaperSizeOptions.Add(new PaperSizeItem(PaperSize.Letter));
        PaperSizeOptions.Add(new PaperSizeItem(PaperSize.Legal));
        PaperSizeOptions.Add(new PaperSizeItem(PaperSize.A4));

        // Margin options
        MarginOptions.Add(new PageMarginsItem(PageMargins.Normal));
        MarginOptions.Add(new PageMarginsItem(PageMargins.Narrow));
        MarginOptions.Add(new PageMarginsItem(PageMargins.Wide));
        MarginOptions.Add(new PageMarginsItem(PageMargins.None));

        // Scaling mode options
        ScalingModeOptions.Add(new ScalingModeItem(PrintScalingMode.ShrinkToFit));
        ScalingModeOptions.Add(new ScalingModeItem(PrintScalingMode.FitColumnsOnOnePage));
        ScalingModeOptions.Add(new ScalingModeItem(PrintScalingMode.FitSheetOnOnePage));
        ScalingModeOptions.Add(new ScalingModeItem(PrintScalingMode.NoScaling));
    }

    private void SetDefaultSelections()
    {
        // Each assignment here raises its On...Changed hook. RegeneratePreviewAsync returns early
        // until all four selections are non-null, so only the scaling-mode assignment below
        // actually starts a regeneration.
        SelectedOrientation = OrientationOptions.FirstOrDefault(o => o.Orientation == _document.DefaultOrientation)
                              ?? OrientationOptions.First();

        SelectedPaperSize = PaperSizeOptions.FirstOrDefault(p => p.PaperSize == _document.DefaultPaperSize)
                            ?? PaperSizeOptions.First();

        SelectedMargins = MarginOptions.First();
        // This is the first moment all four selections are set, so this assignment starts a
        // debounced regeneration alongside the initial GeneratePreviewAsync.
        SelectedScalingMode = ScalingModeOptions.FirstOrDefault(s => s.Mode == PrintScalingMode.ShrinkToFit)
                              ?? ScalingModeOptions.First();
    }

    private void UpdatePreviewDimensions()
    {
        if (SelectedPaperSize == null || SelectedOrientation == null) return;

        var (widthInches, heightInches) = SelectedPaperSize.PaperSize.GetDimensionsInInches(SelectedOrientation.Orientation);

        // Convert to pixels at 96 DPI and apply zoom
        PreviewWidth = widthInches * 96 * ZoomLevel; // Using 96 DPI for reasonable preview size
        PreviewHeight = heightInches * 96 * ZoomLevel;
    }

    private async Task GeneratePreviewAsync()
    {
        IsLoading = true;
        StatusMessage = "Generating preview...";
        var superseded = false;

        try
        {
            byte[]? pdfBytes = null;
            List<SKBitmap>? pageImages = null;
            await Task.Run(() =>
            {
                // This runs on a worker thread, so the document's PDF generation never blocks the
                // UI.
                pdfBytes = _document.GetPdfBytes();

                // The OS checks match the SupportedOSPlatform attributes on RenderPdfPages. On
                // other platforms _pageImages stays null and no image is shown.
                if (pdfBytes is { Length: > 0 } &&
                    (OperatingSystem.IsWindows() || OperatingSystem.IsLinux() || OperatingSystem.IsMacOS()))
                {
                    pageImages = RenderPdfPages(pdfBytes);
                }
            });

            // A regeneration that has already produced its output owns the page state and the
            // loading flag, so this run's output is discarded.
            if (_pdfBytes != null)
            {
                superseded = true;
                if (pageImages != null)
                {
                    foreach (var bmp in pageImages)
                    {
                        bmp.Dispose();
                    }
                }
                return;
            }

            _pdfBytes = pdfBytes;
            _pageImages = pageImages;

            // With no PDF bytes, TotalPages and CurrentPage keep their initial value of 1.
            if (_pdfBytes == null || _pdfBytes.Length == 0)
            {
                StatusMessage = "No content available for preview";
                return;
            }

            // Falls back to 1 page when rendering produced nothing, keeping navigation in range.
            TotalPages = _pageImages?.Count > 0 ? _pageImages.Count : 1;
            CurrentPage = 1;
            UpdatePreviewImage();
            StatusMessage = string.Empty;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to generate print preview");
            StatusMessage = "Failed to generate preview";
        }
        finally
        {
            if (!superseded)
            {
                IsLoading = false;
            }
        }
    }

    private async Task RegeneratePreviewAsync()
    {
        if (SelectedOrientation == null || SelectedPaperSize == null ||
            SelectedMargins == null || SelectedScalingMode == null) return;

        // Cancel any in-flight regeneration
        _regenerateCts?.Cancel();
        _regenerateCts?.Dispose();
        _regenerateCts = new CancellationTokenSource();
        var ct = _regenerateCts.Token;

        IsLoading = true;
        StatusMessage = "Regenerating preview...";
        ScalingErrorMessage = null;

        try
        {
            // Debounce: wait briefly so rapid property changes cancel and restart
            await Task.Delay(150, ct);
            if (ct.IsCancellationRequested) return;

            // Snapshot the selections on the calling thread so the background work uses one
            // consistent set of values, even if the user changes a selection mid-run.
            var paperSize = SelectedPaperSize.PaperSize;
            var orientation = SelectedOrientation.Orientation;
            var margins = SelectedMargins.Margins;
            var scalingMode = SelectedScalingMode.Mode;

            byte[]? newPdfBytes = null;
            await Task.Run(() =>
            {
                // Try scaled generation first
                if (_document.LayoutInfoProvider != null && _document.ScaledPdfGenerator != null)
                {
                    var layoutInfo = _document.LayoutInfoProvider();
                    if (layoutInfo != null)
                    {
                        var scaling = ScalingEngine.Calculate(layoutInfo, paperSize, orientation, margins, scalingMode);
                        newPdfBytes = _document.ScaledPdfGenerator(scaling, paperSize, orientation, margins);
                    }
                }

                // Fall back to standard generation
                newPdfBytes ??= _document.PdfGenerator?.Invoke();
            }, ct);

            // A newer regeneration may have started while this one was generating. Returning here
            // leaves that newer run in charge of the page state.
            if (ct.IsCancellationRequested) return;

            if (newPdfBytes is { Length: > 0 })
            {
                _pdfBytes = newPdfBytes;
                // Written back to the document so later consumers of its PdfBytes see the
                // regenerated output, not the original.
                _document.PdfBytes = newPdfBytes;

                List<SKBitmap>? newImages = null;
                if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
                {
                    await Task.Run(() =>
                    {
                        newImages = RenderPdfPages(newPdfBytes);
                    }, ct);
                }

                // Checked again after rendering so a superseded run never replaces images that
                // belong to the newer run.
                if (ct.IsCancellationRequested) return;

                // Dispose old bitmaps after new ones are ready
                if (_pageImages != null)
                {
                    foreach (var bmp in _pageImages)
                    {
                        bmp.Dispose();
                    }
                }
                _pageImages = newImages;

                // TotalPages never drops below 1, so the text reads "Page 1 of 1" even when no
                // images rendered.
                TotalPages = _pageImages?.Count > 0 ? _pageImages.Count : 1;
                CurrentPage = 1;
                UpdatePreviewImage();
                // Runs after UpdatePreviewImage and overwrites its size with the 96 DPI paper
                // size. For Letter portrait at zoom 1.0 that is 8.5 × 96 = 816 by 11 × 96 = 1056.
                UpdatePreviewDimensions();
                StatusMessage = string.Empty;
            }
            else
            {
                StatusMessage = "Failed to generate preview with current settings";
            }
        }
        catch (OperationCanceledException)
        {
            // Superseded by a newer regen — no action needed.
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to regenerate print preview");
            // The exception is matched by type name, so this class needs no reference to the
            // layout exception type. Any type whose name contains "DocumentLayout" shows the
            // scaling hint.
            if (ex.GetType().Name.Contains("DocumentLayout"))
            {
                ScalingErrorMessage = "Content too wide for selected settings. Try a different scaling mode or paper size.";
            }
            StatusMessage = "Failed to regenerate preview";
        }
        finally
        {
            // When cancelled, the newer run has already set IsLoading to true and owns clearing
            // it. Clearing it here would hide that run's loading state.
            if (!ct.IsCancellationRequested)
            {
                IsLoading = false;
            }
        }
    }

    partial void OnSelectedOrientationChanged(PageOrientationItem? value)
    {
        _ = RegeneratePreviewAsync();
    }

    partial void OnSelectedPaperSizeChanged(PaperSizeItem? value)
    {
        _ = RegeneratePreviewAsync();
    }

    partial void OnSelectedMarginsChanged(PageMarginsItem? value)
    {
        _ = RegeneratePreviewAsync();
    }

    partial void OnSelectedScalingModeChanged(ScalingModeItem? value)
    {
        _ = RegeneratePreviewAsync();
    }

    partial void OnCurrentPageChanged(int value)
    {
        UpdatePreviewImage();
    }

    partial void OnZoomLevelChanged(double value)
    {
        // The order matters. UpdatePreviewImage runs last, so its bitmap-based size, not the
        // paper-based size, is what the view ends up with.
        UpdatePreviewDimensions();
        UpdatePreviewImage();
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    [System.Runtime.Versioning.SupportedOSPlatform("macos")]
    private List<SKBitmap> RenderPdfPages(byte[] pdfBytes)
    {
        var pages = new List<SKBitmap>();

        try
        {
            // At 150 DPI a Letter page renders as 1275 × 1650 pixels.
            var renderOptions = new RenderOptions(150); // 150 DPI for good quality preview

            int pageCount;
            using (var stream = new MemoryStream(pdfBytes))
            {
                pageCount = Conversion.GetPageCount(stream);
            }

            for (var i = 0; i < pageCount; i++)
            {
                // Each page read gets a fresh stream starting at position 0, independent of the
                // earlier reads.
                using var stream = new MemoryStream(pdfBytes);
                var image = Conversion.ToImage(stream, i, options: renderOptions);
                pages.Add(image);
            }

            Log.Information("Rendered {PageCount} PDF pages for preview", pageCount);
        }
        catch (Exception ex)
        {
            // Pages rendered before the failure stay in the list, and the fallback image is
            // appended after them.
            Log.Warning(ex, "Failed to render PDF pages, creating fallback");

            // Create a fallback image
            var fallbackImage = CreateFallbackImage();
            pages.Add(fallbackImage);
        }

        return pages;
    }

    private SKBitmap CreateFallbackImage()
    {
        // The fallback is always Letter-sized at 72 DPI, whatever paper size is selected.
        var info = new SKImageInfo(612, 792); // 8.5x11 at 72 DPI
        var bitmap = new SKBitmap(info);
        using var canvas = new SKCanvas(bitmap);

        canvas.Clear(SKColors.White);

        using var paint = new SKPaint
        {
            Color = SKColors.Black,
            TextSize = 18,
            IsAntialias = true,
            Typeface = SKTypeface.Default
        };

        canvas.DrawText(_document.Title, 50, 50, paint);
        paint.TextSize = 12;
        paint.Color = new SKColor(100, 100, 100);
        // A null date range draws as an empty line, so the "not available" text keeps its fixed
        // position.
        canvas.DrawText(_document.DateRangeText ?? "", 50, 75, paint);
        canvas.DrawText("PDF preview not available", 50, 100, paint);
        return bitmap;
    }

    private void UpdatePreviewImage()
    {
        // An out-of-range page or an empty list clears the preview rather than throwing.
        if (_pageImages == null || _pageImages.Count == 0 ||
            CurrentPage < 1 || CurrentPage > _pageImages.Count)
        {
            PreviewImage = null;
            return;
        }

        try
        {
            var skBitmap = _pageImages[CurrentPage - 1];

            // Convert SKBitmap to Avalonia Bitmap using PNG encoding
            using var image = SKImage.FromBitmap(skBitmap);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            using var stream = new MemoryStream(data.ToArray());
            // The new bitmap is assigned before the old one is disposed, so the view is never
            // bound to a disposed bitmap.
            var oldImage = PreviewImage;
            PreviewImage = new Bitmap(stream);
            oldImage?.Dispose();

            // Update preview dimensions based on image size
            PreviewWidth = skBitmap.Width * ZoomLevel / 1.5; // Adjust for display
            PreviewHeight = skBitmap.Height * ZoomLevel / 1.5;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to update preview image for page {Page}", CurrentPage);
            PreviewImage = null;
        }
    }

    /// <summary>
    /// The CanExecute guards are re-evaluated whenever CurrentPage or TotalPages changes, through
    /// the NotifyCanExecuteChangedFor attributes.
    /// </summary>
    private bool CanGoToPreviousPage() => CurrentPage > 1;

    [RelayCommand(CanExecute = nameof(CanGoToPreviousPage))]
    private void PreviousPage()
    {
        // The guard is repeated so a direct call while CanExecute is false still cannot move below
        // page 1.
        if (CurrentPage > 1)
        {
            CurrentPage--;
        }
    }

    private bool CanGoToNextPage() => CurrentPage < TotalPages;

    [RelayCommand(CanExecute = nameof(CanGoToNextPage))]
    private void NextPage()
    {
        // The same guard keeps a direct call from moving past TotalPages.
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
        }
    }

    [RelayCommand]
    private void ZoomIn()
    {
        // Zoom moves in 0.25 steps, clamped to 0.25–3.0. A level of 2.9 steps to 3.0, not 3.15.
        if (ZoomLevel < 3.0) ZoomLevel = Math.Min(3.0, ZoomLevel + 0.25);
    }

    /// <summary>
    /// Zooms out by 25%.
    /// </summary>
    [RelayCommand]
    private void ZoomOut()
    {
        // The same clamp applies going down: 0.4 steps to 0.25, not 0.15.
        if (ZoomLevel > 0.25) ZoomLevel = Math.Max(0.25, ZoomLevel - 0.25);
    }

    /// <summary>
    /// Resets zoom to 100% (fit to view).
    /// </summary>
    [RelayCommand]
    private void ZoomFit()
    {
        ZoomLevel = 1.0;
    }

    /// <summary>
    /// Gets the selected print settings.
    /// </summary>
    public PrintSettings GetPrintSettings()
    {
        // These defaults match the first option in each list and the ShrinkToFit default, used if
        // a selection is somehow null.
        return new PrintSettings
        {
            Orientation = SelectedOrientation?.Orientation ?? PageOrientation.Portrait,
            PaperSize = SelectedPaperSize?.PaperSize ?? PaperSize.Letter,
            Margins = SelectedMargins?.Margins ?? PageMargins.Normal,
            ScalingMode = SelectedScalingMode?.Mode ?? PrintScalingMode.ShrinkToFit
        };
    }

    /// <summary>
    /// Gets the PDF bytes.
    /// </summary>
    public byte[]? GetPdfBytes() => _pdfBytes;

    [RelayCommand]
    private void Print()
    {
        _onPrint?.Invoke(GetPrintSettings());
    }

    /// <summary>
    /// Saves the PDF to a file.
    /// </summary>
    [RelayCommand]
    private async Task SavePdfAsync()
    {
        if (_onSavePdf != null)
        {
            await _onSavePdf();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        _onCancel?.Invoke();
    }

    /// <summary>
    /// Disposes rendered page bitmaps to free unmanaged memory.
    /// </summary>
    public void Cleanup()
    {
        // Cancelling first makes any in-flight regeneration return at its next check instead of
        // installing new bitmaps after cleanup.
        _regenerateCts?.Cancel();
        _regenerateCts?.Dispose();
        _regenerateCts = null;

        // The Avalonia PreviewImage is not disposed here, only the SkiaSharp page bitmaps.
        if (_pageImages != null)
        {
            foreach (var bitmap in _pageImages)
            {
                bitmap.Dispose();
            }
            // Clearing the list keeps later UpdatePreviewImage calls from touching disposed
            // bitmaps, since an empty list clears the preview.
            _pageImages.Clear();
        }
    }
}
