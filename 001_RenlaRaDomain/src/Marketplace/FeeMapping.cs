using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// Represents a user's mapping of a marketplace fee or service-charge identifier to an RenlaRa
/// category and/or account.
/// <para>
/// System-default mappings are installed at provision time for known built-in identifiers
/// (e.g., <c>REFERRALFEE</c> → <c>Marketplace:Fees</c>).
/// </para>
/// <para>
/// User mappings are created when the user confirms a suggested category or creates a rule
/// manually. When <see cref="IsAutoApproved"/> is <c>true</c>, the mapping is applied without
/// prompting.
/// </para>
/// </summary>
public class FeeMapping : AggregateRoot<FeeMappingId>
{
    /// <summary>
    /// The platform this mapping applies to, or <c>null</c> to apply across all platforms.
    /// </summary>
    public MarketplacePlatform? Platform { get; private set; }

    /// <summary>
    /// The normalised marketplace fee or service-charge identifier this mapping covers.
    /// </summary>
    public string MarketplaceKey { get; private set; } = null!;

    /// <summary>Determines how <see cref="MarketplaceKey"/> is compared against incoming identifiers.</summary>
    public FeeMappingMatchType MatchType { get; private set; }

    /// <summary>
    /// The RenlaRa <see cref="Category"/> (i.e., income/expense category) to which matching
    /// settlement lines are routed.
    /// </summary>
    public CategoryId TargetCategoryId { get; private set; } = null!;

    /// <summary>
    /// An optional <see cref="Account"/> override for mappings where the fee charge should be
    /// recorded against a specific account. Typically null for fee mappings.
    /// </summary>
    public AccountId? TargetAccountId { get; private set; }

    /// <summary>
    /// The settlement line category this mapping applies to.
    /// </summary>
    public SettlementLineCategory LineCategory { get; private set; }

    /// <summary>
    /// <c>true</c> for built-in mappings seeded at provision.
    /// </summary>
    public bool IsSystemDefault { get; private set; }

    /// <summary>
    /// <c>true</c> when the ingested settlement should be posted without user confirmation.
    /// User-initiated mappings default to true.
    /// </summary>
    public bool IsAutoApproved { get; private set; }

    /// <summary>Optional user-facing note shown in the UI (e.g., "Amazon referral fee → Fees").</summary>
    public string? Description { get; private set; }

    /// <summary>
    /// Relative precedence of this mapping; lower values take precedence.
    /// <para>
    /// System defaults are seeded at priority <c>100</c>. User mappings default to <c>200</c>.
    /// </para>
    /// </summary>
    public int Priority { get; private set; }

    /// <summary>Total number of settlement lines this mapping has been applied to.</summary>
    public int TimesApplied { get; private set; }

    /// <summary>UTC timestamp of the most recent application, or <c>null</c> if never applied.</summary>
    public DateTime? LastAppliedAt { get; private set; }

    // ── Constructors ──────────────────────────────────────────────────────────

    private FeeMapping() { }

    /// <summary>
    /// All factories go through this constructor so every new mapping gets a fresh identifier from
    /// the base type.
    /// </summary>
    private FeeMapping(FeeMappingId id) : base(id) { }

    // ── Factory methods ───────────────────────────────────────────────────────

    /// <summary>
    /// Creates a system-default mapping for a built-in marketplace identifier. Used during
    /// provisioning.
    /// </summary>
    /// <param name="marketplaceKey">Normalised identifier (e.g., <c>"REFERRALFEE"</c>).</param>
    /// <param name="targetCategoryId">The RenlaRa category to route the fee to.</param>
    /// <param name="lineCategory">The settlement line category this identifier normally belongs to.</param>
    /// <param name="platform">Platform scope; <c>null</c> for platform-agnostic defaults.</param>
    /// <param name="description">Optional seed note.</param>
    /// <param name="targetAccountId">Optional account override.</param>
    public static FeeMapping CreateDefault(
        string marketplaceKey,
        CategoryId targetCategoryId,
        SettlementLineCategory lineCategory,
        MarketplacePlatform? platform = null,
        string? description = null,
        AccountId? targetAccountId = null)
    {
        // Empty or whitespace keys are rejected because a blank key would never match a normalised
        // identifier.
        Guard.NotNullOrWhiteSpace(marketplaceKey, nameof(marketplaceKey));
        Guard.NotNull(targetCategoryId, nameof(targetCategoryId));

        // Defaults are always exact-match, auto-approved and priority 100, so they outrank user
        // rules at 200 when lower wins.
        return new FeeMapping(FeeMappingId.New())
        {
            MarketplaceKey = marketplaceKey,
            TargetCategoryId = targetCategoryId,
            LineCategory = lineCategory,
            Platform = platform,
            MatchType = FeeMappingMatchType.Exact,
            IsSystemDefault = true,
            IsAutoApproved = true,
            Description = description,
            Priority = 100,
            TargetAccountId = targetAccountId
        };
    }

    /// <summary>
    /// Creates a user-defined mapping triggered by confirming a suggestion or creating a rule manually.
    /// </summary>
    public static FeeMapping CreateUserRule(
        string marketplaceKey,
        CategoryId targetCategoryId,
        SettlementLineCategory lineCategory,
        FeeMappingMatchType matchType,
        MarketplacePlatform? platform = null,
        bool autoApprove = true)
    {
        // The same key and category checks as defaults apply, so user rules cannot be created
        // without a routing target.
        Guard.NotNullOrWhiteSpace(marketplaceKey, nameof(marketplaceKey));
        Guard.NotNull(targetCategoryId, nameof(targetCategoryId));

        // User rules get priority 200, and the description and account override stay null until
        // set elsewhere.
        return new FeeMapping(FeeMappingId.New())
        {
            MarketplaceKey = marketplaceKey,
            TargetCategoryId = targetCategoryId,
            LineCategory = lineCategory,
            Platform = platform,
            MatchType = matchType,
            IsSystemDefault = false,
            IsAutoApproved = autoApprove,
            Priority = 200
        };
    }

    // ── Domain behaviour ──────────────────────────────────────────────────────

    /// <summary>
    /// Increments <see cref="TimesApplied"/> and stamps <see cref="LastAppliedAt"/>.
    /// </summary>
    public void RecordUsage()
    {
        // Usage counting leaves the version unchanged, unlike retargeting or toggling approval.
        TimesApplied++;
        // Stamped in UTC; it stays null only while the counter is still zero.
        LastAppliedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Retargets this mapping to a different category and/or account.
    /// </summary>
    public void UpdateTarget(CategoryId categoryId, AccountId? accountId = null)
    {
        // A null account is allowed and clears any previous override, since the account is always
        // overwritten.
        Guard.NotNull(categoryId, nameof(categoryId));
        TargetCategoryId = categoryId;
        TargetAccountId = accountId;
        // The version is bumped after both targets change, so one retarget counts as one revision.
        IncrementVersion();
    }

    /// <summary>Toggles auto-approve behaviour.</summary>
    public void SetAutoApproved(bool autoApproved)
    {
        // The version is bumped even when the value does not change.
        IsAutoApproved = autoApproved;
        IncrementVersion();
    }
}
