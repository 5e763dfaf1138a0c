namespace RenlaRa.Application.Subscriptions.AI;

/// <summary>
/// Context for AI subscription analysis.
/// </summary>
public record SubscriptionAIContext(
    string RawPayee,
    string NormalizedPayee,
    decimal Amount,
    string CurrencyCode,
    int OccurrenceCount,
    int AverageIntervalDays,
    string? Category = null,
    string? AccountType = null);
