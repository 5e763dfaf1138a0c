using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Represents a single transaction row in the import preview grid.
/// </summary>
public partial class ImportPreviewRowViewModel : ObservableObject
{
    /// <summary>
    /// Unique identifier for tracking this row through the UI.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();

    /// <summary>
    /// Row number in the original file (1-based, for display purposes).
    /// </summary>
    public int RowNumber { get; init; }

    /// <summary>
    /// Whether this row is selected for import.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected = true;

    /// <summary>
    /// Nullable view of the date for the DatePicker; null when no date is set.
    /// </summary>
    public DateTime? DateAsOffset
    {
        // The default DateTime value stands for "no date", so the DatePicker shows an empty field
        // instead of 01/01/0001. A real date equal to DateTime.MinValue would also look unset.
        get => Date != default ? Date : null;
        // A null from the picker, such as a cleared field, is ignored and Date keeps its last
        // value, so the picker can never reset the date to default.
        set { if (value.HasValue) Date = value.Value; }
    }

    /// <summary>
    /// Whether the transaction date is more than 1 day in the future.
    /// Used to highlight suspicious dates.
    /// </summary>
    public bool IsFutureDate => Date > DateTime.Today.AddDays(1);

    /// <summary>
    /// Transaction date.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFutureDate), nameof(DateDisplay), nameof(DateAsOffset))]
    private DateTime _date;

    /// <summary>
    /// The raw payee/description from the import file — unedited.
    /// </summary>
    public string RawPayee { get; init; } = string.Empty;

    /// <summary>
    /// Payee/description.
    /// </summary>
    [ObservableProperty]
    private string _payee = string.Empty;

    /// <summary>
    /// User-assigned store name.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFriendlyName))]
    private string? _friendlyName;

    /// <summary>
    /// Whether the user has assigned a friendly name to this transaction.
    /// </summary>
    public bool HasFriendlyName => !string.IsNullOrWhiteSpace(FriendlyName);

    /// <summary>
    /// Category name.
    /// </summary>
    [ObservableProperty]
    private string? _category;

    /// <summary>
    /// Category ID if matched to existing category. Null for new categories.
    /// </summary>
    [ObservableProperty]
    private Guid? _categoryId;

    /// <summary>
    /// Transaction amount. Negative for expenses, positive for income.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AmountDisplay), nameof(IsPositiveAmount), nameof(TransferDisplay))]
    private decimal _amount;

    /// <summary>
    /// Optional memo/notes.
    /// </summary>
    [ObservableProperty]
    private string? _memo;

    /// <summary>
    /// Check number if applicable.
    /// </summary>
    [ObservableProperty]
    private string? _checkNumber;

    /// <summary>
    /// Transaction reference ID from the bank.
    /// </summary>
    [ObservableProperty]
    private string? _referenceId;

    /// <summary>
    /// Import status for this row (New, Duplicate, or Error).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNew), nameof(IsDuplicate), nameof(HasError), nameof(StatusText), nameof(StatusIcon))]
    private ImportRowStatus _status;

    /// <summary>
    /// Whether AI has suggested a category for this transaction.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategorizationTierDisplay))]
    private bool _hasAISuggestion;

    /// <summary>
    /// AI confidence score (0-100) for the category suggestion.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ConfidenceDisplay))]
    private int _aiConfidence;

    /// <summary>
    /// The provider that categorized this transaction.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategorizationTierDisplay))]
    private string? _categorizationProvider;

    /// <summary>
    /// The tier (0-4) that categorized this transaction.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategorizationTierDisplay), nameof(TierIcon))]
    private int _categorizationTier;

    /// <summary>
    /// Brief reasoning from AI for the category suggestion.
    /// </summary>
    [ObservableProperty]
    private string? _categorizationReasoning;

    /// <summary>
    /// Whether the AI suggested a NEW category that doesn't exist yet.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CategoryIndicatorText))]
    private bool _isNewCategorySuggestion;

    /// <summary>
    /// Name of the suggested parent category for new subcategory suggestions.
    /// </summary>
    [ObservableProperty]
    private string? _suggestedParentCategoryName;

    /// <summary>
    /// Info about a matching existing transaction (if this is a duplicate).
    /// </summary>
    [ObservableProperty]
    private DuplicateInfo? _duplicateMatch;

    /// <summary>
    /// Error message if this row failed validation or parsing.
    /// </summary>
    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Whether this transaction represents a transfer between accounts.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTransferInfo))]
    private bool _isTransfer;

    /// <summary>
    /// The account name this transfer is to/from.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTransferInfo), nameof(TransferDisplay))]
    private string? _transferAccountName;

    /// <summary>
    /// Transaction type.
    /// </summary>
    [ObservableProperty]
    private string? _transactionType;

    /// <summary>
    /// Available category names for the category dropdown.
    /// </summary>
    public IReadOnlyList<string>? AvailableCategories { get; set; }

    /// <summary>
    /// Whether this row has a detected transfer.
    /// </summary>
    public bool HasTransferInfo => IsTransfer && !string.IsNullOrEmpty(TransferAccountName);

    /// <summary>
    /// Display text for transfer information.
    /// </summary>
    public string? TransferDisplay => IsTransfer
        ? Amount < 0
            ? $"To: {TransferAccountName ?? "Unknown"}"
            : $"From: {TransferAccountName ?? "Unknown"}"
        : null;

    /// <summary>
    /// Whether this transaction is new (not a duplicate).
    /// </summary>
    public bool IsNew => Status == ImportRowStatus.New;

    /// <summary>
    /// Whether this transaction matches an existing one.
    /// </summary>
    public bool IsDuplicate => Status == ImportRowStatus.Duplicate;

    /// <summary>
    /// Whether this transaction has validation errors.
    /// </summary>
    public bool HasError => Status == ImportRowStatus.Error;

    /// <summary>
    /// Formatted date for display in the preview grid.
    /// </summary>
    public string DateDisplay => IsFutureDate
        ? $"⚠ {Date:MM/dd/yy}"
        : Date.ToString("MM/dd/yy");

    /// <summary>
    /// Formatted amount for display in the preview grid.
    /// </summary>
    public string AmountDisplay => Amount.ToString(Amount >= 0 ? "+$#,##0.00" : "-$#,##0.00").Replace("--", "-");

    /// <summary>
    /// Whether the amount is positive (income).
    /// </summary>
    public bool IsPositiveAmount => Amount >= 0;

    /// <summary>
    /// Display text for the status column.
    /// </summary>
    public string StatusText => Status switch
    {
        ImportRowStatus.New => "New",
        ImportRowStatus.Duplicate => "Dup",
        ImportRowStatus.Error => "Error",
        _ => "Unknown"
    };

    /// <summary>
    /// Icon name for the status column.
    /// </summary>
    public string StatusIcon => Status switch
    {
        ImportRowStatus.New => "Checkmark",
        ImportRowStatus.Duplicate => "Warning",
        ImportRowStatus.Error => "Dismiss",
        _ => "QuestionCircle"
    };

    /// <summary>
    /// Display text for the AI confidence level.
    /// </summary>
    public string ConfidenceDisplay => AiConfidence switch
    {
        >= 90 => "Very High",
        >= 75 => "High",
        >= 50 => "Medium",
        _ => "Low"
    };

    /// <summary>
    /// Display text for the categorization tier badge.
    /// Returns null when no categorization has been applied (no badge shown).
    /// </summary>
    public string? CategorizationTierDisplay => HasAISuggestion
        ? CategorizationTier switch
        {
            0 => "Learned",
            1 => "Rules",
            2 => "ML",
            3 => "Local AI",
            4 => "Cloud AI",
            _ => CategorizationProvider
        }
        : null;

    /// <summary>
    /// Icon name for the tier badge dot glyph.
    /// </summary>
    public string TierIcon => CategorizationTier switch
    {
        0 => "Lightbulb",
        1 => "List",
        2 => "BrainCircuit",
        3 => "Bot",
        4 => "Cloud",
        _ => "Sparkle"
    };

    /// <summary>
    /// Short label for the category indicator badge: "AI" or "NEW".
    /// </summary>
    public string CategoryIndicatorText => IsNewCategorySuggestion ? "NEW" : "AI";

    /// <summary>
    /// Invoked when the row's selection changes.
    /// Set by the parent ViewModel.
    /// </summary>
    public Action<ImportPreviewRowViewModel>? SelectionChangedCallback { get; set; }

    /// <summary>
    /// Invoked when the row's category changes.
    /// Set by the parent ViewModel.
    /// </summary>
    public Action<ImportPreviewRowViewModel>? CategoryChangedCallback { get; set; }

    /// <summary>
    /// The toolkit calls this hook only when the new value differs from the old one, and only after
    /// the field is updated. The callback therefore always sees the new IsSelected state.
    /// </summary>
    partial void OnIsSelectedChanged(bool value)
    {
        // While the parent has not set the callback, selection changes are not reported to anyone.
        SelectionChangedCallback?.Invoke(this);
    }

    /// <summary>
    /// This fires for every real change to Category, whether it comes from grid editing,
    /// SetCategory, or the parent assigning a value.
    /// </summary>
    partial void OnCategoryChanged(string? value)
    {
        // With no callback set, the change stays local to this row.
        CategoryChangedCallback?.Invoke(this);
    }

    /// <summary>
    /// Toggles whether this row is selected for import.
    /// </summary>
    [RelayCommand]
    private void ToggleSelection()
    {
        // The new value goes through the generated property rather than the field, so
        // OnIsSelectedChanged runs and the parent is notified.
        IsSelected = !IsSelected;
    }

    /// <summary>
    /// Accepts the AI's suggested category, clearing the indicator
    /// and notifying via CategoryChangedCallback.
    /// </summary>
    [RelayCommand]
    private void AcceptAISuggestion()
    {
        // Without this guard, accepting twice or accepting a row with no suggestion would notify
        // the parent needlessly.
        if (HasAISuggestion)
        {
            // Clearing this flag makes CategorizationTierDisplay null, which hides the tier badge.
            // Category itself is left as it is.
            HasAISuggestion = false;
            // Category does not change here, so OnCategoryChanged never fires and the parent has
            // to be told directly.
            CategoryChangedCallback?.Invoke(this);
        }
    }

    /// <summary>
    /// Sets the row's category to the specified name, clearing the AI indicator.
    /// </summary>
    [RelayCommand]
    private void SetCategory(string category)
    {
        // When the name differs from the current one, this assignment already invokes
        // CategoryChangedCallback through OnCategoryChanged. When the name is the same, nothing
        // fires here.
        Category = category;
        // The flag is cleared after Category is assigned, so a parent handler triggered by that
        // assignment still sees HasAISuggestion as true.
        HasAISuggestion = false;
        // This runs whether or not the name changed, so the parent is notified once the AI flag
        // has been cleared, even when the setter raised nothing.
        CategoryChangedCallback?.Invoke(this);
    }

}
