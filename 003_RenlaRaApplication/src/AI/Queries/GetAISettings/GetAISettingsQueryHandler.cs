/*
 * Answers the AI settings query by reading the stored settings object from the repository and
 * copying its fields one to one into the display DTO.
 */
using MediatR;
using RenlaRa.Domain.AI;

namespace RenlaRa.Application.AI.Queries.GetAISettings;

/// <summary>
/// Handler for retrieving current AI settings.
/// </summary>
public class GetAISettingsQueryHandler : IRequestHandler<GetAISettingsQuery, AISettingsDto>
{
    private readonly IAISettingsRepository _repository;

    public GetAISettingsQueryHandler(IAISettingsRepository repository)
    {
        _repository = repository;
    }

    public async Task<AISettingsDto> Handle(
        GetAISettingsQuery request,
        CancellationToken cancellationToken)
    {
        var settings = await _repository.GetAsync(cancellationToken);

        // Every init property of the DTO is assigned here, so DTO defaults such as the concurrency
        // of 10 never apply on this path. IsClaudeConfigured, IsGeminiConfigured and
        // IsOpenAIConfigured are not copied; the DTO computes them from the copied enabled flag
        // and key, so a provider that is enabled but has a blank key reports as not configured.
        return new AISettingsDto
        {
            LocalLlamaEnabled = settings.LocalLlamaEnabled,
            LocalLlamaModelPath = settings.LocalLlamaModelPath,
            ClaudeEnabled = settings.ClaudeEnabled,
            ClaudeApiKey = settings.ClaudeApiKey,
            GeminiEnabled = settings.GeminiEnabled,
            GeminiApiKey = settings.GeminiApiKey,
            OpenAIEnabled = settings.OpenAIEnabled,
            OpenAIApiKey = settings.OpenAIApiKey,
            CategorizationEnabled = settings.CategorizationEnabled,
            AutoApplyConfidenceThreshold = settings.AutoApplyConfidenceThreshold,
            AllowAIToCreateCategories = settings.AllowAIToCreateCategories,
            UseParallelCloudProcessing = settings.UseParallelCloudProcessing,
            CloudProviderConcurrency = settings.CloudProviderConcurrency,
            PreferCloudOverLocalLLM = settings.PreferCloudOverLocalLLM,
            PdfExtractionServiceEnabled = settings.PdfExtractionServiceEnabled,
            XGBoostServiceEnabled = settings.XGBoostServiceEnabled
        };
    }
}
