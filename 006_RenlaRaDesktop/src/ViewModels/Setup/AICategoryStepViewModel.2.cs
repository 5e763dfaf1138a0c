/*
 * Holds this setup step's observable state for local AI: whether to skip it, whether the model is
 * downloaded, download progress and status text, and a fixed one-entry model list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Setup step for local AI setup and model download.
/// </summary>
public partial class AICategoryStepViewModel : SetupStepViewModel
{
    [ObservableProperty]
    private bool _skipLocalAI;

    [ObservableProperty]
    private bool _isDownloaded;

    [ObservableProperty]
    private double _downloadProgress;

    [ObservableProperty]
    private string _downloadStatus = "";

    /// <summary>
    /// A fresh array is built per instance, and the list holds exactly one name.
    /// </summary>
    public IReadOnlyList<string> AvailableModels { get; } = new[] { "Qwen3-30B-Instruct" };
}
