/*
 * Backs the AI AutoSetup dialog with observable state for detected hardware (GPU, VRAM, RAM, CPU),
 * the recommendation text, and a choice between a recommended and an alternative model. It also
 * tracks download progress, status and a "don't ask again" flag. The cancel, skip and continue
 * commands only forward to the injected orchestrator, which does the actual work. Three commands
 * open markdown setup guides: each looks beside the executable first, then in a Setup_Guides
 * folder one level up. The close command raises an event for the hosting view, which must
 * subscribe for the dialog to close.
 */
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Content;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// ViewModel for the AI AutoSetup dialog.
/// </summary>
public partial class AISetupDialogViewModel : ViewModelBase
{
    /// <summary>
    /// The orchestrator owns the download and setup flow, and this view model holds no reference to
    /// any other service.
    /// </summary>
    private readonly AISetupOrchestrator _orchestrator;

    /// <inheritdoc />
    public AISetupDialogViewModel(
        AISetupOrchestrator orchestrator)
    {
        _orchestrator = orchestrator;
    }

    /// <summary>
    /// Raised when the dialog should be closed.
    /// </summary>
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Starts at Detecting, so the dialog shows the detection state before any hardware results
    /// have been assigned.
    /// </summary>
    [ObservableProperty]
    private AISetupState _currentState = AISetupState.Detecting;

    [ObservableProperty]
    private string _gpuName = string.Empty;

    [ObservableProperty]
    private string _vramInfo = string.Empty;

    [ObservableProperty]
    private string _ramInfo = string.Empty;

    [ObservableProperty]
    private string _cpuInfo = string.Empty;

    [ObservableProperty]
    private string _recommendationText = string.Empty;

    [ObservableProperty]
    private string _performanceEstimate = string.Empty;

    [ObservableProperty]
    private bool _canRunLocalAI;

    [ObservableProperty]
    private string _warningMessage = string.Empty;

    /// <summary>
    /// Opens the Claude Code agent setup guide.
    /// </summary>
    [RelayCommand]
    private void OpenClaudeSetupGuide()
    {
        try
        {
            var exeDir = AppContext.BaseDirectory;
            var guidePath = System.IO.Path.Combine(
                exeDir, "CLAUDE_CODE_AGENT_SETUP_GUIDE.md");

            // Only the first location is checked for existence; the fallback path is passed on
            // whether or not it exists.
            if (!System.IO.File.Exists(guidePath))
            {
                // Try parent dir (project root)
                guidePath = System.IO.Path.Combine(
                    exeDir, "..", "Setup_Guides",
                    "CLAUDE_CODE_AGENT_SETUP_GUIDE.md");
            }

            // Any exception from building the path or opening it is caught and discarded below, so
            // the command never throws into the UI.
            OpenFileInFolder(guidePath);
        }
        catch
        {
            // Swallow
        }
    }

    /// <summary>
    /// Opens the Gemini CLI setup guide.
    /// </summary>
    [RelayCommand]
    private void OpenGeminiSetupGuide()
    {
        try
        {
            var exeDir = AppContext.BaseDirectory;
            var guidePath = System.IO.Path.Combine(
                exeDir, "GEMINI_CLI_SETUP_GUIDE.md");

            if (!System.IO.File.Exists(guidePath))
            {
                guidePath = System.IO.Path.Combine(
                    exeDir, "..", "Setup_Guides",
                    "GEMINI_CLI_SETUP_GUIDE.md");
            }

            OpenFileInFolder(guidePath);
        }
        catch
        {
            // Swallow
        }
    }

    /// <summary>
    /// Opens the agent setup guide for the ChatGPT option.
    /// </summary>
    [RelayCommand]
    private void OpenChatGPTSetupGuide()
    {
        try
        {
            var exeDir = AppContext.BaseDirectory;
            var guidePath = System.IO.Path.Combine(
                exeDir, "CLAUDE_CODE_AGENT_SETUP_GUIDE.md");

            if (!System.IO.File.Exists(guidePath))
            {
                guidePath = System.IO.Path.Combine(
                    exeDir, "..", "Setup_Guides",
                    "CLAUDE_CODE_AGENT_SETUP_GUIDE.md");
            }

            OpenFileInFolder(guidePath);
        }
        catch
        {
            // Swallow
        }
    }

    // AI Model Recommendation properties
    [ObservableProperty]
    private bool _isRecommendedModelSelected = true;

    /// <summary>
    /// When null, the display name and size properties below fall back to a localized name and a
    /// fixed size string.
    /// </summary>
    [ObservableProperty]
    private ModelMetadata? _recommendedModel;

    /// <summary>
    /// Display name for the recommended model.
    /// </summary>
    public string RecommendedModelDisplayName =>
        RecommendedModel?.DisplayName ?? L("Setup.AISetup.ModelQwen3");

    /// <summary>
    /// Formatted size text for the recommended model.
    /// </summary>
    public string RecommendedModelSizeText =>
        RecommendedModel?.FormattedSize ?? "4.5 GB";

    [ObservableProperty]
    private bool _isAlternativeModelSelected;

    [ObservableProperty]
    private ModelMetadata? _alternativeModel;

    /// <summary>
    /// Display name for the alternative model.
    /// </summary>
    public string AlternativeModelDisplayName =>
        AlternativeModel?.DisplayName ?? L("Setup.AISetup.ModelLlama8B");

    /// <summary>
    /// Formatted size text for the alternative model.
    /// </summary>
    public string AlternativeModelSizeText =>
        AlternativeModel?.FormattedSize ?? "5.0 GB";

    [ObservableProperty]
    private bool _skipLocalAI;

    // Download state properties
    [ObservableProperty]
    private bool _isDownloading;

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private string _downloadProgressText = string.Empty;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _dontAskAgain;

    [RelayCommand]
    private void CancelDownload()
    {
        // Returns immediately, and any change to download state is left to the orchestrator.
        _orchestrator.CancelDownload();
    }

    [RelayCommand]
    private async Task SkipAsync()
    {
        // Awaiting keeps the generated async command running until the orchestrator finishes, and
        // by the toolkit's default it cannot be started again meanwhile.
        await _orchestrator.SkipAsync();
    }

    [RelayCommand]
    private void CloseDialog()
    {
        // With no subscriber, the null-conditional call does nothing and the dialog stays open.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task ContinueAsync()
    {
        // Like skip, this only awaits the orchestrator and changes no state here.
        await _orchestrator.ContinueAsync();
    }
}
