/*
 * Serves AI settings by loading the company file's stored settings once through the repository and
 * caching them under a lock, then combining them with the global key provider. A provider's
 * enabled flag is true if either the file or the global settings enable it. Keys prefer the file's
 * value and fall back to the global one, while model names come only from the global provider.
 * Every property read goes through Settings, and InvalidateCache clears the cache so the next read
 * loads again.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.AI;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// The AI settings of the open company file, read once and kept until InvalidateCache. A cloud
/// provider's key comes from the file when it has one, else from the global key provider; the
/// model names are the global ones. Local Llama counts as available only when the model-exists
/// check (given by the host) says so.
/// </summary>
public class DatabaseAISettingsProvider : IChatAISettingsProvider
{
    private readonly IAISettingsRepository _repository;
    private readonly IGlobalAIKeyProvider _globalKeys;
    /// <summary>
    /// Supplied by the host. When it is null, the local model never counts as available.
    /// </summary>
    private readonly Func<bool>? _localModelExists;
    private readonly ILogger _logger;
    /// <summary>
    /// Serialises loading and invalidation, so concurrent readers trigger at most one repository
    /// read and InvalidateCache cannot interleave with a load.
    /// </summary>
    private readonly object _lock = new();
    private AISettings? _cached;

    public DatabaseAISettingsProvider(IAISettingsRepository repository, IGlobalAIKeyProvider globalKeys)
        : this(repository, globalKeys, null, NullLogger.Instance)
    {
    }

    public DatabaseAISettingsProvider(
        IAISettingsRepository repository,
        IGlobalAIKeyProvider globalKeys,
        Func<bool>? localModelExists,
        ILogger logger)
    {
        _repository = repository;
        _globalKeys = globalKeys;
        _localModelExists = localModelExists;
        _logger = logger;
    }

    private AISettings Settings
    {
        get
        {
            lock (_lock)
            {
                if (_cached is null)
                {
                    try
                    {
                        // Properties cannot be async, so the call blocks on the repository read.
                        // It runs inside the lock, so other readers wait for it to finish.
                        _cached = _repository.GetAsync().GetAwaiter().GetResult();
                        _logger.LogDebug("AI settings loaded from the company file");
                    }
                    catch (Exception ex)
                    {
                        // A read that fails (no company file open) leaves the defaults to apply,
                        // and the next read tries again.
                        _logger.LogWarning(ex, "AI settings could not be read; using defaults");
                        // The defaults are returned but not stored in _cached.
                        return AISettings.CreateDefault();
                    }
                }
                return _cached;
            }
        }
    }

    public bool IsLocalLlamaEnabled => Settings.LocalLlamaEnabled;
    /// <summary>
    /// True only when the file enables the local model and the host check reports that the model
    /// exists.
    /// </summary>
    public bool IsLocalLlamaAvailable => IsLocalLlamaEnabled && (_localModelExists?.Invoke() ?? false);

    public bool IsClaudeEnabled => Settings.ClaudeEnabled || _globalKeys.ClaudeEnabled;
    /// <summary>
    /// Configured means enabled and also holding a non-blank key from KeyOrGlobal, file or global.
    /// The other two cloud providers follow the same pattern.
    /// </summary>
    public bool IsClaudeConfigured => IsClaudeEnabled && !string.IsNullOrWhiteSpace(ClaudeApiKey);
    public string ClaudeApiKey => KeyOrGlobal(Settings.ClaudeApiKey, _globalKeys.ClaudeApiKey);
    public string ClaudeModel => _globalKeys.ClaudeModel;

    public bool IsGeminiEnabled => Settings.GeminiEnabled || _globalKeys.GeminiEnabled;
    public bool IsGeminiConfigured => IsGeminiEnabled && !string.IsNullOrWhiteSpace(GeminiApiKey);
    public string GeminiApiKey => KeyOrGlobal(Settings.GeminiApiKey, _globalKeys.GeminiApiKey);
    public string GeminiModel => _globalKeys.GeminiModel;

    public bool IsOpenAIEnabled => Settings.OpenAIEnabled || _globalKeys.OpenAIEnabled;
    public bool IsOpenAIConfigured => IsOpenAIEnabled && !string.IsNullOrWhiteSpace(OpenAIApiKey);
    public string OpenAIApiKey => KeyOrGlobal(Settings.OpenAIApiKey, _globalKeys.OpenAIApiKey);
    public string OpenAIModel => _globalKeys.OpenAIModel;

    /// <summary>
    /// The file's value is passed through unchanged, with no global fallback. The same holds for
    /// the flags and the count below.
    /// </summary>
    public bool UseParallelCloudProcessing => Settings.UseParallelCloudProcessing;
    public int CloudProviderConcurrency => Settings.CloudProviderConcurrency;
    public bool IsPdfExtractionServiceEnabled => Settings.PdfExtractionServiceEnabled;
    public bool IsPdfTemplatesEnabled => Settings.PdfTemplatesEnabled;
    public bool UseSimplePdfExtraction => Settings.UseSimplePdfExtraction;
    public bool IsXGBoostServiceEnabled => Settings.XGBoostServiceEnabled;
    public bool PreferCloudOverLocalLLM => Settings.PreferCloudOverLocalLLM;
    public bool AllowAIToCreateCategories => Settings.AllowAIToCreateCategories;

    /// <summary>
    /// The next property read reloads from the repository, so settings changed after the first load
    /// become visible.
    /// </summary>
    public void InvalidateCache()
    {
        lock (_lock)
            _cached = null;
    }

    /// <summary>
    /// A null, empty or whitespace file key falls back to the global key, and a missing global key
    /// becomes an empty string, so callers never get null. For example, a file key of "  " with no
    /// global key returns "".
    /// </summary>
    private static string KeyOrGlobal(string? fileKey, string? globalKey)
        => !string.IsNullOrWhiteSpace(fileKey) ? fileKey : globalKey ?? string.Empty;
}
