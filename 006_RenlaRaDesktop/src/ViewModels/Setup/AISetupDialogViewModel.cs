/*
 * Drives a setup dialog that detects hardware through a MediatR query, asks the download service
 * for a recommended model and takes the first other available model as an alternative, then either
 * records the existing model, starts a download, or records that local AI was skipped.
 * InitializeAsync has to run first, because it fills the hardware fields, AvailableModels and
 * SelectedModelName, which ContinueAsync and SaveModelSelectionAsync read. The two selection flags
 * are computed from SelectedModelName, SkipLocalAI and the two model properties, and the partial
 * change hooks raise them again whenever one of those changes. Download progress and completion
 * arrive as service events and are posted to the Avalonia UI thread before any state changes. The
 * commands that end the dialog set DialogCompleted before invoking CloseAction.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Queries.GetHardwareCapabilities;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// ViewModel for the AI Setup dialog that guides users through:
/// 1. Hardware detection (GPU/RAM)
/// 2. Model recommendation based on capabilities
/// 3. Model download with progress tracking
/// 4. Saving the local model selection
/// </summary>
public partial class AISetupDialogViewModel : ViewModelBase, IDisposable
{
    private readonly IMediator _mediator;
    private readonly IModelDownloadService _modelDownloadService;
    private readonly IDesktopSettingsService _settingsService;
    private readonly ILogger<AISetupDialogViewModel> _logger;
    /// <summary>
    /// Null until the first download starts in ContinueAsync; CancelDownload and SkipAsync cancel
    /// it, and Dispose disposes it.
    /// </summary>
    private CancellationTokenSource? _downloadCts;

    /// <summary>
    /// Starts at DetectingHardware so the dialog shows the detection step before InitializeAsync
    /// runs; later moves to ShowingRecommendation, Downloading, Complete, Skipped or Error.
    /// </summary>
    [ObservableProperty]
    private AISetupState _currentState = AISetupState.DetectingHardware;

    [ObservableProperty]
    private string _statusMessage = "Detecting hardware capabilities...";

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private string _gpuName = "Detecting...";

    [ObservableProperty]
    private string _vramInfo = "N/A";

    [ObservableProperty]
    private string _ramInfo = "";

    [ObservableProperty]
    private string _cpuInfo = "";

    /// <summary>
    /// Raw megabyte values kept next to the formatted text fields so bindings can use the numbers
    /// directly.
    /// </summary>
    [ObservableProperty]
    private int _detectedVramMB;

    [ObservableProperty]
    private int _detectedRamMB;

    [ObservableProperty]
    private bool _canRunLocalAI;

    [ObservableProperty]
    private string _recommendationText = "";

    [ObservableProperty]
    private string? _warningMessage;

    [ObservableProperty]
    private string _performanceEstimate = "";

    [ObservableProperty]
    private ModelMetadata? _recommendedModel;

    /// <summary>
    /// Alternative model option (another available model)
    /// </summary>
    [ObservableProperty]
    private ModelMetadata? _alternativeModel;

    /// <summary>
    /// Radio-style flag: true only when a recommended model exists, its name matches
    /// SelectedModelName and SkipLocalAI is off. The setter ignores false, so unchecking this
    /// option does not clear the selection.
    /// </summary>
    public bool IsRecommendedModelSelected
    {
        get => RecommendedModel != null && SelectedModelName == RecommendedModel.Name && !SkipLocalAI;
        set
        {
            // Raising both flags lets the paired alternative option switch off once this one is
            // picked.
            if (value && RecommendedModel != null)
            {
                SelectedModelName = RecommendedModel.Name;
                SkipLocalAI = false;
                OnPropertyChanged(nameof(IsRecommendedModelSelected));
                OnPropertyChanged(nameof(IsAlternativeModelSelected));
            }
        }
    }

    /// <summary>
    /// Mirror of IsRecommendedModelSelected for the alternative model, with the same rule that
    /// false is ignored.
    /// </summary>
    public bool IsAlternativeModelSelected
    {
        get => AlternativeModel != null && SelectedModelName == AlternativeModel.Name && !SkipLocalAI;
        set
        {
            if (value && AlternativeModel != null)
            {
                SelectedModelName = AlternativeModel.Name;
                SkipLocalAI = false;
                OnPropertyChanged(nameof(IsAlternativeModelSelected));
                OnPropertyChanged(nameof(IsRecommendedModelSelected));
            }
        }
    }

    /// <summary>
    /// Displays the recommended model with a "(Recommended)" indicator.
    /// </summary>
    public string RecommendedModelDisplayName => RecommendedModel != null
        ? $"{RecommendedModel.DisplayName} (Recommended)"
        : "";

    /// <summary>
    /// Displays the alternative model with an "(Alternative)" indicator.
    /// </summary>
    public string AlternativeModelDisplayName => AlternativeModel != null
        ? $"{AlternativeModel.DisplayName} (Alternative)"
        : "";

    [ObservableProperty]
    private string _selectedModelName = "";

    [ObservableProperty]
    private bool _skipLocalAI;

    [ObservableProperty]
    private bool _dontAskAgain;

    [ObservableProperty]
    private bool _isDownloading;

    [ObservableProperty]
    private string _downloadProgressText = "";

    /// <summary>
    /// Available models for selection
    /// </summary>
    public ObservableCollection<ModelMetadata> AvailableModels { get; } = new();

    /// <summary>
    /// Whether the dialog has completed
    /// </summary>
    public bool DialogCompleted { get; private set; }

    /// <summary>
    /// Action to invoke when the dialog should close
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>
    /// Subscribes to the service events at construction, so progress reaches this instance before
    /// InitializeAsync runs; Dispose removes both handlers.
    /// </summary>
    public AISetupDialogViewModel(
        IMediator mediator,
        IModelDownloadService modelDownloadService,
        IDesktopSettingsService settingsService,
        ILogger<AISetupDialogViewModel> logger)
    {
        _mediator = mediator;
        _modelDownloadService = modelDownloadService;
        _settingsService = settingsService;
        _logger = logger;

        // Subscribe to download progress events
        _modelDownloadService.DownloadProgressChanged += OnDownloadProgress;
        _modelDownloadService.DownloadCompleted += OnDownloadCompleted;
    }

    /// <summary>
    /// Generated CommunityToolkit.Mvvm hooks; the display names and selection flags are computed
    /// properties, so they only refresh when these hooks raise them.
    /// </summary>
    partial void OnRecommendedModelChanged(ModelMetadata? value)
    {
        OnPropertyChanged(nameof(RecommendedModelDisplayName));
        OnPropertyChanged(nameof(IsRecommendedModelSelected));
    }

    partial void OnAlternativeModelChanged(ModelMetadata? value)
    {
        OnPropertyChanged(nameof(AlternativeModelDisplayName));
        OnPropertyChanged(nameof(IsAlternativeModelSelected));
    }

    partial void OnSelectedModelNameChanged(string value)
    {
        OnPropertyChanged(nameof(IsRecommendedModelSelected));
        OnPropertyChanged(nameof(IsAlternativeModelSelected));
    }

    /// <summary>
    /// Only acts when skipping turns on; both getters require SkipLocalAI to be false, so both
    /// options then read as unselected.
    /// </summary>
    partial void OnSkipLocalAIChanged(bool value)
    {
        if (value)
        {
            OnPropertyChanged(nameof(IsRecommendedModelSelected));
            OnPropertyChanged(nameof(IsAlternativeModelSelected));
        }
    }

    /// <summary>
    /// Initializes the setup process with hardware detection
    /// </summary>
    public async Task InitializeAsync()
    {
        // Resets the visible state so that calling this again starts from detection.
        CurrentState = AISetupState.DetectingHardware;
        Progress = 0;
        StatusMessage = "Detecting hardware capabilities...";

        try
        {
            // Detect hardware capabilities using the GetHardwareCapabilitiesQuery
            _logger.LogInformation("Starting hardware detection for AI setup");
            // Any exception from the query or the later steps lands in the catch block, which sets
            // the Error state.
            var hardware = await _mediator.Send(new GetHardwareCapabilitiesQuery());

            // Update UI with hardware info
            var firstGpu = hardware.GpuDeviceNames.FirstOrDefault();
            // Only the first reported GPU name is shown; an empty list or empty name gives the
            // fallback text.
            GpuName = !string.IsNullOrEmpty(firstGpu) ? firstGpu : "No dedicated GPU detected";
            // Megabytes are shown as gigabytes with one decimal, for example 6144 MB becomes "6.0
            // GB"; a value of zero or less shows "N/A".
            VramInfo = hardware.TotalGpuMemoryMB > 0
                ? $"{hardware.TotalGpuMemoryMB / 1024.0:F1} GB"
                : "N/A";
            RamInfo = $"{hardware.TotalSystemMemoryMB / 1024.0:F1} GB";
            // A null processor name falls back to "Unknown", for example "Unknown (8 cores)".
            CpuInfo = $"{hardware.ProcessorName ?? "Unknown"} ({hardware.ProcessorCount} cores)";

            DetectedVramMB = hardware.TotalGpuMemoryMB;
            DetectedRamMB = hardware.TotalSystemMemoryMB;

            _logger.LogInformation("Hardware detected: GPU={Gpu}, VRAM={Vram}MB, RAM={Ram}MB",
                GpuName, DetectedVramMB, DetectedRamMB);

            // Get model recommendation
            RecommendedModel = _modelDownloadService.GetRecommendedModel(
                hardware.TotalGpuMemoryMB,
                hardware.TotalSystemMemoryMB);

            // Populate available models
            AvailableModels.Clear();
            // The collection is cleared first so that repeat initialisation does not add the same
            // models twice.
            foreach (var model in _modelDownloadService.GetAvailableModels())
            {
                AvailableModels.Add(model);
            }

            // A null recommendation from the service is the only signal used to decide that local
            // AI cannot run.
            if (RecommendedModel != null)
            {
                CanRunLocalAI = true;

                // Preselecting the recommended model lets Continue work without any user choice.
                SelectedModelName = RecommendedModel.Name;

                // Find alternative model (first other available model)
                AlternativeModel = AvailableModels.FirstOrDefault(m => m.Name != RecommendedModel.Name);

                // Estimate performance
                var tokensPerSecond = EstimateTokensPerSecond(hardware.TotalGpuMemoryMB, hardware.TotalSystemMemoryMB);
                // Assumes about 100 tokens per transaction, so 40 tokens/sec gives "~40 tokens/sec
                // (~2.5s per transaction)".
                var secondsPerTxn = tokensPerSecond > 0 ? 100.0 / tokensPerSecond : 10.0;
                PerformanceEstimate = $"~{tokensPerSecond} tokens/sec (~{secondsPerTxn:F1}s per transaction)";

                // Customize recommendation message
                RecommendationText = $"Your system can run local AI categorization.\n\n" +
                    $"Recommended: {RecommendedModel.DisplayName}\n" +
                    $"Download size: {RecommendedModel.FormattedSize}";

                // Add warning for CPU-only mode
                if (hardware.TotalGpuMemoryMB == 0 && hardware.TotalSystemMemoryMB >= 8 * 1024)
                {
                    // Shown only when no VRAM is reported and RAM is at least 8192 MB; a GPU-less
                    // machine with less RAM that still gets a recommendation shows no warning.
                    WarningMessage = "No dedicated GPU detected. AI will run on CPU which may be slower.";
                }

                _logger.LogInformation("Recommended model: {Model}", RecommendedModel.Name);
            }
            else
            {
                // Forcing SkipLocalAI on makes ContinueAsync take its skip path for hardware that
                // has no recommendation.
                CanRunLocalAI = false;
                SkipLocalAI = true;
                RecommendationText = "Your system does not have sufficient resources for local AI.\n\n" +
                    "Local AI requires:\n" +
                    "  • GPU with 3+ GB VRAM, or\n" +
                    "  • 8+ GB RAM for CPU mode\n\n" +
                    "We recommend using cloud AI providers (Google Gemini, OpenAI, Claude).";
                WarningMessage = "You can configure cloud AI providers in Settings > AI.";

                _logger.LogInformation("Hardware insufficient for local AI");
            }

            // Reached by both branches, so the recommendation view appears whether or not local AI
            // is possible.
            CurrentState = AISetupState.ShowingRecommendation;
            Progress = 100;
            StatusMessage = "Hardware detection complete";
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during hardware detection");
            // Fields set before the failure keep their values; only the state and message report
            // the error.
            CurrentState = AISetupState.Error;
            StatusMessage = $"Error detecting hardware: {ex.Message}";
        }
    }

    /// <summary>
    /// Estimates tokens per second based on hardware capabilities.
    /// This is a rough estimate for recommendation purposes.
    /// </summary>
    private static int EstimateTokensPerSecond(int vramMB, int ramMB)
    {
        // Rough estimates based on common benchmarks
        if (vramMB >= 8 * 1024) return 100; // High-end GPU
        // Checks run from highest to lowest and the first match wins, so VRAM outranks RAM: 4096
        // MB VRAM with 64 GB RAM gives 40, not 20.
        if (vramMB >= 6 * 1024) return 70;  // Mid-high GPU
        if (vramMB >= 4 * 1024) return 40;  // Entry-level GPU
        if (ramMB >= 32 * 1024) return 20;  // CPU with good RAM
        if (ramMB >= 16 * 1024) return 10;  // CPU with moderate RAM
        return 5;                            // Minimum viable
    }

    /// <summary>
    /// Has three outcomes: skip and close, close at once when the model is already on disk, or
    /// start a background download and leave the dialog open in the Downloading state.
    /// </summary>
    [RelayCommand]
    private async Task ContinueAsync()
    {
        if (SkipLocalAI)
        {
            _logger.LogInformation("User skipped local AI setup (DontAskAgain={DontAskAgain})", DontAskAgain);
            CurrentState = AISetupState.Skipped;
            // HasCompletedAISetup is set only when DontAskAgain is ticked; otherwise it is left as
            // it was.
            _settingsService.LocalLlamaEnabled = false;
            if (DontAskAgain)
            {
                _settingsService.HasCompletedAISetup = true;
            }
            await _settingsService.SaveAsync();
            DialogCompleted = true;
            CloseAction?.Invoke();
            return;
        }

        // Check if model is already available
        if (string.IsNullOrEmpty(SelectedModelName))
        {
            StatusMessage = "Please select a model";
            return;
        }

        // An existing model is saved and the dialog closes without downloading anything.
        if (_modelDownloadService.IsModelAvailable(SelectedModelName))
        {
            _logger.LogInformation("Selected model {Model} already exists", SelectedModelName);
            await SaveModelSelectionAsync();
            CurrentState = AISetupState.Complete;
            StatusMessage = "AI is ready!";
            DialogCompleted = true;
            CloseAction?.Invoke();
            return;
        }

        // Start download
        var metadata = _modelDownloadService.GetModelMetadata(SelectedModelName);
        // An unknown name leaves the state unchanged and only updates the message.
        if (metadata == null)
        {
            StatusMessage = "Unknown model selected";
            return;
        }

        _logger.LogInformation("Starting download of {Model}", SelectedModelName);
        CurrentState = AISetupState.Downloading;
        IsDownloading = true;
        Progress = 0;
        StatusMessage = $"Downloading {metadata.DisplayName}...";

        // A new token source is made for each download and replaces the field's earlier value.
        _downloadCts = new CancellationTokenSource();

        // Start download in background
        _ = Task.Run(async () =>
        {
            // Fire-and-forget: the UI learns the outcome through the DownloadCompleted event, and
            // this task only saves the settings when the download succeeds.
            var success = await _modelDownloadService.EnsureModelDownloadedAsync(SelectedModelName, _downloadCts.Token);
            if (success)
            {
                await SaveModelSelectionAsync();
            }
        });
    }

    /// <summary>
    /// Stores a relative path of the form "Assets/Models/&lt;FileName&gt;" and marks setup as
    /// completed whatever DontAskAgain says; an unknown model name saves nothing.
    /// </summary>
    private async Task SaveModelSelectionAsync()
    {
        var model = _modelDownloadService.GetModelMetadata(SelectedModelName);
        if (model != null)
        {
            // Save settings
            _settingsService.LocalLlamaEnabled = true;
            _settingsService.LocalLlamaModelPath = $"Assets/Models/{model.FileName}";
            _settingsService.LocalLlamaSelectedModel = SelectedModelName;
            _settingsService.HasCompletedAISetup = true;
            await _settingsService.SaveAsync();

            _logger.LogInformation("Saved model selection: {Model} at {Path}",
                SelectedModelName, _settingsService.LocalLlamaModelPath);
        }
    }

    [RelayCommand]
    private void CancelDownload()
    {
        _logger.LogInformation("User cancelled download");
        // The UI is reset at once instead of waiting for the download task to notice the cancelled
        // token.
        _downloadCts?.Cancel();
        IsDownloading = false;
        CurrentState = AISetupState.ShowingRecommendation;
        StatusMessage = "Download cancelled";
    }

    [RelayCommand]
    private void CloseDialog()
    {
        // Closing does not cancel the download; the branch only logs it.
        if (IsDownloading)
        {
            // If downloading, let it continue in background but close dialog
            _logger.LogInformation("Closing dialog while download continues in background");
        }
        // Notifies listeners before closing so that other views can refresh their AI status.
        _settingsService.NotifyAIStatusChanged();
        DialogCompleted = true;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private async Task SkipAsync()
    {
        // Unlike the skip path in ContinueAsync, this command also cancels any running download,
        // removes partial files and sends the status notification.
        _logger.LogInformation("User chose to skip AI setup (DontAskAgain={DontAskAgain})", DontAskAgain);
        SkipLocalAI = true;
        CurrentState = AISetupState.Skipped;

        // Cancel any ongoing download to prevent partial file issues
        _downloadCts?.Cancel();

        // Delete any partial downloads
        _modelDownloadService.DeleteAllPartialDownloads();

        _settingsService.LocalLlamaEnabled = false;
        if (DontAskAgain)
        {
            _settingsService.HasCompletedAISetup = true;
        }
        await _settingsService.SaveAsync();
        _settingsService.NotifyAIStatusChanged();
        DialogCompleted = true;
        CloseAction?.Invoke();
    }

    /// <summary>
    /// Progress events can fire off the UI thread, so every property update is queued through
    /// Dispatcher.UIThread.Post.
    /// </summary>
    private void OnDownloadProgress(object? sender, ModelDownloadProgressEventArgs e)
    {
        // Marshal to UI thread
        Dispatcher.UIThread.Post(() =>
        {
            Progress = e.ProgressPercent;
            var bytesText = FormatBytes(e.BytesDownloaded);
            // An unknown total of zero or less shows "?", for example "12.0 MB / ?".
            var totalText = e.TotalBytes > 0 ? FormatBytes(e.TotalBytes) : "?";
            DownloadProgressText = $"{bytesText} / {totalText}";
            StatusMessage = $"Downloading... {e.ProgressPercent:F0}%";
        });
    }

    /// <summary>
    /// Only moves the UI state and sends the status notification on success; saving the model
    /// settings happens in the task started by ContinueAsync.
    /// </summary>
    private void OnDownloadCompleted(object? sender, ModelDownloadCompletedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            IsDownloading = false;
            if (e.Success)
            {
                _logger.LogInformation("Download completed successfully");
                CurrentState = AISetupState.Complete;
                StatusMessage = "Download complete! AI is ready.";
                Progress = 100;
                _settingsService.NotifyAIStatusChanged();
            }
            else
            {
                _logger.LogWarning("Download failed: {Error}", e.ErrorMessage);
                CurrentState = AISetupState.Error;
                // A null error message is shown as "Unknown error".
                StatusMessage = $"Download failed: {e.ErrorMessage ?? "Unknown error"}";
            }
        });
    }

    private static string FormatBytes(long bytes)
    {
        string[] suffixes = ["B", "KB", "MB", "GB"];
        int i = 0;
        double d = bytes;
        // Divides by 1024 until the value drops below 1024 or the unit reaches GB: 1536 gives "1.5
        // KB", and 2 TB stays in GB as "2048.0 GB".
        while (d >= 1024 && i < suffixes.Length - 1)
        {
            d /= 1024;
            i++;
        }
        return $"{d:F1} {suffixes[i]}";
    }

    /// <summary>
    /// Each guide command passes a fixed file name to OpenPdfDocument.
    /// </summary>
    [RelayCommand]
    private void OpenClaudeSetupGuide()
    {
        OpenPdfDocument("OpenLedge_Claude_Setup.pdf");
    }

    [RelayCommand]
    private void OpenGeminiSetupGuide()
    {
        OpenPdfDocument("OpenLedge_Gemini_Setup.pdf");
    }

    [RelayCommand]
    private void OpenChatGPTSetupGuide()
    {
        OpenPdfDocument("OpenLedge_ChatGPT_Setup.pdf");
    }

    /// <summary>
    /// Looks under Assets/Docs in the application base directory; a missing file does nothing,
    /// UseShellExecute opens the file with the OS default viewer, and because the method is static,
    /// errors go to the console instead of the logger.
    /// </summary>
    private static void OpenPdfDocument(string filename)
    {
        try
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var pdfPath = System.IO.Path.Combine(baseDir, "Assets", "Docs", filename);

            if (System.IO.File.Exists(pdfPath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = pdfPath,
                    UseShellExecute = true
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AISetupDialog] Error opening PDF: {ex.Message}");
        }
    }

    /// <summary>
    /// Removing the handlers stops the download service's event delegates from keeping this view
    /// model alive and from updating it after the dialog is gone.
    /// </summary>
    public void Dispose()
    {
        _modelDownloadService.DownloadProgressChanged -= OnDownloadProgress;
        _modelDownloadService.DownloadCompleted -= OnDownloadCompleted;
        _downloadCts?.Dispose();
    }
}
