/*
 * Routes a chat request to the local model or to one of three cloud clients, after checking that
 * the chosen provider is enabled in settings and ready. UnavailableReason is the single
 * availability check behind GenerateResponseAsync, IsProviderAvailable and GetProviderStatuses, so
 * all three agree. While a request runs, AIUsageTracker.CurrentFeature is set to Chat and restored
 * afterwards, so usage recorded by the provider clients during the call counts as chat. Failures
 * other than the caller's own cancellation come back as a failed ChatAIResponse rather than an
 * exception.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.AI;
using RenlaRa.Domain.Chat;
using RenlaRa.Infrastructure.AI.Claude;
using RenlaRa.Infrastructure.AI.Gemini;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.AI.OpenAI;
using RenlaRa.Infrastructure.AI.Services;

namespace RenlaRa.Infrastructure.AI.Chat;

/// <summary>
/// Answers assistant conversations with the provider the user picked: the local model or one of
/// the cloud clients. A provider is available when the app's AI settings enable it and its client
/// has what it needs (a key, or a model file).
/// </summary>
public class ChatAIService : IChatAIService
{
    private readonly ILocalLlamaService _localLlamaService;
    private readonly IGeminiService _geminiService;
    private readonly IOpenAIService _openAIService;
    private readonly IClaudeService _claudeService;
    private readonly ILogger<ChatAIService> _logger;
    /// <summary>
    /// Optional. When it is absent, the enabled checks never match, and availability depends only
    /// on each client's own readiness.
    /// </summary>
    private readonly IChatAISettingsProvider? _settingsProvider;

    public ChatAIService(
        ILocalLlamaService localLlamaService,
        IGeminiService geminiService,
        IOpenAIService openAIService,
        IClaudeService claudeService,
        ILogger<ChatAIService> logger,
        IChatAISettingsProvider? settingsProvider = null)
    {
        _localLlamaService = localLlamaService;
        _geminiService = geminiService;
        _openAIService = openAIService;
        _claudeService = claudeService;
        _logger = logger;
        _settingsProvider = settingsProvider;
    }

    public async Task<ChatAIResponse> GenerateResponseAsync(
        AIProvider provider,
        string systemPrompt,
        string conversationHistory,
        CancellationToken cancellationToken = default)
    {
        var reason = UnavailableReason(provider);
        if (reason is not null)
            return ChatAIResponse.Failed(reason);

        // The previous value is kept and put back in the finally block, so a chat call made during
        // another feature's work hands that feature's label back afterwards.
        var previousFeature = AIUsageTracker.CurrentFeature.Value;
        AIUsageTracker.CurrentFeature.Value = AIUsageFeature.Chat;
        try
        {
            // An AIProvider value outside the four arms throws inside the try, and the catch below
            // turns it into a failed response.
            var content = provider switch
            {
                AIProvider.LocalLlama => await GenerateLocalAsync(systemPrompt, conversationHistory, cancellationToken),
                AIProvider.Gemini => await _geminiService.GenerateAsync(systemPrompt, conversationHistory, cancellationToken),
                AIProvider.OpenAI => await _openAIService.GenerateAsync(systemPrompt, conversationHistory, cancellationToken),
                AIProvider.Claude => await _claudeService.GenerateAsync(systemPrompt, conversationHistory, cancellationToken),
                _ => throw new ArgumentOutOfRangeException(nameof(provider), provider, null)
            };

            // Whitespace-only output counts as empty; a real answer is returned trimmed.
            return string.IsNullOrWhiteSpace(content)
                ? ChatAIResponse.Failed($"{DisplayName(provider)} returned an empty answer.")
                : ChatAIResponse.Successful(content.Trim());
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only the caller's own cancellation propagates. A cancellation exception raised
            // without it, for example inside a client, falls to the next catch and becomes a
            // failed response.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Chat request to {Provider} failed", provider);
            return ChatAIResponse.Failed($"{DisplayName(provider)} could not answer: {ex.Message}");
        }
        finally
        {
            AIUsageTracker.CurrentFeature.Value = previousFeature;
        }
    }

    public bool IsProviderAvailable(AIProvider provider) => UnavailableReason(provider) is null;

    /// <summary>
    /// Builds one status per AIProvider value from the same checks IsProviderAvailable uses. Only
    /// the local provider is marked as needing no API key.
    /// </summary>
    public IReadOnlyList<ChatAIProviderStatus> GetProviderStatuses()
        => Enum.GetValues<AIProvider>()
            .Select(provider =>
            {
                var reason = UnavailableReason(provider);
                return new ChatAIProviderStatus
                {
                    Provider = provider,
                    DisplayName = DisplayName(provider),
                    Description = provider == AIProvider.LocalLlama
                        ? "Runs on this computer; nothing leaves the machine."
                        : "Cloud service; the conversation is sent to the provider.",
                    RequiresApiKey = provider != AIProvider.LocalLlama,
                    IsAvailable = reason is null,
                    UnavailableReason = reason
                };
            })
            .ToList();

    private async Task<string> GenerateLocalAsync(string systemPrompt, string conversation, CancellationToken ct)
    {
        // Loads the model for the chat task only when it is not loaded yet. A false result from
        // loading becomes an exception, which GenerateResponseAsync reports as a failed response.
        if (!_localLlamaService.IsReady && !await _localLlamaService.InitializeForTaskAsync(AITaskType.Chat, ct))
            throw new InvalidOperationException("The local model could not be loaded.");
        return await _localLlamaService.GenerateAsync(systemPrompt, conversation, ct);
    }

    /// <summary>
    /// Arms are tried in order, so a provider that is both turned off and missing its key or model
    /// reports the settings reason. The "== false" tests make a missing settings provider count as
    /// enabled. Example: Gemini with no settings provider and no key gives "No Gemini API key is
    /// set."
    /// </summary>
    private string? UnavailableReason(AIProvider provider) => provider switch
    {
        AIProvider.LocalLlama when _settingsProvider?.IsLocalLlamaEnabled == false => "Local AI is turned off in Settings.",
        AIProvider.LocalLlama when !_localLlamaService.ModelExists => "No local model is installed.",
        AIProvider.Gemini when _settingsProvider?.IsGeminiEnabled == false => "Gemini is turned off in Settings.",
        AIProvider.Gemini when !_geminiService.IsConfigured => "No Gemini API key is set.",
        AIProvider.OpenAI when _settingsProvider?.IsOpenAIEnabled == false => "OpenAI is turned off in Settings.",
        AIProvider.OpenAI when !_openAIService.IsConfigured => "No OpenAI API key is set.",
        AIProvider.Claude when _settingsProvider?.IsClaudeEnabled == false => "Claude is turned off in Settings.",
        AIProvider.Claude when !_claudeService.IsConfigured => "No Claude API key is set.",
        _ => null
    };

    /// <summary>
    /// Unknown values fall back to the enum name, so messages still name the provider.
    /// </summary>
    private static string DisplayName(AIProvider provider) => provider switch
    {
        AIProvider.LocalLlama => "Local AI",
        AIProvider.Gemini => "Google Gemini",
        AIProvider.OpenAI => "OpenAI",
        AIProvider.Claude => "Anthropic Claude",
        _ => provider.ToString()
    };
}
