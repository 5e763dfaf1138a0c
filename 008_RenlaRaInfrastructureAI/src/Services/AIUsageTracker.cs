using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.AI;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Infrastructure.AI.Services;

/// <summary>
/// Records AI token usage and estimated cost without blocking the caller; every write happens on a
/// background task in its own DI scope.
/// </summary>
public class AIUsageTracker : IAIUsageTracker
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<AIUsageTracker> _logger;
    // Shared flag: if the AIUsageRecords table doesn't exist, stop trying after the first failure
    private static volatile bool _tableMissing;

    /// <summary>
    /// Ambient feature context. Callers set
    /// <c>AIUsageTracker.CurrentFeature.Value</c> around a block of code
    /// so any <see cref="AIUsageFeature.Generation"/> calls inside the block get tagged
    /// with the caller's feature without having to thread it through every service signature.
    /// </summary>
    public static readonly AsyncLocal<AIUsageFeature> CurrentFeature = new();

    public AIUsageTracker(IServiceScopeFactory scopeFactory, ILogger<AIUsageTracker> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public void TrackUsage(string providerName, string modelName, AIUsageFeature feature,
        int inputTokens, int outputTokens)
    {
        // Once a missing table has been seen, every later call returns here at once with no
        // background task queued.
        if (_tableMissing) return;

        // Fire-and-forget: don't block the AI call
        _ = Task.Run(async () =>
        {
            try
            {
                // Resolve ambient feature if not explicitly provided
                var resolvedFeature = feature == AIUsageFeature.Other ? CurrentFeature.Value : feature;
                var estimatedCost = AITokenPricingService.EstimateCost(modelName, inputTokens, outputTokens);

                var record = AIUsageRecord.Create(
                    providerName, modelName, resolvedFeature, inputTokens, outputTokens, estimatedCost);

                // A fresh scope per record keeps the repository and unit of work off the caller's
                // scope, which may already be disposed when this task runs.
                using var scope = _scopeFactory.CreateScope();
                var repository = scope.ServiceProvider.GetService<IAIUsageRepository>();
                var unitOfWork = scope.ServiceProvider.GetService<IUnitOfWork>();

                // If no database is open, skip tracking silently
                if (repository is null || unitOfWork is null)
                {
                    _logger.LogDebug("AI usage tracking skipped — no database open");
                    return;
                }

                await repository.AddAsync(record);
                await unitOfWork.SaveChangesAsync();

                // A successful save clears the flag set by the earlier missing-table path.
                _tableMissing = false;

                _logger.LogDebug(
                    "Tracked AI usage: {Provider}/{Model} — {InputTokens}in/{OutputTokens}out, est. ${Cost:F6}",
                    providerName, modelName, inputTokens, outputTokens, estimatedCost);
            }
            catch (Exception ex) when (
                ex.InnerException?.Message.Contains("no such table") == true)
            {
                // Shared by all instances through the static field, so one failure stops tracking
                // process-wide.
                _tableMissing = true;
                _logger.LogDebug("AI usage tracking disabled — AIUsageRecords table not found. Run migrations to enable.");
            }
            catch (Exception ex)
            {
                // Other failures are only logged; they never reach the AI call that triggered
                // tracking.
                _logger.LogWarning(ex,
                    "Failed to track AI usage for {Provider}/{Model}",
                    providerName, modelName);
            }
        });
    }
}
