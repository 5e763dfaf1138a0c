using RenlaRa.Application.Common;
using RenlaRa.Application.Subscriptions.DTOs;

namespace RenlaRa.Application.Subscriptions.Queries.GetDetectedSubscriptions;

/// <summary>
/// Query to get all detected subscriptions with optional filters.
/// </summary>
public record GetDetectedSubscriptionsQuery(
    Guid? AccountId = null,
    string? Status = null,
    string? Frequency = null,
    bool? IsBusiness = null,
    decimal MinConfidence = 0.5m,
    int? MaxResults = null,
    DateOnly? StartDate = null,
    DateOnly? EndDate = null) : IQuery<IReadOnlyList<DetectedSubscriptionDto>>;
