namespace RenlaRa.Domain.Subscriptions;

/// <summary>
/// Status of a detected subscription
/// </summary>
public enum SubscriptionStatus
{
    /// <summary>
    /// Subscription is active and being tracked
    /// </summary>
    Active = 0,

    /// <summary>
    /// User has paused tracking this subscription
    /// </summary>
    Paused = 1,

    /// <summary>
    /// Subscription has been cancelled (no more charges)
    /// </summary>
    Cancelled = 2,

    /// <summary>
    /// User has dismissed this as not a subscription
    /// </summary>
    Dismissed = 3,

    /// <summary>
    /// Auto-detected candidate awaiting user review
    /// </summary>
    PendingReview = 4,

    /// <summary>
    /// Auto-detected subscription that has gone >9 months without charging
    /// </summary>
    Inactive = 5
}
