using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Subscriptions;

/// <summary>
/// Repository interface for DetectedSubscription aggregate
/// </summary>
public interface IDetectedSubscriptionRepository : IRepository<DetectedSubscription, DetectedSubscriptionId>
{
    /// <summary>
    /// Gets all detected subscriptions for an account
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetByAccountAsync(AccountId accountId, CancellationToken ct = default);

    /// <summary>
    /// Gets subscriptions by status
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetByStatusAsync(SubscriptionStatus status, CancellationToken ct = default);

    /// <summary>
    /// Gets all active subscriptions
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetActiveAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets subscriptions for re-detection: Active, PendingReview, and Inactive.
    /// Includes Inactive so that ignored transactions can break out into new or belonging subscriptions.
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetForDetectionRefreshAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets overdue subscriptions (past expected charge date)
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetOverdueAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets subscriptions pending review (auto-detected, not yet confirmed)
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetPendingReviewAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets auto-demoted inactive subscriptions
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetInactiveAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets subscriptions within a date range (by NextExpectedDate)
    /// </summary>
    Task<IEnumerable<DetectedSubscription>> GetByDateRangeAsync(DateOnly? startDate, DateOnly? endDate, CancellationToken ct = default);
}
