/*
 * Holds the state of one pending bank transaction row in a review grid and turns it into display
 * text, hex colour strings, icon keys and flags that the view binds to. Source-generated
 * observable properties carry the editable state: category, transfer, duplicate-match and Amazon
 * flags. Their NotifyPropertyChangedFor attributes re-raise change events for the computed
 * properties that read them, so bindings refresh when an input changes. Changes to selection,
 * expansion and category path are passed on to callback delegates that the owner sets.
 * ApplySuggestion and ApplySimilarPayee write a category, its source tag and a confidence into the
 * row, and CreateSplitLineDisplayRow builds a child row that points back at one split line of a
 * parent row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.Services;
using TransactionType = RenlaRa.Domain.Transactions.BusinessType;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class PendingTransactionRowViewModel : ObservableObject
{
    /// <summary>
    /// Setting this runs the generated OnIsSelectedChanged hook, which hands the row to
    /// OnSelectionChanged.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isExpanded;

    /// <summary>
    /// OnSelectedCategoryPathChanged clears this when the path is blanked, so callers set the id
    /// first and the path second.
    /// </summary>
    [ObservableProperty]
    private Guid? _selectedCategoryId;

    /// <summary>
    /// The formatted category path. When it is blank, the row counts as uncategorized unless it is
    /// split, a transfer or carries an AI suggestion.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUncategorized))]
    [NotifyPropertyChangedFor(nameof(CategoryDisplay))]
    private string? _selectedCategoryPath;

    /// <summary>
    /// A string tag such as "Rule" or "AI" naming where the category came from. Every badge, icon,
    /// brush, tooltip and Is...Categorized property matches on these exact strings, so a new tag
    /// must be added to each switch or it gets no badge and the gray brush.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategorySourceBadge))]
    [NotifyPropertyChangedFor(nameof(CategorySourceIcon))]
    [NotifyPropertyChangedFor(nameof(ShowCategorySourceBadge))]
    [NotifyPropertyChangedFor(nameof(CategorySourceBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(CategorySourceTooltip))]
    [NotifyPropertyChangedFor(nameof(IsRuleCategorized))]
    [NotifyPropertyChangedFor(nameof(IsRecentCategorized))]
    [NotifyPropertyChangedFor(nameof(IsAICategorized))]
    [NotifyPropertyChangedFor(nameof(IsHistoryCategorized))]
    [NotifyPropertyChangedFor(nameof(IsNSICategorized))]
    [NotifyPropertyChangedFor(nameof(IsSimilarCategorized))]
    [NotifyPropertyChangedFor(nameof(IsWebEnrichedCategorized))]
    private string? _categorySource;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRuleMatch))]
    private string? _matchedRuleName;

    /// <summary>
    /// ApplySuggestion replaces this list. HasSimilarPayees treats null and an empty list alike.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSimilarPayees))]
    private IReadOnlyList<SimilarPayeeMatch>? _similarPayees;

    /// <summary>
    /// ApplySuggestion sets this when no category was suggested or the confidence is below 0.5, and
    /// ApplySimilarPayee clears it when it applies a category.
    /// </summary>
    [ObservableProperty]
    private bool _requiresManualReview;

    [ObservableProperty]
    private string? _webSearchMetadata;

    /// <summary>
    /// A whole-number percentage made by multiplying a fractional score by 100 and truncating.
    /// </summary>
    [ObservableProperty]
    private int _suggestionConfidencePercent;

    /// <summary>
    /// A confirmed transfer flag. When an account name is also set, CategoryDisplay shows that name
    /// in brackets in place of any category.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryDisplay))]
    [NotifyPropertyChangedFor(nameof(ShowTransferInCategory))]
    [NotifyPropertyChangedFor(nameof(ShowTransferBadge))]
    private bool _isTransfer;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryDisplay))]
    private string? _transferAccountName;

    [ObservableProperty]
    private Guid? _transferAccountId;

    /// <summary>
    /// Shown with a leading asterisk, but only while no path is selected and the row is not a
    /// confirmed transfer.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryDisplay))]
    [NotifyPropertyChangedFor(nameof(HasAiSuggestedCategory))]
    private string? _aiSuggestedCategoryName;

    /// <summary>
    /// Null means the imported Description is shown, because DisplayDescription falls back to it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayDescription))]
    private string? _editableDescription;

    [ObservableProperty]
    private string? _memo;

    [ObservableProperty]
    private string? _payeeName;

    [ObservableProperty]
    private bool _createRule;

    [ObservableProperty]
    private TransactionType _transactionType;

    /// <summary>
    /// CanRequestAICategorization is the negation of this flag, so a binding can disable the
    /// request while it is set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanRequestAICategorization))]
    private bool _isCategorizingAI;

    /// <summary>
    /// The duplicate-match badge properties read both this flag and MatchConfidencePercent, so the
    /// two attribute lists name the same dependents and a change to either refreshes them all.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MatchTooltip))]
    [NotifyPropertyChangedFor(nameof(MatchBadgeText))]
    [NotifyPropertyChangedFor(nameof(MatchBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(IsHighConfidenceMatch))]
    [NotifyPropertyChangedFor(nameof(IsMediumConfidenceMatch))]
    [NotifyPropertyChangedFor(nameof(IsLowConfidenceMatch))]
    private bool _hasPotentialMatch;

    [ObservableProperty]
    private Guid? _potentialMatchId;

    /// <summary>
    /// A null confidence gives the badge text "M" and makes the high, medium and low flags all
    /// false, because any comparison on a null int? is false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MatchTooltip))]
    [NotifyPropertyChangedFor(nameof(MatchBadgeText))]
    [NotifyPropertyChangedFor(nameof(MatchBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(IsHighConfidenceMatch))]
    [NotifyPropertyChangedFor(nameof(IsMediumConfidenceMatch))]
    [NotifyPropertyChangedFor(nameof(IsLowConfidenceMatch))]
    private int? _matchConfidencePercent;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MatchTooltip))]
    private string? _matchType;

    /// <summary>
    /// The badge visibility flags and the tooltip check IsAmazonTransaction first.
    /// HasAmazonOrderMatch takes priority over IsAmazonSubscription in the text, brush and tooltip.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmazonMatchBadge))]
    [NotifyPropertyChangedFor(nameof(ShowAmazonMatchClickable))]
    [NotifyPropertyChangedFor(nameof(ShowAmazonNoMatchBadge))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeText))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchTooltip))]
    private bool _isAmazonTransaction;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmazonMatchBadge))]
    [NotifyPropertyChangedFor(nameof(ShowAmazonMatchClickable))]
    [NotifyPropertyChangedFor(nameof(ShowAmazonNoMatchBadge))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeText))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchTooltip))]
    private bool _hasAmazonOrderMatch;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AmazonMatchTooltip))]
    private string? _amazonOrderNumber;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmazonMatchBadge))]
    [NotifyPropertyChangedFor(nameof(ShowAmazonNoMatchBadge))]
    [NotifyPropertyChangedFor(nameof(ShowAmazonSubscriptionBadge))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeText))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchTooltip))]
    private bool _isAmazonSubscription;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AmazonMatchBadgeText))]
    [NotifyPropertyChangedFor(nameof(AmazonMatchTooltip))]
    private string? _amazonSubscriptionType;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AmazonMatchTooltip))]
    private string? _amazonSuggestedCategoryName;

    /// <summary>
    /// An auto-detected transfer that is not yet confirmed. ShowTransferBadge is true only while
    /// IsTransfer is still false, and ShowTransferInCategory is true when either flag is set.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTransferBadge))]
    [NotifyPropertyChangedFor(nameof(ShowTransferInCategory))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeText))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeTooltip))]
    private bool _isDetectedTransfer;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTransferBadge))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeText))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeTooltip))]
    private string? _detectedTransferAccountName;

    [ObservableProperty]
    private Guid? _detectedTransferAccountId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TransferBadgeTooltip))]
    private string? _detectedTransferAccountDigits;

    /// <summary>
    /// When set, the transfer badge turns amber, its text gets a leading "?" if an account name is
    /// known, and the tooltip asks the user to choose among matches.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TransferBadgeText))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeBrush))]
    [NotifyPropertyChangedFor(nameof(TransferBadgeTooltip))]
    private bool _needsTransferReview;

    /// <summary>
    /// Copied unchanged into split line display rows, so several rows can carry the same Id.
    /// </summary>
    public Guid Id { get; init; }
    public Guid AccountId { get; init; }
    /// <summary>Account display name.</summary>
    public string? AccountName { get; init; }

    /// <summary>
    /// Account ID of the linked counterpart account for bank transfers.
    /// Guid.Empty when there is no linked counterpart account.
    /// </summary>
    public Guid LinkedAccountId { get; init; } = Guid.Empty;

    /// <summary>
    /// Whether this transaction has no linked counterpart account.
    /// </summary>
    public bool IsImportedTransaction => LinkedAccountId == Guid.Empty;

    /// <summary>
    /// Init-only original text; edits go to EditableDescription instead.
    /// </summary>
    public string Description { get; init; } = string.Empty;
    public DateOnly Date { get; init; }
    /// <summary>
    /// Converts the date to midnight so that the shared FormatProvider date formatter can take a
    /// DateTime.
    /// </summary>
    public string DateDisplay => FormatProvider.FormatDate(Date.ToDateTime(TimeOnly.MinValue));
    /// <summary>
    /// Spent and Received hold the absolute outflow and the inflow separately, while Amount keeps
    /// the sign.
    /// </summary>
    public decimal? Spent { get; init; }
    public decimal? Received { get; init; }
    public decimal Amount { get; init; }

    /// <summary>
    /// The owner assigns these callbacks after construction. The change hooks null-check them, so
    /// they are optional, and they are still null while an object initializer runs.
    /// </summary>
    public Action<PendingTransactionRowViewModel>? OnSelectionChanged { get; set; }
    public Action<PendingTransactionRowViewModel>? OnExpandedChanged { get; set; }
    /// <summary>
    /// An optional transform applied to raw suggestion paths before they are stored. When it is
    /// null or returns null, the raw path is kept.
    /// </summary>
    public Func<string, string>? CategoryPathFormatter { get; set; }

    /// <summary>
    /// Example: an empty path, no splits and no transfer, but an AI name present, gives false,
    /// because the AI suggestion is shown instead.
    /// </summary>
    public bool IsUncategorized =>
        string.IsNullOrEmpty(SelectedCategoryPath) &&
        !IsSplit &&
        !IsTransfer &&
        !HasAiSuggestedCategory;

    public Action<PendingTransactionRowViewModel>? OnMemoEdited { get; set; }
    public Action<PendingTransactionRowViewModel>? OnPayeeEdited { get; set; }
    public Action<PendingTransactionRowViewModel>? OnCategoryChanged { get; set; }

    partial void OnIsSelectedChanged(bool value)
    {
        OnSelectionChanged?.Invoke(this);
    }

    partial void OnIsExpandedChanged(bool value)
    {
        OnExpandedChanged?.Invoke(this);
    }

    /// <summary>
    /// Blanking the path while an id is set also clears the id and the source, which refreshes the
    /// badge properties. The callback then fires for every path change, including those made by
    /// ApplySuggestion and ApplySimilarPayee.
    /// </summary>
    partial void OnSelectedCategoryPathChanged(string? oldValue, string? newValue)
    {
        if (string.IsNullOrWhiteSpace(newValue) && SelectedCategoryId.HasValue)
        {
            SelectedCategoryId = null;
            CategorySource = null;
        }

        OnCategoryChanged?.Invoke(this);
    }

    /// <summary>
    /// The short code drawn in the badge. "Manual" and unknown sources give null, which hides the
    /// badge through ShowCategorySourceBadge.
    /// </summary>
    public string? CategorySourceBadge => CategorySource switch
    {
        "Rule" => "R",
        "History" => "H",
        "NSI" => "N",
        "Recent" => "Rc",
        "Similar" => "S",
        "AI" => "AI",
        "WebEnriched" => "W",
        "Manual" => null, // No badge for manual
        _ => null
    };

    /// <summary>
    /// The icon key for the view, with the same null cases as the badge text.
    /// </summary>
    public string? CategorySourceIcon => CategorySource switch
    {
        "Rule" => "Filter",
        "History" => "History",
        "NSI" => "Building",
        "Recent" => "Clock",
        "Similar" => "People",
        "AI" => "Sparkle",
        "WebEnriched" => "Globe",
        "Manual" => null, // No icon for manual
        _ => null
    };

    public bool ShowCategorySourceBadge => !string.IsNullOrEmpty(CategorySourceBadge);
    public bool IsRuleCategorized => CategorySource == "Rule";
    public bool IsRecentCategorized => CategorySource == "Recent";
    public bool IsAICategorized => CategorySource == "AI";

    /// <summary>
    /// Unlike the badge text, this falls back to gray instead of null, so a brush exists even when
    /// no badge is shown.
    /// </summary>
    public string? CategorySourceBadgeBrush => CategorySource switch
    {
        "Rule" => "#3B82F6",      // Blue
        "History" => "#10B981",   // Green
        "NSI" => "#06B6D4",       // Cyan
        "Recent" => "#10B981",    // Green
        "Similar" => "#F59E0B",   // Amber
        "AI" => "#8B5CF6",        // Purple
        "WebEnriched" => "#EC4899", // Pink
        _ => "#64748B"            // Gray
    };

    /// <summary>
    /// "Manual" has a tooltip even though it has no badge or icon.
    /// </summary>
    public string? CategorySourceTooltip => CategorySource switch
    {
        "Rule" => "Category assigned by a rule",
        "History" => "Category from previous categorization of this payee",
        "NSI" => "Category from merchant database (NSI)",
        "Recent" => "Category from a similar recent transaction",
        "AI" => "Category suggested by AI",
        "WebEnriched" => "Category suggested by AI with web search",
        "Similar" => "Category from a similar payee",
        "Manual" => "Category set manually",
        _ => null
    };

    public bool HasRuleMatch => !string.IsNullOrEmpty(MatchedRuleName);
    /// <summary>
    /// The ?. operator yields null for a null list, and null &gt; 0 is false.
    /// </summary>
    public bool HasSimilarPayees => SimilarPayees?.Count > 0;

    public bool HasAiSuggestedCategory =>
        !string.IsNullOrEmpty(AiSuggestedCategoryName) &&
        string.IsNullOrEmpty(SelectedCategoryPath) &&
        !IsTransfer;

    /// <summary>
    /// The order is a named transfer, then the selected path, then the AI suggestion. Example:
    /// IsTransfer set with an empty account name and the path "Food:Groceries" shows
    /// "Food:Groceries".
    /// </summary>
    public string CategoryDisplay
    {
        get
        {
            // Transfer shows account name
            if (IsTransfer && !string.IsNullOrEmpty(TransferAccountName))
                return $"[{TransferAccountName}]";

            // Confirmed or AI category path
            if (!string.IsNullOrEmpty(SelectedCategoryPath))
                return SelectedCategoryPath;

            // AI suggested category (not yet accepted)
            if (!string.IsNullOrEmpty(AiSuggestedCategoryName))
                return $"*{AiSuggestedCategoryName}";

            return string.Empty;
        }
    }

    // Tags
    public List<string> Tags { get; set; } = new();

    /// <summary>
    /// Joins the tags with colons, e.g. ["a","b"] gives "a:b".
    /// </summary>
    public string TagsDisplay =>
        Tags.Count > 0 ? string.Join(":", Tags) : string.Empty;

    public bool HasTags => Tags.Count > 0;

    public string DisplayDescription => EditableDescription ?? Description;

    /// <summary>
    /// Tags has a plain setter with no notification, so this method raises the three changes
    /// itself. The list is stored as given, not copied.
    /// </summary>
    public void SetTags(List<string> tags)
    {
        Tags = tags;
        OnPropertyChanged(nameof(Tags));
        OnPropertyChanged(nameof(TagsDisplay));
        OnPropertyChanged(nameof(HasTags));
    }

    public bool CanRequestAICategorization => !IsCategorizingAI;

    public bool HasSuggestion { get; init; }
    public string? SuggestionText { get; init; }
    public Guid? SuggestedCategoryId { get; init; }
    public decimal? Confidence { get; init; }

    /// <summary>
    /// Owned by this row. Split line display rows reach it through ParentTransaction and
    /// SplitLineIndex.
    /// </summary>
    public ObservableCollection<SplitLineViewModel> Splits { get; } = new();

    // Invoice match for bill payment transactions
    public Guid? MatchedInvoiceId { get; init; }
    public string? MatchedInvoiceNumber { get; init; }
    public bool HasMatchedInvoice => MatchedInvoiceId.HasValue;

    public string? MatchTooltip
    {
        get
        {
            if (!HasPotentialMatch)
                return null;

            // Example: MatchType "Amount" and 85 give "Potential duplicate: Amount (85%
            // confidence)". A null type or confidence leaves that part empty.
            return $"Potential duplicate: {MatchType} ({MatchConfidencePercent}% confidence)";
        }
    }

    public string MatchBadgeText
    {
        get
        {
            if (!MatchConfidencePercent.HasValue)
                return "M";
            return $"{MatchConfidencePercent}%";
        }
    }

    public string MatchBadgeBrush
    {
        get
        {
            // The thresholds are 90 and above, then 70 to 89, then below 70. A null confidence
            // fails both comparisons and gets the last colour.
            if (MatchConfidencePercent >= 90)
                return "#10B981"; // Green - high confidence
            if (MatchConfidencePercent >= 70)
                return "#F59E0B"; // Amber - medium confidence
            return "#F97316"; // Orange - low confidence
        }
    }

    /// <summary>
    /// The three flags use the same 90 and 70 thresholds as MatchBadgeBrush and are false when
    /// there is no potential match.
    /// </summary>
    public bool IsHighConfidenceMatch => HasPotentialMatch && MatchConfidencePercent >= 90;
    public bool IsMediumConfidenceMatch => HasPotentialMatch && MatchConfidencePercent >= 70 && MatchConfidencePercent < 90;
    public bool IsLowConfidenceMatch => HasPotentialMatch && MatchConfidencePercent < 70;

    // Amazon Matching Properties

    /// <summary>
    /// Shows the Amazon match badge when the transaction was identified as an Amazon purchase.
    /// </summary>
    public bool ShowAmazonMatchBadge => IsAmazonTransaction;

    /// <summary>
    /// Gets the badge text: "Match" / "No Match" / subscription-type.
    /// </summary>
    public string AmazonMatchBadgeText
    {
        get
        {
            // A match wins over a subscription, and a subscription without a type shows
            // "Subscription".
            if (HasAmazonOrderMatch) return "Match";
            if (IsAmazonSubscription) return AmazonSubscriptionType ?? "Subscription";
            return "No Match";
        }
    }

    /// <summary>
    /// Gets the badge background brush: green for match, orange for no match, blue for subscription.
    /// </summary>
    public string AmazonMatchBadgeBrush
    {
        get
        {
            if (HasAmazonOrderMatch) return "#10B981"; // Green
            if (IsAmazonSubscription) return "#3B82F6"; // Blue
            return "#F97316"; // Orange
        }
    }

    /// <summary>
    /// Gets the tooltip text shown on hover over the Amazon match badge.
    /// </summary>
    public string? AmazonMatchTooltip
    {
        get
        {
            // Example: a subscription with a null type and the suggested category "Video" gives
            // "Amazon subscription: Recurring — suggested category: Video".
            if (!IsAmazonTransaction)
                return null;
            if (HasAmazonOrderMatch)
                return $"Amazon order matched: {AmazonOrderNumber}";
            if (IsAmazonSubscription)
            {
                var categoryHint = string.IsNullOrEmpty(AmazonSuggestedCategoryName) ? "" : $" — suggested category: {AmazonSuggestedCategoryName}";
                return $"Amazon subscription: {AmazonSubscriptionType ?? "Recurring"}{categoryHint}";
            }
            return "No matching Amazon order found - import Amazon order history";
        }
    }

    /// <summary>
    /// Shows the "click to view" indicator when order is matched.
    /// </summary>
    public bool ShowAmazonMatchClickable => IsAmazonTransaction && HasAmazonOrderMatch;

    /// <summary>
    /// Shows the "no order found" warning when Amazon transaction has no matched order.
    /// </summary>
    public bool ShowAmazonNoMatchBadge => IsAmazonTransaction && !HasAmazonOrderMatch && !IsAmazonSubscription;

    /// <summary>
    /// Shows the subscription/digital content badge (Amazon Prime, Kindle Unlimited, etc.)
    /// for recurring transactions with no matching order.
    /// </summary>
    public bool ShowAmazonSubscriptionBadge => IsAmazonTransaction && !HasAmazonOrderMatch && IsAmazonSubscription;

    // Transfer Handling Properties

    /// <summary>
    /// The TransactionCode value before any transfer auto-detection or manual conversion.
    /// </summary>
    public int OriginalTransactionCode { get; init; }

    /// <summary>
    /// True if this transaction was originally imported as a transfer (code 13).
    /// </summary>
    public bool WasImportedAsTransfer => OriginalTransactionCode == 13;

    /// <summary>
    /// True if the import pipeline auto-detected this as a transfer but it hasn't been confirmed yet.
    /// </summary>
    public bool ShowTransferBadge => IsDetectedTransfer && !IsTransfer;

    /// <summary>
    /// True if the category column should show transfer text.
    /// Shows when IsTransfer=true (confirmed/imported) OR IsDetectedTransfer=true (auto-detected, unconfirmed).
    /// </summary>
    public bool ShowTransferInCategory => IsTransfer || IsDetectedTransfer;

    /// <summary>
    /// Display text for the TransferBadgeText overlay.
    /// Returns the detected account name (prefixed with "?" when review is needed),
    /// or just "Transfer" as a fallback.
    /// </summary>
    public string TransferBadgeText
    {
        get
        {
            // Example: the name "Savings" with review needed gives "? → Savings". Without an
            // account name the text is "Transfer" whether or not review is needed.
            if (NeedsTransferReview && DetectedTransferAccountName != null)
                return $"? → {DetectedTransferAccountName}";
            if (DetectedTransferAccountName != null)
                return $"→ {DetectedTransferAccountName}";
            return "Transfer";
        }
    }

    /// <summary>
    /// Background brush for the transfer badge (amber for unconfirmed, blue for confirmed detected, orange for unresolved).
    /// </summary>
    public string TransferBadgeBrush
    {
        get
        {
            // The review flag is checked before the account name, so review shows amber even when
            // an account is known.
            if (NeedsTransferReview) return "#F59E0B";                             // Amber — NeedsReview
            if (DetectedTransferAccountName != null) return "#3B82F6";             // Blue — confirmed detected
            return "#F97316";                                                      // Orange — unresolved
        }
    }

    /// <summary>
    /// Tooltip for the transfer match badge.
    /// </summary>
    public string? TransferBadgeTooltip
    {
        get
        {
            // The cases in order: not detected gives null; no review, name or digits asks the user
            // to assign an account; digits alone names the last digits; a known name names the
            // account; review needed asks the user to choose among matches.
            if (!IsDetectedTransfer) return null;
            if (!NeedsTransferReview && DetectedTransferAccountName == null && DetectedTransferAccountDigits == null)
                return "Detected transfer - assign target account";
            if (!NeedsTransferReview && DetectedTransferAccountName == null)
                return $"Detected transfer to account ending in {DetectedTransferAccountDigits} - no matching account found";
            if (!NeedsTransferReview)
                return $"Detected transfer to {DetectedTransferAccountName}";
            return $"Multiple matching transactions found in {DetectedTransferAccountName} with different payees — click to choose";
        }
    }

    /// <summary>
    /// Tooltip for the transfer indicator.
    /// </summary>
    public string? TransferTooltip
    {
        get
        {
            // A confirmed transfer takes priority; otherwise the detected-transfer tooltip is
            // reused and may be null.
            if (IsTransfer && !string.IsNullOrEmpty(TransferAccountName))
                return $"Transfer to/from {TransferAccountName}";
            if (IsTransfer)
                return "Confirmed transfer";
            return TransferBadgeTooltip;
        }
    }

    // Banking Enhancement Properties
    public bool IsSplit => Splits.Count > 0;

    /// <summary>
    /// Tooltip items for split transactions - shows category and amount for each split
    /// </summary>
    public IReadOnlyList<SplitTooltipItem>? SplitTooltipItems
    {
        get
        {
            // Builds a new list on every read. A split without a category name shows
            // "Uncategorized", and the date slot is null.
            if (!IsSplit) return null;
            return Splits.Select(s => new SplitTooltipItem(
                s.CategoryName ?? "Uncategorized",
                s.Amount,
                s.Memo,
                null // Date not available for split line items
            )).ToList();
        }
    }

    /// <summary>
    /// Parent split rows hide the category editor because each split line holds its own category; a
    /// split line display row shows the editor again.
    /// </summary>
    public bool ShowCategoryEditor => !IsSplit || IsSplitLineDisplay;

    /// <summary>True if this row represents a single split line within a parent split transaction.</summary>
    public bool IsSplitLineDisplay { get; init; }

    /// <summary>For split line display rows: the index into parent.Splits this row represents.</summary>
    public int? SplitLineIndex { get; init; }

    /// <summary>For split line display rows: reference to the parent row.</summary>
    public PendingTransactionRowViewModel? ParentTransaction { get; init; }

    /// <summary>Gets the actual split line from the parent's collection for reading back edits.</summary>
    public SplitLineViewModel? SplitLine =>
        IsSplitLineDisplay && SplitLineIndex is not null && ParentTransaction is not null
            ? ParentTransaction.Splits.ElementAtOrDefault(SplitLineIndex.Value)
            : null;

    /// <summary>Creates a display row from a parent's split line with its own category/memo.</summary>
    public static PendingTransactionRowViewModel CreateSplitLineDisplayRow(PendingTransactionRowViewModel parent, int splitIndex, SplitLineViewModel split)
    {
        // Initializer order matters: SelectedCategoryId is set before SelectedCategoryPath, so a
        // split with an id but a blank name has its id cleared by OnSelectedCategoryPathChanged.
        // No callbacks are copied, so none fire here. Example: a split amount of -40 gives Spent
        // 40 and Received null, and 0 gives both null.
        return new PendingTransactionRowViewModel
        {
            Id = parent.Id,
            AccountId = parent.AccountId,
            AccountName = parent.AccountName,
            LinkedAccountId = parent.LinkedAccountId,
            Date = parent.Date,
            Description = parent.Description,
            Amount = split.Amount,
            Spent = split.Amount < 0 ? Math.Abs(split.Amount) : null,
            Received = split.Amount > 0 ? split.Amount : null,
            IsSplitLineDisplay = true,
            SplitLineIndex = splitIndex,
            ParentTransaction = parent,
            Status = parent.Status,
            SelectedCategoryId = split.CategoryId,
            SelectedCategoryPath = split.CategoryName,
            EditableDescription = parent.EditableDescription ?? parent.Description,
            Memo = split.Memo,
            PayeeName = parent.PayeeName,
            TransactionType = parent.TransactionType,
        };
    }

    /// <summary>
    /// A plain property; a display row copies the parent's status once, when it is created.
    /// </summary>
    public PendingTransactionStatus Status { get; set; }
    public bool IsExcluded => Status == PendingTransactionStatus.Excluded;
    /// <summary>
    /// A zero amount is neither income nor expense.
    /// </summary>
    public bool IsIncome => Amount > 0;
    public bool IsExpense => Amount < 0;

    // Category source helpers
    public bool IsHistoryCategorized => CategorySource == "History";
    public bool IsNSICategorized => CategorySource == "NSI";
    public bool IsSimilarCategorized => CategorySource == "Similar";
    public bool IsWebEnrichedCategorized => CategorySource == "WebEnriched";

    public void ApplySuggestion(TransactionSuggestion suggestion)
    {
        // Without a suggested category the category fields stay as they are; only the review flag
        // and, when the list is non-empty, the similar payees are updated.
        if (suggestion.SuggestedCategoryId.HasValue)
        {
            // The id is set before the path, so a blank formatted path clears the id again through
            // OnSelectedCategoryPathChanged.
            SelectedCategoryId = suggestion.SuggestedCategoryId;
            SelectedCategoryPath = CategoryPathFormatter?.Invoke(suggestion.SuggestedCategoryPath)
                ?? suggestion.SuggestedCategoryPath;
            // Example: a confidence of 0.876 gives 87, truncating toward zero.
            SuggestionConfidencePercent = (int)(suggestion.Confidence * 100);

            // Map suggestion source to display string
            CategorySource = suggestion.Source switch
            {
                SuggestionSource.Rule => "Rule",
                SuggestionSource.History => "History",
                SuggestionSource.NSI => "NSI",
                SuggestionSource.Similar => "Similar",
                SuggestionSource.AI => "AI",
                SuggestionSource.WebEnriched => "WebEnriched",
                _ => null
            };
            MatchedRuleName = suggestion.MatchedRuleName;
            // Assigned even when null, which drops earlier matches.
            SimilarPayees = suggestion.SimilarPayees;
            WebSearchMetadata = suggestion.WebSearchMetadata;
        }

        // Example: a category with confidence 0.49 needs review, while 0.5 does not.
        RequiresManualReview = !suggestion.SuggestedCategoryId.HasValue ||
                               suggestion.Confidence < 0.5m;

        // Applies a non-empty list whether or not a category was suggested, so a suggestion
        // without a category can still offer similar payees.
        if (suggestion.SimilarPayees?.Count > 0)
        {
            SimilarPayees = suggestion.SimilarPayees;
        }
    }

    public void ApplySimilarPayee(SimilarPayeeMatch match)
    {
        // A match without a category id leaves the row unchanged.
        if (match.CategoryId.HasValue)
        {
            SelectedCategoryId = match.CategoryId;
            // Falls back to the bare category name when no full path is given, then runs the
            // optional formatter.
            var path = match.CategoryPath ?? match.CategoryName;
            SelectedCategoryPath = CategoryPathFormatter?.Invoke(path) ?? path;
            CategorySource = "Similar";
            // Scaled like the suggestion confidence, e.g. a score of 0.92 gives 92.
            SuggestionConfidencePercent = (int)(match.SimilarityScore * 100);
            RequiresManualReview = false;
        }
    }
}
