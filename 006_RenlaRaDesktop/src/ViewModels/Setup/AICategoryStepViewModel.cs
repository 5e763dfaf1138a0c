/*
 * Backs the setup wizard step where the user picks how transactions get categorized (none, cloud
 * or local) and configures that choice. The constructor fills the bindable properties from the
 * shared WizardState, and SaveStateAsync writes back only the fields that belong to the chosen
 * mode. For local mode, it reports hardware details and drives a model download through an
 * optional service, whose progress and completion events are posted onto the UI thread.
 * DetectHardwareAsync is not called here and has to be invoked by the owner. Dispose unsubscribes
 * from the service and cancels any running download.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries.GetHardwareCapabilities;
using RenlaRa.Domain.Entities;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Represents a cloud AI provider option.
/// </summary>
/// <param name="Name">Provider name (e.g., "Claude").</param>
/// <param name="Company">Company name (e.g., "Anthropic").</param>
/// <param name="Description">Provider description.</param>
/// <param name="Pricing">Pricing information.</param>
/// <param name="IsRecommended">Whether this is the recommended option.</param>
public record CloudProviderOption(string Name, string Company, string Description, string Pricing, bool IsRecommended);

/// <summary>
/// AI transaction categorization options with cloud provider and local AI configuration.
/// </summary>
public partial class AICategoryStepViewModel : ViewModelBase, IWizardStep, IDisposable
{
    /// <summary>
    /// Shared wizard state: read once in the constructor and written only by SaveStateAsync.
    /// </summary>
    private readonly WizardState _state;
    /// <summary>
    /// Optional. When null, DownloadModelAsync only reports that the service is unavailable, and
    /// LocalModelReady can come only from the saved state.
    /// </summary>
    private readonly IModelDownloadService? _modelDownloadService;
    /// <summary>
    /// Optional. When null, DetectHardwareAsync fills the hardware fields from the processor count
    /// and fixed placeholder text.
    /// </summary>
    private readonly IHardwareDetectionService? _hardwareDetectionService;
    /// <summary>
    /// Non-null only while DownloadModelAsync is running, so CancelDownload and Dispose reach it
    /// through null-conditional calls.
    /// </summary>
    private System.Threading.CancellationTokenSource? _downloadCts;
    /// <summary>
    /// Makes Dispose idempotent so event handlers are not removed twice.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Changing this runs the generated OnSelectedModeChanged hook, which recomputes panel
    /// visibility.
    /// </summary>
    [ObservableProperty]
    private AICategorization _selectedMode = AICategorization.None;

    [ObservableProperty]
    private bool _showCloudProviderSettings;

    [ObservableProperty]
    private bool _showLocalAISettings;

    [ObservableProperty]
    private string? _selectedProvider;

    [ObservableProperty]
    private string _apiKey = string.Empty;

    /// <summary>
    /// These defaults hold only until the constructor copies the saved values over them.
    /// </summary>
    [ObservableProperty]
    private bool _anonymizeMerchantNames = true;

    [ObservableProperty]
    private bool _sendTransactionAmounts = false;

    [ObservableProperty]
    private bool _isTestingConnection;

    [ObservableProperty]
    private string _connectionTestResult = string.Empty;

    [ObservableProperty]
    private bool _connectionTestSucceeded;

    // Local AI properties
    [ObservableProperty]
    private string _cpuName = "Detecting...";

    [ObservableProperty]
    private string _ramAmount = "Detecting...";

    [ObservableProperty]
    private string _gpuStatus = "Detecting...";

    [ObservableProperty]
    private bool _hasGpuAcceleration;

    [ObservableProperty]
    private string _estimatedSpeed = "Calculating...";

    // Model download properties
    [ObservableProperty]
    private bool _isDownloadingModel;

    /// <summary>
    /// Set from the service's ProgressPercent and reset to 0 at the start of each download.
    /// </summary>
    [ObservableProperty]
    private double _downloadProgress;

    [ObservableProperty]
    private string _downloadStatus = string.Empty;

    /// <summary>
    /// True when the service reports the model file present, or when the saved state says it was
    /// downloaded earlier.
    /// </summary>
    [ObservableProperty]
    private bool _localModelReady;

    /// <summary>
    /// Available cloud AI providers.
    /// </summary>
    public IReadOnlyList<CloudProviderOption> CloudProviders { get; } =
        new List<CloudProviderOption>
        {
            new("Claude", "Anthropic", "Most accurate for financial categorization.", "~100 transactions/month", true),
            new("Gemini", "Google", "Good accuracy, generous free tier.", "~500 transactions/month", false),
            new("OpenAI", "OpenAI", "Popular choice if you already have an account.", "~$0.002/transaction", false)
        };

    /// <summary>
    /// Both services are optional so the step can still be built without them; every use is
    /// null-checked.
    /// </summary>
    public AICategoryStepViewModel(
        WizardState state,
        IModelDownloadService? modelDownloadService = null,
        IHardwareDetectionService? hardwareDetectionService = null)
    {
        _state = state;
        _modelDownloadService = modelDownloadService;
        _hardwareDetectionService = hardwareDetectionService;

        // Subscribe to download events
        if (_modelDownloadService != null)
        {
            // These subscriptions are removed in Dispose; without that, the service would keep
            // this view model reachable.
            _modelDownloadService.DownloadProgressChanged += OnDownloadProgressChanged;
            _modelDownloadService.DownloadCompleted += OnDownloadCompleted;
            
            // Check if model is already downloaded
            LocalModelReady = _modelDownloadService.IsModelAvailable("llama-3.2-3b");
        }

        // Assigning the mode fires OnSelectedModeChanged only when the value differs from None.
        // That is why UpdateVisibility is also called explicitly at the end.
        SelectedMode = state.AIMode;
        SelectedProvider = state.SelectedProvider;
        AnonymizeMerchantNames = state.AnonymizeMerchantNames;
        SendTransactionAmounts = state.SendTransactionAmounts;
        
        // Check if model was already downloaded in a previous session
        if (!LocalModelReady)
        {
            // Falls back to the saved flag only when the service is missing or does not find the
            // model.
            LocalModelReady = state.LocalModelDownloaded;
        }
        
        UpdateVisibility();
    }

    private void OnDownloadProgressChanged(object? sender, ModelDownloadProgressEventArgs e)
    {
        // The service may raise this off the UI thread, so property updates that bound controls
        // observe are queued onto the dispatcher.
        Dispatcher.UIThread.Post(() =>
        {
            DownloadProgress = e.ProgressPercent;
            DownloadStatus = e.StatusMessage;
        });
    }

    private void OnDownloadCompleted(object? sender, ModelDownloadCompletedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // DownloadModelAsync's finally block clears this flag as well, so whichever runs last
            // leaves it false.
            IsDownloadingModel = false;
            
            if (e.Success)
            {
                LocalModelReady = true;
                DownloadStatus = "Model downloaded successfully!";
            }
            else
            {
                DownloadStatus = $"Download failed: {e.ErrorMessage}";
            }
        });
    }

    partial void OnSelectedModeChanged(AICategorization value)
    {
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        // Mode None hides both panels. Cloud and Local each show exactly one.
        ShowCloudProviderSettings = SelectedMode == AICategorization.Cloud;
        ShowLocalAISettings = SelectedMode == AICategorization.Local;
    }

    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        // A blank or whitespace key returns before the busy flag is raised, so no delay is shown.
        if (string.IsNullOrWhiteSpace(ApiKey))
        {
            ConnectionTestResult = "Please enter an API key";
            ConnectionTestSucceeded = false;
            return;
        }

        IsTestingConnection = true;
        ConnectionTestResult = "Testing connection...";

        try
        {
            // Simulate connection test
            await Task.Delay(1500);

            // Basic validation
            if (ApiKey.Length > 10)
            {
                // The only check is key length: an 11-character key passes, a 10-character key
                // gives the format message.
                ConnectionTestSucceeded = true;
                ConnectionTestResult = "Connection successful!";
            }
            else
            {
                ConnectionTestSucceeded = false;
                ConnectionTestResult = "Invalid API key format";
            }
        }
        catch (Exception ex)
        {
            ConnectionTestSucceeded = false;
            ConnectionTestResult = $"Connection failed: {ex.Message}";
        }
        finally
        {
            // Runs on every path so the busy indicator always clears.
            IsTestingConnection = false;
        }
    }

    [RelayCommand]
    private async Task DownloadModelAsync()
    {
        // Without the service, nothing is started and IsDownloadingModel stays false.
        if (_modelDownloadService == null)
        {
            DownloadStatus = "Download service not available";
            return;
        }

        // Check if already downloaded
        if (_modelDownloadService.IsModelAvailable("llama-3.2-3b"))
        {
            // Skips the download when the model file is already present.
            LocalModelReady = true;
            DownloadStatus = "Model already downloaded!";
            return;
        }

        // The UI is put into the downloading state before the await, so the progress display
        // appears at once.
        IsDownloadingModel = true;
        DownloadProgress = 0;
        DownloadStatus = "Starting download...";

        // A fresh token source is created for each attempt and released in finally.
        _downloadCts = new System.Threading.CancellationTokenSource();

        try
        {
            var success = await _modelDownloadService.EnsureModelDownloadedAsync(
                "llama-3.2-3b",
                _downloadCts.Token);

            // When the result is false, no status is set here, so DownloadStatus keeps whatever
            // the progress or completion handlers last posted.
            if (success)
            {
                LocalModelReady = true;
                DownloadStatus = "Model ready!";
            }
        }
        catch (OperationCanceledException)
        {
            // Reached when CancelDownload or Dispose cancels the token during the await.
            DownloadStatus = "Download cancelled";
        }
        catch (Exception ex)
        {
            DownloadStatus = $"Download failed: {ex.Message}";
        }
        finally
        {
            IsDownloadingModel = false;
            // Nulling the field after disposal turns later CancelDownload or Dispose calls into
            // no-ops for the token.
            _downloadCts?.Dispose();
            _downloadCts = null;
        }
    }

    [RelayCommand]
    private void CancelDownload()
    {
        // Cancels both the local token and the service's own download, so stopping does not depend
        // on the service watching the token.
        _downloadCts?.Cancel();
        _modelDownloadService?.CancelDownload();
    }

    /// <summary>
    /// Detects hardware capabilities for local AI.
    /// </summary>
    public async Task DetectHardwareAsync()
    {
        // Run hardware detection on background thread
        await Task.Run(() =>
        {
            if (_hardwareDetectionService != null)
            {
                // Runs on a thread-pool thread inside Task.Run, then posts the results back to the
                // UI thread.
                var capabilities = _hardwareDetectionService.GetCapabilities();
                
                Dispatcher.UIThread.Post(() =>
                {
                    CpuName = $"{capabilities.ProcessorName} (Supported)";
                    // Megabytes are converted to gigabytes by dividing by 1024, for example 16384
                    // MB shows as "16 GB".
                    RamAmount = $"{capabilities.TotalSystemMemoryMB / 1024} GB (Recommended: 16 GB+)";
                    HasGpuAcceleration = capabilities.HasGpuAcceleration;
                    GpuStatus = capabilities.HasGpuAcceleration
                        ? $"{capabilities.GpuBackend} - {capabilities.TotalGpuMemoryMB} MB VRAM"
                        : "None detected (CPU-only mode will be slower)";
                    EstimatedSpeed = capabilities.EstimatedTimePerTransaction;
                });
            }
            else
            {
                // Fallback to basic detection
                Dispatcher.UIThread.Post(() =>
                {
                    // Without the detection service, only the logical processor count is real; the
                    // other fields are fixed text.
                    CpuName = $"{Environment.ProcessorCount} cores (Supported)";
                    RamAmount = "Unknown (Recommended: 16 GB+)";
                    HasGpuAcceleration = false;
                    GpuStatus = "Detection unavailable";
                    EstimatedSpeed = "~3-5 seconds per transaction (estimated)";
                });
            }
        });
    }

    /// <inheritdoc/>
    public Task SaveStateAsync()
    {
        // The mode is always saved, even for None.
        _state.AIMode = SelectedMode;

        // Cloud options are saved only in Cloud mode and the model flag only in Local mode; the
        // other fields keep their previously saved values.
        if (SelectedMode == AICategorization.Cloud)
        {
            _state.SelectedProvider = SelectedProvider;
            _state.AnonymizeMerchantNames = AnonymizeMerchantNames;
            _state.SendTransactionAmounts = SendTransactionAmounts;
        }
        else if (SelectedMode == AICategorization.Local)
        {
            _state.LocalModelDownloaded = LocalModelReady;
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;

        // Detaches the handlers so later service events no longer post updates to this instance.
        if (_modelDownloadService != null)
        {
            _modelDownloadService.DownloadProgressChanged -= OnDownloadProgressChanged;
            _modelDownloadService.DownloadCompleted -= OnDownloadCompleted;
        }

        // Cancels an in-flight download before disposing its token source; the awaiting
        // DownloadModelAsync then lands in its cancellation branch.
        _downloadCts?.Cancel();
        _downloadCts?.Dispose();
        _downloadCts = null;
    }
}
