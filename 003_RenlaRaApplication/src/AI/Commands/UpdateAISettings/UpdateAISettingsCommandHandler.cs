/*
 * Writes a submitted set of AI settings to the stored settings entity and then refreshes the
 * cached copy used by the chat AI settings provider. Handle loads the settings and applies the
 * request group by group through the entity's update methods. It then marks the entity updated and
 * commits through the unit of work. The provider cache is cleared only after the save, so any
 * reload it triggers reads the committed values. PreferCloudOverLocalLLM is logged at each stage:
 * as received, before and after the entity update, and as read back from the provider.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.AI;

namespace RenlaRa.Application.AI.Commands.UpdateAISettings;

public class UpdateAISettingsCommandHandler : IRequestHandler<UpdateAISettingsCommand, Unit>
{
    private readonly IAISettingsRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IChatAISettingsProvider _settingsProvider;
    private readonly ILogger<UpdateAISettingsCommandHandler> _logger;

    public UpdateAISettingsCommandHandler(
        IAISettingsRepository repository,
        IUnitOfWork unitOfWork,
        IChatAISettingsProvider settingsProvider,
        ILogger<UpdateAISettingsCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _settingsProvider = settingsProvider;
        _logger = logger;
    }

    public async Task<Unit> Handle(UpdateAISettingsCommand request, CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "[UpdateAISettings] Received: PreferCloudOverLocalLLM={PreferCloud}",
            request.PreferCloudOverLocalLLM);

        // The settings are fetched without a null check, so the code expects the repository to
        // always return an entity.
        var settings = await _repository.GetAsync(cancellationToken);

        // Log current value before update
        _logger.LogDebug(
            "[UpdateAISettings] Before update: PreferCloudOverLocalLLM={PreferCloud}",
            settings.PreferCloudOverLocalLLM);

        settings.UpdateLocalLlamaSettings(request.LocalLlamaEnabled, request.LocalLlamaModelPath);
        settings.UpdateClaudeSettings(request.ClaudeEnabled, request.ClaudeApiKey);
        settings.UpdateGeminiSettings(request.GeminiEnabled, request.GeminiApiKey);
        settings.UpdateOpenAISettings(request.OpenAIEnabled, request.OpenAIApiKey);
        settings.UpdateCategorizationSettings(request.CategorizationEnabled, request.AutoApplyConfidenceThreshold);
        settings.UpdateAllowAIToCreateCategories(request.AllowAIToCreateCategories);
        // The performance group takes three values at once: parallel processing, provider
        // concurrency and the cloud-over-local preference.
        settings.UpdatePerformanceSettings(request.UseParallelCloudProcessing, request.CloudProviderConcurrency, request.PreferCloudOverLocalLLM);
        settings.UpdatePdfExtractionSettings(request.PdfExtractionServiceEnabled);
        settings.UpdateXGBoostSettings(request.XGBoostServiceEnabled);

        _logger.LogDebug(
            "[UpdateAISettings] After update: PreferCloudOverLocalLLM={PreferCloud}",
            settings.PreferCloudOverLocalLLM);

        // The entity is marked updated before the commit, and SaveChangesAsync then persists every
        // group changed above in one call.
        _repository.Update(settings);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("[UpdateAISettings] Settings saved to database");

        // Clear the cache so subsequent reads get fresh values from database
        _settingsProvider.InvalidateCache();

        // Reading the property right after invalidation shows what the provider returns once its
        // cache is cleared, and the value is used only for this log entry.
        var freshValue = _settingsProvider.PreferCloudOverLocalLLM;
        _logger.LogInformation(
            "[UpdateAISettings] After cache invalidation: PreferCloudOverLocalLLM={PreferCloud}",
            freshValue);

        // MediatR's Unit.Value signals completion with no result to return.
        return Unit.Value;
    }
}
