using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Statements;

/// <summary>
/// Strongly-typed identifier for StatementFetchProfile aggregate.
/// </summary>
public record StatementFetchProfileId : GuidStronglyTypedId
{
    /// <summary>
    /// Identifier wrapper; only New() generates a fresh value.
    /// </summary>
    public StatementFetchProfileId(Guid value) : base(value) { }
    public static StatementFetchProfileId New() => new(Guid.NewGuid());
    public static StatementFetchProfileId Empty => new(Guid.Empty);
    public static StatementFetchProfileId From(Guid value) => new(value);
}

/// <summary>
/// Statement fetch profile - configuration for automatic statement fetching.
/// Stores the URL and selectors needed to locate and parse statement links.
/// </summary>
public class StatementFetchProfile : AggregateRoot<StatementFetchProfileId>
{
    public AccountId AccountId { get; private set; } = null!;

    /// <summary>
    /// URL of the page containing statement links.
    /// </summary>
    public string StatementsPageUrl { get; private set; } = string.Empty;

    /// <summary>
    /// CSS selector to find statement links on the page.
    /// </summary>
    public string? StatementLinkSelector { get; private set; }

    /// <summary>
    /// CSS selector to find date text near each statement link.
    /// </summary>
    public string? DateTextSelector { get; private set; }

    /// <summary>
    /// Date format string for parsing dates (e.g., "MMMM dd, yyyy").
    /// </summary>
    public string? DateFormat { get; private set; }

    /// <summary>
    /// Last successful fetch timestamp.
    /// </summary>
    public DateTime? LastSuccessfulFetch { get; private set; }

    /// <summary>
    /// Last failed fetch timestamp.
    /// </summary>
    public DateTime? LastFailedFetch { get; private set; }

    /// <summary>
    /// Reason for last fetch failure.
    /// </summary>
    public string? FailureReason { get; private set; }

    /// <summary>
    /// Optional notes about this fetch profile.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Whether this profile is active and should be used for fetching.
    /// </summary>
    public bool IsActive { get; private set; }

    // EF Core constructor
    private StatementFetchProfile() { }

    private StatementFetchProfile(
        StatementFetchProfileId id,
        AccountId accountId,
        string statementsPageUrl)
        : base(id)
    {
        // Selectors and date format start null; fetching needs UpdateProfile to supply them.
        AccountId = accountId;
        StatementsPageUrl = statementsPageUrl;
        // New profiles are active at once.
        IsActive = true;
    }

    /// <summary>
    /// Creates a new statement fetch profile.
    /// </summary>
    public static StatementFetchProfile Create(
        AccountId accountId,
        string statementsPageUrl)
    {
        Guard.NotNull(accountId, nameof(accountId));
        Guard.NotNullOrWhiteSpace(statementsPageUrl, nameof(statementsPageUrl));
        // Same 2000-character limit as UpdateProfile; the two should stay equal.
        Guard.MaxLength(statementsPageUrl, 2000, nameof(statementsPageUrl));

        return new StatementFetchProfile(
            StatementFetchProfileId.New(),
            accountId,
            statementsPageUrl);
    }

    /// <summary>
    /// Updates the fetch profile configuration.
    /// </summary>
    public void UpdateProfile(
        string statementsPageUrl,
        string? linkSelector,
        string? dateTextSelector,
        string? dateFormat)
    {
        Guard.NotNullOrWhiteSpace(statementsPageUrl, nameof(statementsPageUrl));
        Guard.MaxLength(statementsPageUrl, 2000, nameof(statementsPageUrl));

        // Null clears a selector. Empty strings pass, because only the length is checked.
        if (linkSelector != null)
            Guard.MaxLength(linkSelector, 500, nameof(linkSelector));
        if (dateTextSelector != null)
            Guard.MaxLength(dateTextSelector, 500, nameof(dateTextSelector));
        if (dateFormat != null)
            Guard.MaxLength(dateFormat, 50, nameof(dateFormat));

        // All four settings are replaced together; passing null for any one clears it.
        StatementsPageUrl = statementsPageUrl;
        StatementLinkSelector = linkSelector;
        DateTextSelector = dateTextSelector;
        DateFormat = dateFormat;
        IncrementVersion();
    }

    /// <summary>
    /// Records a successful fetch.
    /// </summary>
    public void RecordSuccess()
    {
        LastSuccessfulFetch = DateTime.UtcNow;
        // LastFailedFetch is kept as history; only the reason is cleared. Compare the two
        // timestamps to tell which came last.
        FailureReason = null;
        IncrementVersion();
    }

    /// <summary>
    /// Records a failed fetch.
    /// </summary>
    public void RecordFailure(string reason)
    {
        Guard.NotNullOrWhiteSpace(reason, nameof(reason));
        // Reasons longer than 1000 characters throw instead of being truncated, so callers must
        // shorten long error text.
        Guard.MaxLength(reason, 1000, nameof(reason));
        LastFailedFetch = DateTime.UtcNow;
        FailureReason = reason;
        IncrementVersion();
    }

    /// <summary>
    /// Sets notes for this profile.
    /// </summary>
    public void SetNotes(string? notes)
    {
        // Null clears the notes, and an empty string is accepted.
        if (notes != null)
            Guard.MaxLength(notes, 1000, nameof(notes));
        Notes = notes;
        IncrementVersion();
    }

    /// <summary>
    /// Deactivates the profile (stops scheduled fetching).
    /// </summary>
    public void Deactivate()
    {
        // Unlike the subscription state methods, repeated calls throw here instead of being
        // ignored, so callers must check IsActive first.
        Guard.Require(IsActive, "Profile is already inactive.");
        IsActive = false;
        IncrementVersion();
    }

    /// <summary>
    /// Reactivates the profile (enables scheduled fetching).
    /// </summary>
    public void Activate()
    {
        Guard.Require(!IsActive, "Profile is already active.");
        IsActive = true;
        IncrementVersion();
    }
}
