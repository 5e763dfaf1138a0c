using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// The AI Models page: which local model server to use (Ollama, or LM Studio's OpenAI-style
/// endpoint) and which of its models the app asks. The server address and the model are the
/// OllamaUrl and OllamaModel settings; the model list is read from the server at that address.
/// Below it, a switch and a key for each cloud provider (Claude, Gemini, OpenAI); the keys are
/// stored encrypted.
/// </summary>
public partial class AISettingsViewModel : ViewModelBase
{
    private const string OllamaDefaultUrl = "http://localhost:11434";
    private const string LmStudioDefaultUrl = "http://localhost:1234/v1";

    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;
    private bool _loadingSelection;
    private int _loadVersion;

    public string Subtitle => $"Local model server at {OllamaHostUrl}";

    /// <summary>
    /// The two local servers offered, plus the address in the settings when it is another one.
    /// </summary>
    public ObservableCollection<string> HostUrls { get; } = [OllamaDefaultUrl, LmStudioDefaultUrl];

    public ObservableCollection<ModelOption> AvailableModels { get; } = [];

    [ObservableProperty]
    private string _ollamaHostUrl;

    [ObservableProperty]
    private bool _ollamaAvailable;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private ModelOption? _selectedReportingModel;

    [ObservableProperty]
    private bool _claudeEnabled;

    [ObservableProperty]
    private string _claudeApiKey;

    [ObservableProperty]
    private bool _geminiEnabled;

    [ObservableProperty]
    private string _geminiApiKey;

    [ObservableProperty]
    private bool _openAIEnabled;

    [ObservableProperty]
    private string _openAIApiKey;

    public AISettingsViewModel(IDesktopSettingsService settingsService, IApiKeyEncryptionService encryptionService)
    {
        _settingsService = settingsService;
        _encryptionService = encryptionService;
        // Assigned to the fields, so loading writes nothing back.
        _claudeEnabled = settingsService.ClaudeEnabled;
        _claudeApiKey = encryptionService.Decrypt(settingsService.ClaudeApiKey ?? string.Empty);
        _geminiEnabled = settingsService.GeminiEnabled;
        _geminiApiKey = encryptionService.Decrypt(settingsService.GeminiApiKey ?? string.Empty);
        _openAIEnabled = settingsService.OpenAIEnabled;
        _openAIApiKey = encryptionService.Decrypt(settingsService.OpenAIApiKey ?? string.Empty);
        _ollamaHostUrl = string.IsNullOrWhiteSpace(settingsService.OllamaUrl) ? OllamaDefaultUrl : settingsService.OllamaUrl;
        if (!HostUrls.Contains(_ollamaHostUrl))
            HostUrls.Add(_ollamaHostUrl);

        _ = LoadModelsAsync();
    }

    partial void OnOllamaHostUrlChanged(string value)
    {
        OnPropertyChanged(nameof(Subtitle));
        if (string.IsNullOrWhiteSpace(value))
            return;

        _settingsService.OllamaUrl = value;
        _ = LoadModelsAsync();
    }

    partial void OnSelectedReportingModelChanged(ModelOption? value)
    {
        // Filling the list restores the saved choice; only a pick by the user is written back.
        if (value != null && !_loadingSelection)
            _settingsService.OllamaModel = value.ModelName;
    }

    partial void OnClaudeEnabledChanged(bool value) => _settingsService.ClaudeEnabled = value;

    partial void OnClaudeApiKeyChanged(string value) => _settingsService.ClaudeApiKey = _encryptionService.Encrypt(value);

    partial void OnGeminiEnabledChanged(bool value) => _settingsService.GeminiEnabled = value;

    partial void OnGeminiApiKeyChanged(string value) => _settingsService.GeminiApiKey = _encryptionService.Encrypt(value);

    partial void OnOpenAIEnabledChanged(bool value) => _settingsService.OpenAIEnabled = value;

    partial void OnOpenAIApiKeyChanged(string value) => _settingsService.OpenAIApiKey = _encryptionService.Encrypt(value);

    /// <summary>
    /// Asks the server for its models: Ollama lists them at /api/tags, an OpenAI-style server
    /// (an address ending in /v1) at /models.
    /// </summary>
    private async Task LoadModelsAsync()
    {
        var host = OllamaHostUrl.TrimEnd('/');
        var version = ++_loadVersion;
        IsLoading = true;
        StatusMessage = $"Contacting {host}...";

        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var isOpenAiStyle = host.EndsWith("/v1", StringComparison.OrdinalIgnoreCase);
            var json = await http.GetStringAsync(isOpenAiStyle ? $"{host}/models" : $"{host}/api/tags");
            if (version != _loadVersion)
                return;

            var models = new List<ModelOption>();
            using (var document = JsonDocument.Parse(json))
            {
                var root = document.RootElement;
                if (isOpenAiStyle && root.TryGetProperty("data", out var data))
                {
                    foreach (var item in data.EnumerateArray())
                    {
                        var id = item.GetProperty("id").GetString() ?? string.Empty;
                        models.Add(new ModelOption { ModelName = id, DisplayName = id, DisplayText = id, IsDownloaded = true });
                    }
                }
                else if (root.TryGetProperty("models", out var list))
                {
                    foreach (var item in list.EnumerateArray())
                    {
                        var name = item.GetProperty("name").GetString() ?? string.Empty;
                        var size = item.TryGetProperty("size", out var sizeElement) && sizeElement.TryGetInt64(out var bytes)
                            ? $"{bytes / (1024.0 * 1024 * 1024):F1} GB"
                            : string.Empty;
                        models.Add(new ModelOption { ModelName = name, DisplayName = name, FormattedSize = size, DisplayText = name, IsDownloaded = true });
                    }
                }
            }

            _loadingSelection = true;
            AvailableModels.Clear();
            foreach (var model in models)
                AvailableModels.Add(model);
            SelectedReportingModel = AvailableModels.FirstOrDefault(m => m.ModelName == _settingsService.OllamaModel);
            _loadingSelection = false;

            OllamaAvailable = true;
            StatusMessage = $"{AvailableModels.Count} models at {host}";
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or InvalidOperationException or KeyNotFoundException)
        {
            if (version != _loadVersion)
                return;
            _loadingSelection = false;
            AvailableModels.Clear();
            OllamaAvailable = false;
            StatusMessage = $"No model server answered at {host}: {ex.Message}";
        }
        finally
        {
            if (version == _loadVersion)
                IsLoading = false;
        }
    }
}
