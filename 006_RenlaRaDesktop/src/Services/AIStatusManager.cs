/*
 * Builds a read-only status snapshot of the app's AI backends for the shell: a local model, three
 * cloud providers and a PDF extraction service. GetCurrentStatus reads each provider's enabled and
 * configured flags from the settings provider, turns them into tooltips and an active-provider
 * list, then calls ComputeAIStrength to rate speed from the detected hardware. Nothing is cached,
 * so every call, including each read of IsAIAvailable, recomputes the whole snapshot. The
 * constructor relays download-service events and turns relevant settings changes into
 * AIAvailabilityChanged, which tells listeners to fetch a fresh snapshot. Every dependency is
 * null-checked, so the class still works with any of them missing.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries.GetHardwareCapabilities;
using RenlaRa.Desktop.ViewModels.Shell;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.AI.PdfExtraction;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services
{
    /// <summary>
    /// Desktop implementation of AI status management.
    /// Calculates AI availability and status based on local services and configured providers.
    /// </summary>
    public class AIStatusManager : IAIStatusManager
    {
        /// <summary>
        /// Source of every per-provider enabled and configured flag; when it is null, each flag
        /// reads as false, except the PDF-service check, which reads as enabled.
        /// </summary>
        private readonly IChatAISettingsProvider _aiSettingsProvider;
        /// <summary>
        /// Only its ModelExists flag is read here; that flag alone decides whether the local model
        /// counts as connected.
        /// </summary>
        private readonly ILocalLlamaService _localLlamaService;
        private readonly IPdfExtractionClient _pdfExtractionClient;
        private readonly IModelDownloadService _modelDownloadService;
        /// <summary>
        /// Consulted only by ComputeAIStrength, and only to describe GPU or CPU speed once local AI
        /// is active.
        /// </summary>
        private readonly IHardwareDetectionService _hardwareDetectionService;
        /// <summary>
        /// Used only to subscribe to SettingChanged in the constructor; no setting values are read
        /// from it.
        /// </summary>
        private readonly IDesktopSettingsService _settingsService;
        private readonly ILogger<AIStatusManager> _logger;

        /// <summary>
        /// Any argument may be null: each use below is guarded with a null check or a
        /// null-conditional call, so a partial set of services still yields a snapshot.
        /// </summary>
        public AIStatusManager(
            IChatAISettingsProvider aiSettingsProvider,
            ILocalLlamaService localLlamaService,
            IPdfExtractionClient pdfExtractionClient,
            IModelDownloadService modelDownloadService,
            IHardwareDetectionService hardwareDetectionService,
            IDesktopSettingsService settingsService,
            ILogger<AIStatusManager> logger)
        {
            _aiSettingsProvider = aiSettingsProvider;
            _localLlamaService = localLlamaService;
            _pdfExtractionClient = pdfExtractionClient;
            _modelDownloadService = modelDownloadService;
            _hardwareDetectionService = hardwareDetectionService;
            _settingsService = settingsService;
            _logger = logger;

            // Subscribe to download progress events
            if (_modelDownloadService != null)
            {
                // Relays the download service's events unchanged, keeping the original sender and
                // args, so UI code can watch download progress through this manager alone.
                _modelDownloadService.DownloadProgressChanged += (s, e) => DownloadProgressChanged?.Invoke(s, e);
                _modelDownloadService.DownloadCompleted += (s, e) => DownloadCompleted?.Invoke(s, e);
            }

            // Subscribe to AI settings changes to notify status bar
            if (_settingsService != null)
            {
                // Without this subscription AIAvailabilityChanged would never fire, because
                // nothing else in the class raises it.
                _settingsService.SettingChanged += OnSettingChanged;
            }
        }

        /// <inheritdoc/>
        public event EventHandler<ModelDownloadProgressEventArgs>? DownloadProgressChanged;

        /// <inheritdoc/>
        public event EventHandler<ModelDownloadCompletedEventArgs>? DownloadCompleted;

        /// <inheritdoc/>
        public event EventHandler? AIAvailabilityChanged;

        /// <inheritdoc/>
        public bool IsAIAvailable
        {
            get
            {
                // Builds a full snapshot, including a hardware query, just to read one flag, so
                // avoid calling this in tight loops.
                var status = GetCurrentStatus();
                return status.IsAIConnected;
            }
        }

        /// <summary>
        /// Handles setting changes from IDesktopSettingsService.
        /// Raises AIAvailabilityChanged when AI-related settings change.
        /// </summary>
        private void OnSettingChanged(object? sender, SettingChangedEventArgs e)
        {
            // Only notify for AI-related settings
            if (e.SettingName == "AIStatus" ||
                e.SettingName == "ClaudeApiKey" ||
                e.SettingName == "GeminiApiKey" ||
                e.SettingName == "OpenAIApiKey" ||
                e.SettingName == "ClaudeEnabled" ||
                e.SettingName == "GeminiEnabled" ||
                e.SettingName == "OpenAIEnabled" ||
                e.SettingName == "LocalLlamaEnabled" ||
                e.SettingName == "LocalLlamaModelPath")
            {
                _logger?.LogDebug("AI setting changed: {Setting}, raising AIAvailabilityChanged", e.SettingName);
                // The event carries no data, so handlers must call GetCurrentStatus to learn the
                // new state. Changes to any setting name not in the list above are ignored.
                AIAvailabilityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        public AIStatusSnapshot GetCurrentStatus()
        {
            // Providers are added in a fixed order (Local LLM, Claude, Gemini, OpenAI), and that
            // order is the order they appear in the overall tooltip.
            var activeProviders = new List<string>();

            // Local LLM (Ollama)
            var isLocalLlamaEnabled = _aiSettingsProvider?.IsLocalLlamaEnabled ?? false;
            // For the local model, "connected" means only that the service reports the model
            // exists; the not-connected tooltip covers both a stopped server and a missing model.
            var isLocalLlamaConnected = _localLlamaService?.ModelExists ?? false;

            string localLlmTooltip;
            if (isLocalLlamaEnabled)
            {
                localLlmTooltip = isLocalLlamaConnected
                    ? "Local LLM: Connected (Ollama)"
                    : "Local LLM: Not connected - Ollama not running or model not found";
                // A provider counts as active only when it is both enabled and connected, so a
                // connected but disabled provider is left out of the list.
                if (isLocalLlamaConnected)
                {
                    activeProviders.Add("Local LLM");
                }
            }
            else
            {
                localLlmTooltip = "Local LLM: Disabled";
            }

            // Claude
            var isClaudeEnabled = _aiSettingsProvider?.IsClaudeEnabled ?? false;
            // For cloud providers, "connected" only means configured, such as an API key being
            // present; no network call is made.
            var isClaudeConnected = _aiSettingsProvider?.IsClaudeConfigured ?? false;

            string claudeTooltip;
            if (isClaudeEnabled)
            {
                claudeTooltip = isClaudeConnected
                    ? "Claude: Configured"
                    : "Claude: API key not set";
                if (isClaudeConnected)
                {
                    activeProviders.Add("Claude");
                }
            }
            else
            {
                claudeTooltip = "Claude: Disabled";
            }

            // Gemini
            var isGeminiEnabled = _aiSettingsProvider?.IsGeminiEnabled ?? false;
            var isGeminiConnected = _aiSettingsProvider?.IsGeminiConfigured ?? false;

            string geminiTooltip;
            if (isGeminiEnabled)
            {
                geminiTooltip = isGeminiConnected
                    ? "Gemini: Configured"
                    : "Gemini: API key not set";
                if (isGeminiConnected)
                {
                    activeProviders.Add("Gemini");
                }
            }
            else
            {
                geminiTooltip = "Gemini: Disabled";
            }

            // OpenAI
            var isOpenAIEnabled = _aiSettingsProvider?.IsOpenAIEnabled ?? false;
            var isOpenAIConnected = _aiSettingsProvider?.IsOpenAIConfigured ?? false;

            string openAITooltip;
            if (isOpenAIEnabled)
            {
                openAITooltip = isOpenAIConnected
                    ? "OpenAI: Configured"
                    : "OpenAI: API key not set";
                if (isOpenAIConnected)
                {
                    activeProviders.Add("OpenAI");
                }
            }
            else
            {
                openAITooltip = "OpenAI: Disabled";
            }

            // Overall AI status
            var isAIConnected = activeProviders.Count > 0;
            // For example, with Claude and OpenAI both active the tooltip reads "AI Connected:
            // Claude, OpenAI". With an empty list, IsAIConnected is false and the user is pointed
            // to the settings page.
            var aiStatusTooltip = isAIConnected
                ? $"AI Connected: {string.Join(", ", activeProviders)}"
                : "AI: Not configured - Go to Settings > AI Settings";

            // Calculate AI Strength
            var (aiStrength, aiStrengthText, aiStrengthTooltip, aiStrengthColor) =
                ComputeAIStrength(isLocalLlamaEnabled, isLocalLlamaConnected,
                                  isClaudeConnected, isGeminiConnected, isOpenAIConnected);

            // The snapshot is a new object on every call and is never stored, so callers see a
            // point-in-time view that does not update by itself.
            return new AIStatusSnapshot
            {
                // Overall AI
                IsAIConnected = isAIConnected,
                AiStatusTooltip = aiStatusTooltip,

                // Local LLM
                IsLocalLlmEnabled = isLocalLlamaEnabled,
                IsLocalLlmConnected = isLocalLlamaConnected,
                LocalLlmTooltip = localLlmTooltip,

                // Claude
                IsClaudeEnabled = isClaudeEnabled,
                IsClaudeConnected = isClaudeConnected,
                ClaudeTooltip = claudeTooltip,

                // Gemini
                IsGeminiEnabled = isGeminiEnabled,
                IsGeminiConnected = isGeminiConnected,
                GeminiTooltip = geminiTooltip,

                // OpenAI
                IsOpenAIEnabled = isOpenAIEnabled,
                IsOpenAIConnected = isOpenAIConnected,
                OpenAITooltip = openAITooltip,

                // AI Strength
                AiStrength = aiStrength,
                AiStrengthText = aiStrengthText,
                AiStrengthTooltip = aiStrengthTooltip,
                AiStrengthColor = aiStrengthColor
            };
        }

        /// <inheritdoc/>
        public async Task<PythonServiceStatus> GetPythonServiceStatusAsync()
        {
            // If the settings provider is null, the null-coalescing default of true treats the
            // service as enabled, so checking goes on instead of reporting it disabled.
            if (!(_aiSettingsProvider?.IsPdfExtractionServiceEnabled ?? true))
            {
                return new PythonServiceStatus
                {
                    IsRunning = false,
                    Tooltip = "PDF Service: Disabled in settings (using Gemini PDF Vision)"
                };
            }

            // Without a client there is nothing to probe, so it reports not configured rather than
            // not running.
            if (_pdfExtractionClient == null)
            {
                return new PythonServiceStatus
                {
                    IsRunning = false,
                    Tooltip = "PDF Service: Not configured"
                };
            }

            try
            {
                // Uses a default token, so this probe can't be cancelled and has no timeout of its
                // own beyond what the client applies.
                var isRunning = await _pdfExtractionClient.IsServiceAvailableAsync(default(CancellationToken));
                if (isRunning)
                {
                    var extractors = await _pdfExtractionClient.GetAvailableExtractorsAsync(default(CancellationToken));
                    // An empty extractor list is shown as "default"; for example, two extractors
                    // named a and b give "extractors: a, b".
                    var extractorNames = extractors.Count > 0 ? string.Join(", ", extractors) : "default";
                    return new PythonServiceStatus
                    {
                        IsRunning = true,
                        Tooltip = $"PDF Service: Running (extractors: {extractorNames})"
                    };
                }
                else
                {
                    return new PythonServiceStatus
                    {
                        IsRunning = false,
                        Tooltip = "PDF Service: Not running - Start with: cd tools/pdf-extractor && uvicorn main:app --port 8100"
                    };
                }
            }
            catch
            {
                // Any exception from either call gives the same tooltip as a failed availability
                // probe, so a failure while listing extractors also shows the service as not
                // running.
                return new PythonServiceStatus
                {
                    IsRunning = false,
                    Tooltip = "PDF Service: Not running - Start with: cd tools/pdf-extractor && uvicorn main:app --port 8100"
                };
            }
        }

        /// <inheritdoc/>
        public async Task EnsureLocalModelDownloadedAsync()
        {
            // The model id is fixed in this method. With no download service or an already
            // available model, it returns at once; otherwise it awaits the download, which raises
            // the events relayed by the constructor.
            if (_modelDownloadService == null)
                return;

            // Check if model is already downloaded
            if (_modelDownloadService.IsModelAvailable("llama-3.2-3b"))
                return;

            // Start background download
            await _modelDownloadService.EnsureModelDownloadedAsync("llama-3.2-3b", default(CancellationToken));
        }

        /// <summary>
        /// Computes AI performance strength based on hardware and configuration.
        /// </summary>
        private (AiStrengthLevel level, string text, string tooltip, string color) ComputeAIStrength(
            bool isLocalLlmEnabled, bool isLocalLlmConnected,
            bool isClaudeConnected, bool isGeminiConnected, bool isOpenAIConnected)
        {
            // Returns a level, short label, multi-line tooltip and hex color, which the snapshot
            // stores as-is for the status bar.
            _logger?.LogDebug("[AI Strength] ComputeAIStrength called");

            try
            {
                // A missing detection service gives Unknown with a grey color, even when cloud
                // providers are configured.
                if (_hardwareDetectionService == null)
                {
                    _logger?.LogDebug("[AI Strength] _hardwareDetectionService is NULL - showing N/A");
                    return (AiStrengthLevel.Unknown, "N/A", "Hardware detection not available", "#6B7280");
                }

                _logger?.LogDebug("[AI Strength] Getting hardware capabilities...");
                // Capabilities are read before the cloud check, so if detection throws, the catch
                // block returns "?" even when only cloud AI would have been used.
                var capabilities = _hardwareDetectionService.GetCapabilities();

                // If local LLM is disabled or not connected, check cloud providers
                if (!isLocalLlmEnabled || !isLocalLlmConnected)
                {
                    // This branch uses the configured flags without the enabled flags, and cloud
                    // is reported with the Gpu level and green color, the same as a GPU-backed
                    // local model.
                    if (isClaudeConnected || isGeminiConnected || isOpenAIConnected)
                    {
                        _logger?.LogDebug("[AI Strength] Result: Cloud (local LLM disabled, cloud configured)");
                        // Cloud AI = best performance
                        return (
                            AiStrengthLevel.Gpu,
                            "Cloud",
                            $"AI Strength: Cloud AI configured\nLocal LLM disabled - using cloud providers for fast processing",
                            "#22C55E"
                        );
                    }
                    _logger?.LogDebug("[AI Strength] Result: None (no AI configured)");
                    return (
                        AiStrengthLevel.None,
                        "None",
                        $"AI Strength: No AI configured\nEnable Local LLM or configure a Cloud AI provider in Settings",
                        "#EF4444"
                    );
                }

                // Local LLM is enabled and connected - check GPU
                if (capabilities.HasGpuAcceleration)
                {
                    // GPU = good performance
                    _logger?.LogDebug("[AI Strength] Result: GPU ({Backend})", capabilities.GpuBackend);
                    // Memory is shown in GB to one decimal; for example 8192 MB gives "8.0GB VRAM"
                    // and 6144 MB gives "6.0GB VRAM". A zero or negative total shows the backend
                    // name alone.
                    var gpuInfo = capabilities.TotalGpuMemoryMB > 0
                        ? $"{capabilities.GpuBackend} ({capabilities.TotalGpuMemoryMB / 1024.0:F1}GB VRAM)"
                        : capabilities.GpuBackend;

                    return (
                        AiStrengthLevel.Gpu,
                        "GPU",
                        $"AI Strength: GPU Acceleration\n{gpuInfo}\n" +
                        $"Est. speed: {capabilities.EstimatedTokensPerSecond} tokens/sec\n" +
                        $"Est. time per transaction: {capabilities.EstimatedTimePerTransaction}",
                        "#22C55E"
                    );
                }
                else
                {
                    // CPU only = warning about slow performance
                    _logger?.LogDebug("[AI Strength] Result: CPU only (no GPU detected)");
                    // Reached only when the local model is enabled and connected but no GPU
                    // acceleration is found; amber marks it as working but slow.
                    return (
                        AiStrengthLevel.Cpu,
                        "CPU",
                        $"AI Strength: CPU Only (Slow)\n" +
                        $"No GPU detected - Local AI will be slow\n" +
                        $"CPU: {capabilities.ProcessorName} ({capabilities.ProcessorCount} cores)\n" +
                        $"Consider enabling a Cloud AI provider for faster processing",
                        "#F59E0B"
                    );
                }
            }
            catch (Exception ex)
            {
                // Any exception from hardware detection or the formatting above ends up here, so
                // status building never fails because of hardware checks.
                _logger?.LogError(ex, "[AI Strength] Exception during hardware detection");
                // The exception message goes into the tooltip, so the user sees why the rating is
                // "?".
                return (
                    AiStrengthLevel.Unknown,
                    "?",
                    $"Hardware detection failed: {ex.Message}",
                    "#6B7280"
                );
            }
        }
    }
}
