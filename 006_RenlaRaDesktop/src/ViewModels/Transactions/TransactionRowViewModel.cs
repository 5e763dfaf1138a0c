using AppSplitDto = RenlaRa.Application.Transactions.DTOs.TransactionSplitDto;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Transactions;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel representing a single transaction row in the transaction list.
/// </summary>
public partial class TransactionRowViewModel : ViewModelBase
{
    public Guid Id { get; }

    [ObservableProperty]
    private DateTime _date;

    [ObservableProperty]
    private string _payee = string.Empty;

    /// <summary>
    /// Gets the original (raw) payee name as imported.
    /// </summary>
    public string? PayeeOriginalName { get; private set; }

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private string? _category;

    [ObservableProperty]
    private string _accountName = string.Empty;

    /// <summary>
    /// Gets the account ID this transaction belongs to.
    /// </summary>
    public Guid AccountId { get; private init; }

    /// <summary>
    /// Gets when the transaction was created.
    /// </summary>
    public DateTime CreatedAt { get; private set; }

    /// <summary>
    /// Gets the creation timestamp display string.
    /// </summary>
    public string CreatedAtDisplay => CreatedAt != default
        ? $"Created: {CreatedAt.ToLocalTime():MM/dd/yyyy h:mm tt}"
        : "Created: Unknown";

    /// <summary>
    /// Gets the transfer account ID as provided by the DTO.
    /// </summary>
    public Guid? DtoTransferAccountId { get; private set; }

    /// <summary>
    /// Gets the ID of the paired transfer transaction.
    /// </summary>
    public Guid? TransferPairId { get; private set; }

    [ObservableProperty]
    private TransactionStatus _status;

    [ObservableProperty]
    private bool _isAISuggested;

    [ObservableProperty]
    private string? _memo;
    [ObservableProperty]
    private string? _checkNumber;

    [ObservableProperty]
    private string? _reference;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUncategorized))]
    [NotifyPropertyChangedFor(nameof(NeedsAttention))]
    [NotifyPropertyChangedFor(nameof(CategoryDisplay))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeEffective))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeIcon))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeTooltip))]
    private bool _isTransfer;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryDisplay))]
    private string? _transferAccountName;

    [ObservableProperty]
    private bool _hasBrokenTransferLink;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeEffective))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeIcon))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeTooltip))]
    private bool _isBusiness;

    /// <summary>
    /// This value is kept apart from IsBusiness and is copied to split-line rows. Only the DTO
    /// constructor and the split-line factory set it.
    /// </summary>
    public string BusinessType { get; private set; } = "Personal";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeEffective))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeIcon))]
    [NotifyPropertyChangedFor(nameof(CategoryUsageTypeTooltip))]
    private string? _categoryUsageType;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAttachments))]
    private int _attachmentCount;

    [ObservableProperty]
    private decimal? _runningBalance;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isChecked;

    public ObservableCollection<CategoryItem> AvailableCategories { get; } = new();

    [ObservableProperty]
    private Guid? _categoryId;

    [ObservableProperty]
    private Guid? _transferAccountId;

    [ObservableProperty]
    private bool _isEditing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowInlineSaveButtons))]
    private bool _isDirty;

    [ObservableProperty]
    private bool _isNewRow;

    [ObservableProperty]
    private bool _hasValidationErrors;

    [ObservableProperty]
    private string? _validationMessage;

    // Backing fields for original values (for cancel/revert)
    private DateTime _originalDate;
    private string _originalPayee = string.Empty;
    private decimal _originalAmount;
    private string? _originalCategory;
    private Guid? _originalCategoryId;
    private string? _originalCheckNumber;
    private string? _originalMemo;
    private bool _originalIsBusiness;
    private bool _originalIsTransfer;
    private Guid? _originalTransferAccountId;

    /// <summary>
    /// Gets whether the original transaction was a transfer (before any edits).
    /// </summary>
    public bool OriginalIsTransfer => _originalIsTransfer;

    // Public accessors for original values (used by service layer for cascade updates)
    public DateTime OriginalDate => _originalDate;
    public decimal OriginalAmount => _originalAmount;
    public string? OriginalPayee => _originalPayee;
    public string? OriginalMemo => _originalMemo;
    public Guid? OriginalCategoryId => _originalCategoryId;
    public string? OriginalCheckNumber => _originalCheckNumber;
    public bool OriginalIsBusiness => _originalIsBusiness;
    public Guid? OriginalTransferAccountId => _originalTransferAccountId;

    /// <summary>
    /// Gets or sets the charge (money out) amount. Returns 0 if the transaction is a credit.
    /// </summary>
    public decimal Charge
    {
        // A charge is reported as a positive number. For example, an amount of -42.50 gives a
        // charge of 42.50 and a credit of 0.
        get => Amount < 0 ? Math.Abs(Amount) : 0;
        set
        {
            // Negative input is clamped to zero. The sign comes from which column is set, not from
            // the value typed.
            if (value < 0)
                value = 0;

            if (value > 0)
            {
                // Setting a charge means money is going out - negative amount
                Amount = -value;
            }
            else if (Credit == 0)
            {
                // If both charge and credit are 0, set amount to 0
                Amount = 0;
            }

            // These notifications are raised even when the amount did not change, for example when
            // 0 is set on a credit row. That keeps the edited cell in step with the bound value.
            OnPropertyChanged(nameof(Charge));
            OnPropertyChanged(nameof(ChargeDisplay));
        }
    }

    /// <summary>
    /// Gets or sets the credit (money in) amount. Returns 0 if the transaction is a charge.
    /// </summary>
    public decimal Credit
    {
        get => Amount > 0 ? Amount : 0;
        set
        {
            if (value < 0)
                value = 0;

            // Mirror of the charge setter: a positive credit replaces the amount, so entering a
            // credit on a charge row turns it into a deposit.
            if (value > 0)
            {
                // Setting a credit means money is coming in - positive amount
                Amount = value;
            }
            else if (Charge == 0)
            {
                // If both charge and credit are 0, set amount to 0
                Amount = 0;
            }

            OnPropertyChanged(nameof(Credit));
            OnPropertyChanged(nameof(CreditDisplay));
        }
    }

    /// <summary>
    /// Gets the charge display string (empty if 0).
    /// </summary>
    public string ChargeDisplay => Charge > 0 ? Charge.ToString("N2") : string.Empty;

    /// <summary>
    /// Gets the credit display string (empty if 0).
    /// </summary>
    public string CreditDisplay => Credit > 0 ? Credit.ToString("N2") : string.Empty;

    /// <summary>
    /// Callback to be invoked when inline save is requested.
    /// </summary>
    public Func<TransactionRowViewModel, Task>? OnSaveRequested { get; set; }

    /// <summary>
    /// Function to look up account name by ID for resolving transfer account names.
    /// </summary>
    public Func<Guid, string>? AccountNameLookup { get; set; }

    /// <summary>
    /// Action to be invoked when inline editing is cancelled.
    /// </summary>
    public Action<TransactionRowViewModel>? OnDiscardRequested { get; set; }

    /// <summary>
    /// Action to be invoked when editing of the amount is complete.
    /// </summary>
    public Action? OnAmountEditComplete { get; set; }

    /// <summary>
    /// Formatted date for display.
    /// </summary>
    public string DateDisplay => Date.ToString("MM/dd/yy");

    public bool IsUncategorized
    {
        get
        {
            // A transfer is never reported as uncategorized, whatever its category fields hold.
            if (IsTransfer) return false;
            // A plain row counts as uncategorized when the category name is null or empty. Split
            // rows are checked below by IDs instead of names.
            if (!IsSplit && !IsSplitLineDisplay)
                return string.IsNullOrEmpty(Category);
            // A split parent is uncategorized if any of its lines lacks a category ID. When there
            // are no split DTOs, this check yields false.
            if (IsSplit)
                return SplitDtos?.Any(s => !s.CategoryId.HasValue) == true;
            // Only split-line display rows reach this point. They are judged by CategoryId, which
            // comes from the split DTO and is null when no DTO was supplied.
            return !CategoryId.HasValue;
        }
    }

    /// <summary>
    /// True when this transaction needs user attention: uncategorized.
    /// </summary>
    public bool NeedsAttention =>
        IsUncategorized;

    /// <summary>
    /// Display text for category column. Shows transfer account name or category name.
    /// </summary>
    public string CategoryDisplay
    {
        get
        {
            // The transfer label is used only once an account name is known. Until then, a
            // transfer falls through to the category text.
            if (IsTransfer && !string.IsNullOrEmpty(TransferAccountName))
            {
                return $"[{TransferAccountName}]";
            }

            // A split parent with no category name of its own shows "Split". Split-line rows skip
            // this and show their own line's category.
            if (IsSplit && !IsSplitLineDisplay && string.IsNullOrEmpty(Category))
                return "Split";
            return Category ?? "Uncategorized";
        }
    }

    /// <summary>
    /// Status icon based on transaction status.
    /// </summary>
    public string StatusIcon => Status switch
    {
        TransactionStatus.Reconciled => "R",
        TransactionStatus.Cleared => "C",
        TransactionStatus.Pending => "P",
        _ => ""
    };

    /// <summary>
    /// Status tooltip based on transaction status.
    /// </summary>
    public string StatusTooltip => Status switch
    {
        TransactionStatus.Reconciled => "Reconciled",
        TransactionStatus.Cleared => "Cleared",
        TransactionStatus.Pending => "Pending",
        _ => ""
    };

    /// <summary>
    /// Gets a boolean indicating if the transaction is reconciled.
    /// </summary>
    public bool IsReconciled => Status == TransactionStatus.Reconciled;

    /// <summary>
    /// Gets a boolean indicating if the transaction was imported from an external source.
    /// </summary>
    public bool IsImported { get; private init; }

    /// <summary>
    /// Gets the source of the transaction import (e.g., "Plaid", "QIF", "OFX", etc.)
    /// </summary>
    public string? ImportSource { get; private init; }

    /// <summary>
    /// Gets an icon path or identifier for the source type.
    /// </summary>
    public string SourceIcon => IsImported
        ? (ImportSource?.Equals("Plaid", StringComparison.OrdinalIgnoreCase) == true
            ? "Flash"
            : "Document")
        : "Edit";

    /// <summary>
    /// Gets a tooltip description for the transaction source.
    /// </summary>
    public string SourceTooltip => IsImported
        ? (ImportSource?.Equals("Plaid", StringComparison.OrdinalIgnoreCase) == true
            ? "Downloaded from bank"
            : $"Imported from {ImportSource ?? "file"}")
        : "Manual entry";

    /// <summary>
    /// Gets whether this transaction has one or more linked invoices.
    /// </summary>
    public bool HasLinkedInvoice => LinkedInvoices.Count > 0;

    /// <summary>
    /// Display string for the linked invoice indicator.
    /// Single link: invoice number (e.g. "#1042").
    /// Multiple links: "N invoices".
    /// Empty when not linked.
    /// </summary>
    public string LinkedInvoiceNumber => LinkedInvoices.Count switch
    {
        0 => string.Empty,
        1 => LinkedInvoices[0].InvoiceNumber,
        _ => $"{LinkedInvoices.Count} invoices"
    };

    /// <summary>
    /// Tooltip listing all linked invoice numbers.
    /// </summary>
    public string LinkedInvoiceTooltip => LinkedInvoices.Count switch
    {
        0 => string.Empty,
        1 => $"Linked to invoice {LinkedInvoices[0].InvoiceNumber}",
        _ => $"Linked to invoices: {string.Join(", ", LinkedInvoices.Select(l => l.InvoiceNumber))}"
    };

    /// <summary>
    /// Show a warning if the date seems odd (future or > 1 year old).
    /// </summary>
    public bool HasDateWarning
    {
        get
        {
            var today = DateTime.Today;
            // The date carries a time part and is compared with today at midnight. A date up to
            // and including tomorrow at midnight raises no warning, nor does one exactly a year
            // back.
            return Date > today.AddDays(1) || Date < today.AddYears(-1);
        }
    }

    /// <summary>
    /// Tooltip text for date warning.
    /// </summary>
    public string? DateWarningMessage
    {
        get
        {
            var today = DateTime.Today;
            // The future check runs first. Any date matches at most one of the two cases, so the
            // order only decides which message wins if the thresholds change.
            if (Date > today.AddDays(1))
                return "Date is in the future";
            if (Date < today.AddYears(-1))
                return "Date is more than a year old";
            return null;
        }
    }

    /// <summary>
    /// Gets a boolean indicating if the transaction has attachments.
    /// </summary>
    public bool HasAttachments => AttachmentCount > 0;

    /// <summary>
    /// Flag to control whether the inline save/discard buttons are shown.
    /// </summary>
    public bool RequiresConfirmation { get; set; }

    /// <summary>
    /// Gets whether inline save/discard buttons should be shown.
    /// Only true when dirty AND confirmation is required.
    /// </summary>
    public bool ShowInlineSaveButtons => IsDirty && RequiresConfirmation;

    /// <summary>
    /// Gets the effective business type based on the current IsBusiness flag.
    /// </summary>
    private string EffectiveBusinessType => IsBusiness ? "Business" : "Personal";

    /// <summary>
    /// Gets the effective business/personal/transfer type based on the current IsBusiness/IsTransfer flags.
    /// </summary>
    public string CategoryUsageTypeEffective => IsTransfer ? "Transfer" : EffectiveBusinessType;

    /// <summary>
    /// Gets the icon for the business/personal/transfer indicator.
    /// </summary>
    public string CategoryUsageTypeIcon =>
        IsTransfer ? "⇄" : EffectiveBusinessType == "Business" ? "B" : "P";

    /// <summary>
    /// Gets the tooltip for the business/personal/transfer indicator.
    /// </summary>
    public string CategoryUsageTypeTooltip =>
        IsTransfer ? $"Transfer to {TransferAccountName ?? "another account"}" : EffectiveBusinessType == "Business" ? "Business" : "Personal";

    // Split-related properties
    public bool IsSplit { get; private set; }
    public IReadOnlyList<SplitTooltipItem>? SplitTooltipItems { get; private set; }
    public IReadOnlyList<AppSplitDto>? SplitDtos { get; private set; }

    /// <summary>
    /// Updates the category name for a specific split line, used after inline split creation.
    /// </summary>
    public void UpdateSplitTooltipCategory(int splitIndex, string? categoryName)
    {
        // An index out of range, or a row with no split items, is ignored rather than throwing.
        if (SplitTooltipItems == null || splitIndex < 0 || splitIndex >= SplitTooltipItems.Count)
            return;
        // The list is copied and replaced rather than changed in place, because the stored value
        // is an IReadOnlyList. Records are updated with a 'with' copy.
        var item = new List<SplitTooltipItem>(SplitTooltipItems);
        item[splitIndex] = item[splitIndex] with { CategoryName = categoryName };
        SplitTooltipItems = item;
    }

    // Split line display support
    public bool IsSplitLineDisplay { get; init; }

    /// <summary>
    /// The index of this split line in the split collection (0-based).
    /// </summary>
    public int? SplitLineIndex { get; init; }

    /// <summary>
    /// The ID of the underlying TransactionSplit entity (not the split DTO).
    /// </summary>
    public Guid? SplitId { get; init; }

    public TransactionRowViewModel? ParentTransaction { get; init; }

    /// <summary>
    /// Creates a display row for a split line. Used when ExpandSplits is enabled.
    /// </summary>
    /// <param name="parent">The parent transaction.</param>
    /// <param name="splitIndex">The index of the split (0-based).</param>
    /// <param name="split">The split tooltip item.</param>
    /// <param name="splitDto">The corresponding split DTO for this line (optional, used for memo lookup).</param>
    public static TransactionRowViewModel CreateSplitLineDisplayRow(TransactionRowViewModel parent, int splitIndex, SplitTooltipItem split, AppSplitDto? splitDto = null)
    {
        // The row is built with the parameterless constructor, so each line row gets a new random
        // Id rather than the parent's Id. Its original values are not captured, so they stay at
        // their defaults until BeginEdit runs.
        return new TransactionRowViewModel
        {
            Date = parent.Date,
            Payee = parent.Payee,
            Amount = split.Amount,
            Category = split.CategoryName,
            CategoryId = splitDto?.CategoryId,
            AccountId = parent.AccountId,
            AccountName = parent.AccountName,
            Status = parent.Status,
            Memo = split.Memo ?? parent.Memo,
            IsBusiness = splitDto?.BusinessType == "Business" || (splitDto == null && parent.IsBusiness),
            BusinessType = splitDto?.BusinessType ?? parent.BusinessType,
            CategoryUsageType = split.CategoryUsageType,
            CheckNumber = parent.CheckNumber,
            Reference = parent.Reference,
            IsImported = parent.IsImported,
            ImportSource = parent.ImportSource,
            IsSplitLineDisplay = true,
            SplitLineIndex = splitIndex,
            SplitId = splitDto?.Id,
            ParentTransaction = parent,
            IsAISuggested = parent.IsAISuggested,
            AttachmentCount = parent.AttachmentCount,
            CategoryMethod = parent.CategoryMethod,
            TagNames = parent.TagNames,
        };
    }

    /// <summary>
    /// Shows whether the AI suggested this category (to show visual confidence).
    /// </summary>
    public bool ShowAISuggestedIcon => IsAISuggested && !string.IsNullOrEmpty(Category);

    /// <summary>
    /// Gets the categorization confidence score (0-1) for display.
    /// </summary>
    public decimal? CategoryConfidence { get; private set; }

    /// <summary>
    /// Gets the method used to categorize (Manual, Rule, History, XGBoost, Similar).
    /// </summary>
    public string? CategoryMethod { get; private set; }

    /// <summary>
    /// Gets the tag names for this transaction as a delimited string for display.
    /// </summary>
    public string TagsDisplay
    {
        get
        {
            return TagNames.Count > 0 ? string.Join(", ", TagNames) : string.Empty;
        }
    }

    /// <summary>
    /// Gets whether this transaction has any tags.
    /// </summary>
    public bool HasTags => TagNames.Count > 0;

    /// <summary>
    /// Sets the list of tag names for this transaction.
    /// </summary>
    /// <param name="tagNames">List of tag names to set.</param>
    public void SetTags(string[] tagNames)
    {
        // This overload copies the array into a new list.
        TagNames = tagNames.ToList();
        OnPropertyChanged(nameof(TagNames));
        OnPropertyChanged(nameof(TagsDisplay));
        OnPropertyChanged(nameof(HasTags));
    }

    /// <summary>
    /// Sets the list of tag names for this transaction.
    /// </summary>
    /// <param name="tagNames">List of tag names to set.</param>
    public void SetTags(List<string> tagNames)
    {
        // This overload keeps the caller's list itself, so later changes by the caller show up
        // here without a change notification.
        TagNames = tagNames;
        OnPropertyChanged(nameof(TagNames));
        OnPropertyChanged(nameof(TagsDisplay));
        OnPropertyChanged(nameof(HasTags));
    }

    /// <summary>
    /// Gets the list of tag names for binding.
    /// </summary>
    public List<string> TagNames { get; set; } = new();

    /// <summary>
    /// Invoices linked to this transaction.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLinkedInvoice))]
    [NotifyPropertyChangedFor(nameof(LinkedInvoiceNumber))]
    [NotifyPropertyChangedFor(nameof(LinkedInvoiceTooltip))]
    private IReadOnlyList<InvoiceLinkSummary> _linkedInvoices = Array.Empty<InvoiceLinkSummary>();

    /// <summary>
    /// Gets a display string showing score and method for tooltip/display.
    /// </summary>
    public string? CategoryScoreBadge
    {
        get
        {
            // No badge is shown without both a confidence value and a category name, so rows whose
            // category was cleared lose the badge.
            if (!CategoryConfidence.HasValue || string.IsNullOrEmpty(Category))
                return null;

            // The cast truncates rather than rounds, so a confidence of 0.876 shows as "87%" and
            // 0.999 shows as "99%".
            var percentage = (int)(CategoryConfidence.Value * 100);
            return $"{percentage}%";
        }
    }

    /// <summary>
    /// Gets whether to show the score badge.
    /// </summary>
    public bool ShowCategoryScoreBadge =>
        !string.IsNullOrEmpty(CategoryScoreBadge) && !IsTransfer;

    /// <summary>
    /// Gets the brush key for the category score badge color based on the categorization method.
    /// </summary>
    public string? CategoryScoreBrushKey
    {
        get
        {
            // The first four cases are exact matches on the lower-cased method. After those,
            // substring tests run in order, so a method containing both "xgboost" and "llm" gets
            // the XGBoost brush. Null falls to the default.
            return CategoryMethod?.ToLowerInvariant() switch
            {
                // User actions - gray
                "manual" => "TextSecondaryBrush",

                // Deterministic rules - blue
                "rule" => "AccentPrimaryBrush",

                // Payee history - purple
                "history" or "recent" => "AccentSecondaryBrush",

                // Similar payee match - purple
                "similar" => "AccentSecondaryBrush",

                // XGBoost ML model - green (success)
                _ when CategoryMethod?.Contains("xgboost", StringComparison.OrdinalIgnoreCase) == true => "SemanticSuccessBrush",

                // AI/LLM models - teal
                _ when CategoryMethod?.Contains("llm", StringComparison.OrdinalIgnoreCase) == true => "AIAccentBrush",
                _ when CategoryMethod?.Contains("gemini", StringComparison.OrdinalIgnoreCase) == true => "AIAccentBrush",
                _ when CategoryMethod?.Contains("openai", StringComparison.OrdinalIgnoreCase) == true => "AIAccentBrush",
                _ when CategoryMethod?.Contains("gpt", StringComparison.OrdinalIgnoreCase) == true => "AIAccentBrush",
                _ when CategoryMethod?.Contains("claude", StringComparison.OrdinalIgnoreCase) == true => "AIAccentBrush",
                _ when CategoryMethod?.Contains("ollama", StringComparison.OrdinalIgnoreCase) == true => "AIAccentBrush",

                // Transfer and other sources - amber/warning
                _ when CategoryMethod?.Contains("transfer", StringComparison.OrdinalIgnoreCase) == true => "SemanticWarningBrush",
                _ when CategoryMethod?.Contains("amazon", StringComparison.OrdinalIgnoreCase) == true => "SemanticWarningBrush",

                // Default - gray
                _ => "TextSecondaryBrush"
            };
        }
    }

    /// <summary>
    /// Gets the tooltip text for the category score badge.
    /// </summary>
    public string? CategoryScoreTooltip
    {
        get
        {
            // Unlike the brush lookup, the first cases here match exact case. "manual" in lower
            // case therefore falls through to the default and shows the raw method text, while
            // "Ollama" is tested before "LLM" so a method with both reads as Ollama.
            return CategoryMethod switch
            {
                "Manual" => "Manually categorized",
                "Rule" => "Matched by rule",
                "History" or "Recent" => "Payee history match",
                "Similar" => $"Similar payee match ({(int)((CategoryConfidence ?? 0) * 100)}%)",
                "XGBoost" => "ML model prediction",
                _ when CategoryMethod?.Contains("Gemini", StringComparison.OrdinalIgnoreCase) == true => "Google Gemini",
                _ when CategoryMethod?.Contains("OpenAI", StringComparison.OrdinalIgnoreCase) == true => "OpenAI GPT",
                _ when CategoryMethod?.Contains("GPT", StringComparison.OrdinalIgnoreCase) == true => "OpenAI GPT",
                _ when CategoryMethod?.Contains("Claude", StringComparison.OrdinalIgnoreCase) == true => "Anthropic Claude",
                _ when CategoryMethod?.Contains("Ollama", StringComparison.OrdinalIgnoreCase) == true => "Local LLM (Ollama)",
                _ when CategoryMethod?.Contains("LLM", StringComparison.OrdinalIgnoreCase) == true => "Local LLM",
                _ when CategoryMethod?.Contains("Transfer", StringComparison.OrdinalIgnoreCase) == true => "Transfer link match",
                _ when CategoryMethod?.Contains("Amazon", StringComparison.OrdinalIgnoreCase) == true => "Amazon order match",
                _ => CategoryMethod
            };
        }
    }

    // Action callbacks (not commands, to avoid binding complexity in DataGrid)
    public Action<TransactionRowViewModel>? OnSelect { get; set; }
    public Action<TransactionRowViewModel>? OnEditRequested { get; set; }
    public Action<TransactionRowViewModel>? OnDeleteRequested { get; set; }
    public Action<TransactionRowViewModel>? OnToggleStatusRequested { get; set; }
    public Action<TransactionRowViewModel>? OnDuplicateRequested { get; set; }
    public Action<TransactionRowViewModel>? OnGoToAccountRequested { get; set; }

    /// <summary>
    /// Creates a TransactionRowViewModel from a TransactionListItemDto.
    /// </summary>
    public TransactionRowViewModel(TransactionListItemDto dto, string accountName)
    {
        // Basic properties
        Id = dto.Id;
        // The date-only value becomes local midnight, which the date-warning comparisons rely on.
        Date = dto.Date.ToDateTime(TimeOnly.MinValue);
        Payee = dto.PayeeDisplayName;
        PayeeOriginalName = dto.PayeeOriginalName;
        Amount = dto.Amount;
        Category = dto.CategoryName;
        CategoryId = dto.CategoryId;
        AccountId = dto.AccountId;
        AccountName = accountName;
        // An unknown or null status string is shown as Pending rather than rejected.
        Status = ParseTransactionStatus(dto.Status);
        IsAISuggested = dto.HasAISuggestion;
        IsBusiness = dto.BusinessType == "Business";
        // BusinessType keeps the DTO's text, while IsBusiness is true only for the exact value
        // "Business". Any other text is treated as personal by the flag.
        BusinessType = dto.BusinessType ?? "Personal";
        IsSplit = dto.IsSplit;
        // Lines without a category get the literal name "Uncategorized" here. The IsUncategorized
        // check on a split parent looks at the DTO IDs instead.
        SplitTooltipItems = dto.Splits?.Select(s => new SplitTooltipItem(
            s.CategoryName ?? "Uncategorized",
            s.Amount,
            s.Memo,
            s.CategoryUsageType
        )).ToList();
        SplitDtos = dto.Splits;
        IsTransfer = dto.IsTransfer;
        TransferPairId = dto.TransferPairId;
        TransferAccountId = dto.TransferAccountId;
        TransferAccountName = dto.TransferAccountName;

        HasBrokenTransferLink = dto.HasBrokenTransferLink;
        CheckNumber = dto.CheckNumber;
        Reference = dto.Reference;
        RunningBalance = dto.RunningBalance;
        IsImported = dto.IsImported;
        ImportSource = dto.ImportSource;
        Memo = dto.Memo;
        CategoryMethod = dto.CategoryMethod;
        CategoryConfidence = dto.CategoryConfidence;
        CategoryUsageType = dto.CategoryUsageType;
        // The tag list is copied, so later changes to this row's tags do not touch the DTO.
        TagNames = dto.TagNames?.ToList() ?? new List<string>();
        AttachmentCount = dto.AttachmentCount;
        CreatedAt = dto.CreatedAt;

        // Store original DTO values for revert
        _originalDate = Date;
        // Only some originals are captured here. BeginEdit captures the full set again before any
        // edit, so dirty checks during editing use fresh values.
        _originalPayee = Payee;
        _originalAmount = Amount;
        _originalCategory = Category;
        _originalCategoryId = CategoryId;
        _originalCheckNumber = CheckNumber;
        _originalMemo = Memo;
        _originalIsTransfer = IsTransfer;
    }

    public TransactionRowViewModel()
    {
        // A fresh Id is used for rows built without a DTO, such as split-line display rows.
        Id = Guid.NewGuid();
    }

    /// <summary>
    /// Anything other than the three known names, including null, maps to Pending.
    /// </summary>
    private static TransactionStatus ParseTransactionStatus(string? status)
    {
        return status switch
        {
            "Pending" => TransactionStatus.Pending,
            "Cleared" => TransactionStatus.Cleared,
            "Reconciled" => TransactionStatus.Reconciled,
            _ => TransactionStatus.Pending
        };
    }

    partial void OnDateChanged(DateTime value)
    {
        OnPropertyChanged(nameof(DateDisplay));
        OnPropertyChanged(nameof(HasDateWarning));
        OnPropertyChanged(nameof(DateWarningMessage));
        // Dirty state is recomputed only while editing, so loading values outside an edit never
        // marks the row dirty.
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnPayeeChanged(string value)
    {
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnAmountChanged(decimal value)
    {
        if (IsEditing)
            UpdateDirtyState();
        // Charge and Credit are derived from the amount, so any amount change must refresh both
        // columns and their display text.
        OnPropertyChanged(nameof(Charge));
        OnPropertyChanged(nameof(Credit));
        OnPropertyChanged(nameof(ChargeDisplay));
        OnPropertyChanged(nameof(CreditDisplay));
    }

    partial void OnCategoryChanged(string? value)
    {
        OnPropertyChanged(nameof(IsUncategorized));
        OnPropertyChanged(nameof(NeedsAttention));
        OnPropertyChanged(nameof(CategoryDisplay));
        OnPropertyChanged(nameof(ShowAISuggestedIcon));
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnStatusChanged(TransactionStatus value)
    {
        OnPropertyChanged(nameof(StatusIcon));
    }

    partial void OnIsAISuggestedChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowAISuggestedIcon));
    }

    partial void OnMemoChanged(string? value)
    {
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnCheckNumberChanged(string? value)
    {
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnCategoryIdChanged(Guid? value)
    {
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnIsTransferChanged(bool value)
    {
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnIsBusinessChanged(bool value)
    {
        if (IsEditing)
            UpdateDirtyState();
    }

    partial void OnTransferAccountIdChanged(Guid? value)
    {
        if (IsEditing)
            UpdateDirtyState();

        // Resolve the transfer account name for display
        if (value.HasValue && AccountNameLookup != null)
            TransferAccountName = AccountNameLookup(value.Value);
        else if (!value.HasValue)
            TransferAccountName = null;

        OnPropertyChanged(nameof(CategoryDisplay));
    }

    [RelayCommand]
    private void Select()
    {
        OnSelect?.Invoke(this);
    }

    [RelayCommand]
    private void Edit()
    {
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Delete()
    {
        OnDeleteRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Duplicate()
    {
        OnDuplicateRequested?.Invoke(this);
    }

    [RelayCommand]
    private void ToggleStatus()
    {
        OnToggleStatusRequested?.Invoke(this);
    }

    [RelayCommand]
    private void GoToAccount()
    {
        OnGoToAccountRequested?.Invoke(this);
    }

    [RelayCommand]
    private void MarkAsCleared()
    {
        Status = TransactionStatus.Cleared;
    }

    [RelayCommand]
    private void MarkAsPending()
    {
        Status = TransactionStatus.Pending;
    }

    /// <summary>
    /// Begins inline editing mode.
    /// </summary>
    public void BeginEdit()
    {
        // A second call while already editing must not overwrite the originals, or an in-progress
        // edit could no longer be reverted.
        if (IsEditing)
            return;

        // Store originals before editing
        _originalDate = Date;
        _originalPayee = Payee;
        _originalAmount = Amount;
        _originalCategory = Category;
        _originalCategoryId = CategoryId;
        _originalCheckNumber = CheckNumber;
        _originalMemo = Memo;
        _originalIsBusiness = IsBusiness;
        _originalIsTransfer = IsTransfer;
        _originalTransferAccountId = TransferAccountId;

        IsEditing = true;
        IsDirty = false;
        HasValidationErrors = false;
        ValidationMessage = null;
    }

    /// <summary>
    /// Cancels editing and reverts to original values.
    /// </summary>
    public void CancelEdit()
    {
        // A new row can be reverted even when it is not in edit mode. Its originals come from
        // CreateNewRow: today's date, an empty payee and a zero amount.
        if (!IsEditing && !IsNewRow)
            return;

        // Revert all editable properties to original values
        Date = _originalDate;
        Payee = _originalPayee;
        Amount = _originalAmount;
        Category = _originalCategory;
        CategoryId = _originalCategoryId;
        CheckNumber = _originalCheckNumber;
        Memo = _originalMemo;
        IsBusiness = _originalIsBusiness;
        IsTransfer = _originalIsTransfer;
        TransferAccountId = _originalTransferAccountId;

        IsEditing = false;
        IsDirty = false;
        HasValidationErrors = false;
        ValidationMessage = null;
    }

    /// <summary>
    /// Ends editing and commits changes (for non-confirmation mode).
    /// </summary>
    public void EndEdit()
    {
        // Editing is switched off before the dirty check, so IsDirty still reports unsaved
        // differences from the originals after the edit ends.
        IsEditing = false;
        UpdateDirtyState();
    }

    /// <summary>
    /// Marks the row as saved and updates original values.
    /// </summary>
    public void MarkAsSaved()
    {
        // The originals are moved to the current values, so a later CancelEdit reverts to the
        // saved state rather than the loaded one.
        IsDirty = false;
        HasValidationErrors = false;
        ValidationMessage = null;

        // Update originals to current values
        _originalDate = Date;
        _originalPayee = Payee;
        _originalAmount = Amount;
        _originalCategory = Category;
        _originalCategoryId = CategoryId;
        _originalCheckNumber = CheckNumber;
        _originalMemo = Memo;
        _originalIsBusiness = IsBusiness;
        _originalIsTransfer = IsTransfer;
        _originalTransferAccountId = TransferAccountId;
    }

    /// <summary>
    /// Checks if any properties have changed from original values.
    /// </summary>
    private void UpdateDirtyState()
    {
        // Both the flags and the transfer account take part in this comparison. The dirty check
        // runs only from the change handlers above, EndEdit and CancelEdit.
        IsDirty = Date != _originalDate ||
                 Payee != _originalPayee ||
                 Amount != _originalAmount ||
                 Category != _originalCategory ||
                 CategoryId != _originalCategoryId ||
                 CheckNumber != _originalCheckNumber ||
                 Memo != _originalMemo ||
                 IsBusiness != _originalIsBusiness ||
                 IsTransfer != _originalIsTransfer ||
                 TransferAccountId != _originalTransferAccountId;
    }

    /// <summary>
    /// Validates the current transaction data.
    /// </summary>
    public bool Validate()
    {
        // Earlier errors are cleared first, so a passing call removes a stale message.
        HasValidationErrors = false;
        ValidationMessage = null;

        // Payee or amount required (or both) for new rows
        if (IsNewRow)
        {
            // A new row needs at least one of payee or amount. A zero amount with a payee passes,
            // and so does an amount with no payee.
            if (string.IsNullOrWhiteSpace(Payee) && Amount == 0)
            {
                HasValidationErrors = true;
                ValidationMessage = "Enter a payee or amount";
                return false;
            }
            // Allow zero-amount transactions — they're legitimate (reversals, placeholders, etc.)
            return true;
        }

        // Payee required for existing rows
        if (string.IsNullOrWhiteSpace(Payee))
        {
            HasValidationErrors = true;
            ValidationMessage = "Payee is required";
            return false;
        }

        // Amount cannot be zero for existing rows
        if (Amount == 0)
        {
            HasValidationErrors = true;
            ValidationMessage = "Amount cannot be zero";
            return false;
        }

        return true;
    }

    [RelayCommand]
    private async Task SaveInlineAsync()
    {
        // When validation fails, the message stays set for display and the save callback is not
        // called.
        if (!Validate())
            return;

        // Without a save handler, a valid save does nothing, and the row stays dirty until
        // MarkAsSaved is called.
        if (OnSaveRequested != null)
        {
            await OnSaveRequested(this);
        }
    }

    [RelayCommand]
    private void DiscardInline()
    {
        // The values are reverted before the callback runs, so the discard handler sees the
        // original values, for example when it removes a new row.
        CancelEdit();
        OnDiscardRequested?.Invoke(this);
    }

    /// <summary>
    /// Creates a new blank transaction row for inline editing.
    /// </summary>
    public static TransactionRowViewModel CreateNewRow(Guid accountId, string accountName)
    {
        // The private fields can be set in the initializer because this code is inside the class.
        // Setting them makes CancelEdit on a new row return to these blank defaults.
        var newRow = new TransactionRowViewModel(accountId)
        {
            Date = DateTime.Today,
            Payee = string.Empty,
            Amount = 0,
            AccountName = accountName,
            Status = TransactionStatus.Pending,
            IsNewRow = true,
            _originalDate = DateTime.Today,
            _originalPayee = string.Empty,
            _originalAmount = 0
        };
        return newRow;
    }

    /// <summary>
    /// Private constructor for creating a new row with a specific account ID.
    /// </summary>
    private TransactionRowViewModel(Guid accountId)
    {
        // This is only reachable through CreateNewRow. It fixes the account, which has an
        // init-only setter.
        Id = Guid.NewGuid();
        AccountId = accountId;
    }
}
