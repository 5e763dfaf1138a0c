using RenlaRa.Domain.Subscriptions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Subscriptions.Services;

/// <summary>
/// Detects recurring charges that look like subscriptions from plain transaction history.
/// Deliberately separate from <see cref="SubscriptionReconciliationService"/>: that engine
/// scores transactions against a *user-entered* list of known subscriptions. This one finds
/// candidates nobody has entered — the "nuisance charges" and forgotten subscriptions —
/// and then reconciles newly detected candidates against the ones already tracked, so a
/// second run never duplicates a subscription the user has already seen.
/// </summary>
public interface ISubscriptionDetectionService
{
    /// <summary>
    /// Groups transactions by normalized payee + amount bucket, keeps groups with enough
    /// occurrences, and tests each group's timing for a recurring cadence. Pure: no DB,
    /// no persistence — the caller owns queueing and the user confirms.
    /// </summary>
    List<DetectedSubscriptionPattern> Detect(IEnumerable<Transaction> transactions);

    /// <summary>
    /// Splits detected candidates into genuinely new ones and ones that already correspond
    /// to a tracked subscription (so the UI can link to the existing record or mark it
    /// "already tracked" instead of offering to create a duplicate).
    /// </summary>
    SubscriptionReconciliationResult Reconcile(
        List<DetectedSubscriptionPattern> detectedPatterns,
        List<DetectedSubscription> existingSubscriptions);
}
