using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// ViewModel for a single import preview row.
/// </summary>
public partial class ImportPreviewRowViewModel
{
    // RowNumber, _date: built from ImportPreviewRowViewModel.cs

    // _rawPayee: built from ImportPreviewRowViewModel.cs (RawPayee)

    // _payee, _friendlyName, _amount, _memo, _checkNumber, _category, _categoryId, _hasAISuggestion, _isNewCategorySuggestion, _suggestedParentCategoryName, _isTransfer, _transferAccountName, _transactionType, _categorizationTier, _categorizationProvider: built from ImportPreviewRowViewModel.cs

    /// <summary>
    /// AI categorization confidence (0.0 to 1.0).
    /// </summary>
    [ObservableProperty]
    private decimal _categorizationConfidence;

    // _aiConfidence, _categorizationReasoning, IsFutureDate: built from ImportPreviewRowViewModel.cs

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

    // IsDuplicate: built from ImportPreviewRowViewModel.cs

    /// <summary>
    /// For display: whether the row carries an AI suggestion.
    /// </summary>
    public bool IsAIEnhanced => HasAISuggestion;

    // _status, _isSelected, _duplicateMatch, AvailableCategories, SelectionChangedCallback, CategoryChangedCallback: built from ImportPreviewRowViewModel.cs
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
    Processing,

    /// <summary>The row could not be read or validated.</summary>
    Error
}
