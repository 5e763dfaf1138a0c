/*
 * Reports the outcome of a reconciliation pass as three lists of detected subscriptions: new ones,
 * updated ones, and those whose lifecycle changed.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Services;

public record SubscriptionReconciliationResult
{
    public required List<DetectedSubscription> NewSubscriptions { get; init; }
    public required List<DetectedSubscription> UpdatedSubscriptions { get; init; }
    public required List<DetectedSubscription> LifecycleChangedSubscriptions { get; init; }
}
