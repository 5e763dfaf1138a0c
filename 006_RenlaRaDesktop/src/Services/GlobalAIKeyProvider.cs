using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Serves the cloud AI keys, switches and models from the application-level desktop settings,
/// shared by every open company file. Keys stored encrypted are handed back decrypted; a blank
/// stored key means no key is configured.
/// </summary>
public class GlobalAIKeyProvider : IGlobalAIKeyProvider
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;

    public GlobalAIKeyProvider(
        IDesktopSettingsService settingsService,
        IApiKeyEncryptionService encryptionService)
    {
        _settingsService = settingsService;
        _encryptionService = encryptionService;
    }

    public string? ClaudeApiKey => ReadKey(_settingsService.ClaudeApiKey);

    public bool ClaudeEnabled => _settingsService.ClaudeEnabled;

    public string ClaudeModel => _settingsService.ClaudeModel ?? string.Empty;

    public string? GeminiApiKey => ReadKey(_settingsService.GeminiApiKey);

    public bool GeminiEnabled => _settingsService.GeminiEnabled;

    public string GeminiModel => _settingsService.GeminiModel ?? string.Empty;

    public string? OpenAIApiKey => ReadKey(_settingsService.OpenAIApiKey);

    public bool OpenAIEnabled => _settingsService.OpenAIEnabled;

    public string OpenAIModel => _settingsService.OpenAIModel ?? string.Empty;

    public bool HasAnyCloudProvider =>
        (ClaudeEnabled && ClaudeApiKey != null)
        || (GeminiEnabled && GeminiApiKey != null)
        || (OpenAIEnabled && OpenAIApiKey != null);

    private string? ReadKey(string? stored)
    {
        if (string.IsNullOrWhiteSpace(stored))
        {
            return null;
        }

        // Decrypt returns text without the encryption prefix unchanged, so keys saved in plain
        // text are read as they are.
        var key = _encryptionService.Decrypt(stored);
        return string.IsNullOrWhiteSpace(key) ? null : key;
    }
}
