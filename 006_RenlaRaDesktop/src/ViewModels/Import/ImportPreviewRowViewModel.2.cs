using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Domain.Enums;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// ViewModel for a single import preview row.
/// </summary>
public partial class ImportPreviewRowViewModel : ViewModelBase
{
    /// <summary>
    /// Row number in the imported file (1-based).
    /// </summary>
    public int RowNumber { get; set; }

    /// <summary>
    /// Transaction date.
    /// </summary>
    [ObservableProperty]
    private DateTime _date;

    /// <summary>
    /// Raw payee text from the file (uncensored original).
    /// </summary>
    [ObservableProperty]
    private string? _rawPayee;

    /// <summary>
    /// Display payee from the file (may be friendly name if researched, otherwise raw).
    /// </summary>
    [ObservableProperty]
    private string? _payee;

    /// <summary>
    /// AI-researched friendly name (if available).
    /// </summary>
    [ObservableProperty]
    private string? _friendlyName;

    /// <summary>
    /// Transaction amount.
    /// </summary>
    [ObservableProperty]
    private decimal _amount;

    /// <summary>
    /// Transaction memo/description.
    /// </summary>
    [ObservableProperty]
    private string? _memo;

    /// <summary>
    /// Check number if applicable (for check payments).
    /// </summary>
    [ObservableProperty]
    private string? _checkNumber;

    /// <summary>
    /// Selected category name.
    /// </summary>
    [ObservableProperty]
    private string? _category;

    /// <summary>
    /// Selected category ID.
    /// </summary>
    [ObservableProperty]
    private Guid? _categoryId;

    /// <summary>
    /// Whether this row has an AI categorization suggestion.
    /// </summary>
    [ObservableProperty]
    private bool _hasAISuggestion;

    /// <summary>
    /// Whether AI returned a new category suggestion (not existing).
    /// </summary>
    [ObservableProperty]
    private bool _isNewCategorySuggestion;

    /// <summary>
    /// Suggested parent category for a new category suggestion.
    /// </summary>
    [ObservableProperty]
    private string? _suggestedParentCategoryName;

    /// <summary>
    /// Whether this row is a transfer transaction (e.g. starts with "Transfer" / "Online Transfer").
    /// </summary>
    [ObservableProperty]
    private bool _isTransfer;

    /// <summary>
    /// The original transfer account name text.
    /// </summary>
    [ObservableProperty]
    private string? _transferAccountName;

    /// <summary>
    /// The detected transaction type string (e.g. DEBIT).
    /// </summary>
    [ObservableProperty]
    private string? _transactionType;

    /// <summary>
    /// The tier used for AI categorization (e.g. 0=Builtin, 1=Local, 2=RemoteApi, 3=WebSearch).
    /// </summary>
    [ObservableProperty]
    private int _categorizationTier;

    /// <summary>
    /// The name of the provider used for AI categorization.
    /// </summary>
    [ObservableProperty]
    private string? _categorizationProvider;

    /// <summary>
    /// AI categorization confidence (0.0 to 1.0).
    /// </summary>
    [ObservableProperty]
    private decimal _categorizationConfidence;

    /// <summary>
    /// AI categorization confidence as a percentage (0 to 100).
    /// </summary>
    [ObservableProperty]
    private int _aiConfidence;

    /// <summary>
    /// Short textual reasoning for the suggested categorization.
    /// </summary>
    [ObservableProperty]
    private string? _categorizationReasoning;

    /// <summary>
    /// Whether this transaction is dated in the future.
    /// </summary>
    public bool IsFutureDate => Date.Date > DateTime.Today;

    /// <summary>
    /// Whether this transaction is dated more than 7 days in the future (timezone issue likely).
    /// </summary>
    public bool IsFarFuture => Date.Date > DateTime.Today.AddDays(7);

    /// <summary>
    /// Friendly version of the date in standard format (e.g. "5/19/2026").
    /// </summary>
    public string FormattedDate => Date.ToString("M/d/yyyy");

    /// <summary>
    /// Formatted amount with currency and sign prefix.
    /// </summary>
    public string FormattedAmount
    {
        get
        {
            // Zero counts as "+". The sign is added by hand, and the currency format is applied to
            // the absolute value.
            var sign = Amount >= 0 ? "+" : "-";
            var absAmount = Math.Abs(Amount);
            // The "C" format follows the current culture. In en-US, -12.5 becomes "-$12.50".
            return sign + absAmount.ToString("C");
        }
    }

    /// <summary>
    /// Whether this transaction is a duplicate.
    /// </summary>
    public bool IsDuplicate => Status == ImportRowStatus.Duplicate;

    /// <summary>
    /// For display: whether the row carries an AI suggestion.
    /// </summary>
    public bool IsAIEnhanced => HasAISuggestion;

    // Status
    [ObservableProperty]
    private ImportRowStatus _status = ImportRowStatus.New;

    /// <summary>
    /// Rows start selected unless the loader sets a value from the parsed item.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected = true;

    /// <summary>
    /// Duplicate match info if this row is a duplicate.
    /// </summary>
    [ObservableProperty]
    private DuplicateInfo? _duplicateMatch;

    // Categories offered in the row's dropdown
    public List<string> AvailableCategories { get; set; } = [];

    // Callbacks
    public Action<ImportPreviewRowViewModel>? SelectionChangedCallback { get; set; }
    public Action<ImportPreviewRowViewModel>? CategoryChangedCallback { get; set; }
}

/// <summary>
/// Status of an import row.
/// </summary>
public enum ImportRowStatus
{
    /// <summary>New transaction.</summary>
    New,

    /// <summary>Duplicate or fuzzy match.</summary>
    Duplicate,

    /// <summary>No category assigned.</summary>
    NoCategory,

    /// <summary>AI needs human review.</summary>
    NeedsReview,

    /// <summary>Currently being processed.</summary>
    Processing
}
