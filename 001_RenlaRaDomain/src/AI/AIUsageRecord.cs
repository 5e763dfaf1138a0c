using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.AI;

/// <summary>
/// Records a single AI usage event for cost tracking.
/// </summary>
public class AIUsageRecord : AggregateRoot<AIUsageRecordId>
{
    /// <summary>
    /// Provider name (e.g., "Claude", "Gemini", "OpenAI", "LocalLlama").
    /// </summary>
    public string ProviderName { get; private set; } = null!;

    /// <summary>
    /// Model name used (e.g., "claude-3-haiku-20240307", "gemini-2.0-flash").
    /// </summary>
    public string ModelName { get; private set; } = null!;

    /// <summary>
    /// The feature that triggered the usage.
    /// </summary>
    public AIUsageFeature Feature { get; private set; }

    /// <summary>
    /// Input tokens consumed.
    /// </summary>
    public int InputTokens { get; private set; }

    /// <summary>
    /// Output tokens generated.
    /// </summary>
    public int OutputTokens { get; private set; }

    /// <summary>
    /// Total tokens consumed (input + output).
    /// </summary>
    public int TotalTokens { get; private set; }

    /// <summary>
    /// Estimated cost in USD.
    /// </summary>
    public decimal EstimatedCostUsd { get; private set; }

    /// <summary>
    /// When the usage occurred.
    /// </summary>
    public DateTime OccurredAt { get; private set; }

    // Required by EF Core
    private AIUsageRecord() { }

    /// <summary>
    /// Creates a new usage record.
    /// </summary>
    public static AIUsageRecord Create(
        string providerName,
        string modelName,
        AIUsageFeature feature,
        int inputTokens,
        int outputTokens,
        decimal estimatedCostUsd)
    {
        // The ID constructor is private and used only here, so every record gets a fresh ID and a
        // UTC timestamp taken at creation.
        var record = new AIUsageRecord(AIUsageRecordId.New())
        {
            ProviderName = providerName,
            ModelName = modelName,
            Feature = feature,
            InputTokens = inputTokens,
            OutputTokens = outputTokens,
            TotalTokens = inputTokens + outputTokens,
            EstimatedCostUsd = estimatedCostUsd,
            OccurredAt = DateTime.UtcNow
        };
        return record;
    }

    private AIUsageRecord(AIUsageRecordId id) : base(id) { }
}
