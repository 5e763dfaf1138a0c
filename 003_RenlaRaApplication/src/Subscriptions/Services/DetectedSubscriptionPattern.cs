/*
 * Holds one recurring payment pattern as a record: the payee, the account, amount statistics, the
 * schedule frequency, the observed date range, a confidence score and the IDs of the matching
 * transactions.
 */
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Subscriptions.Services;

public record DetectedSubscriptionPattern
{
    public required string NormalizedPayeeName { get; init; }
    public string? RawPayeeName { get; init; }
    public required Guid AccountId { get; init; }
    public required decimal AverageAmount { get; init; }
    public required string CurrencyCode { get; init; }
    public required decimal AmountVariance { get; init; }
    public required bool IsVariableAmount { get; init; }
    public required ScheduleFrequency Frequency { get; init; }
    public required int AverageIntervalDays { get; init; }
    public required DateOnly FirstSeenDate { get; init; }
    public required DateOnly LastSeenDate { get; init; }
    public required int OccurrenceCount { get; init; }
    public required decimal ConfidenceScore { get; init; }
    public required List<Guid> MatchingTransactionIds { get; init; }
    public Guid? CategoryId { get; init; }
    public bool IsBusiness { get; init; }
    /// <summary>
    /// Unlike the init-only members above, these last three properties have public setters, so they
    /// can still be changed after the record is created.
    /// </summary>
    public string? EnrichedPayeeName { get; set; }
    public bool ShouldDismiss { get; set; }
    public string? AISource { get; set; }
}
