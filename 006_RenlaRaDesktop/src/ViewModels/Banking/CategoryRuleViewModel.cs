using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for displaying a single category rule in the list.
/// </summary>
public partial class CategoryRuleViewModel : ObservableObject
{
    /// <summary>
    /// Gets the rule identifier.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Gets the match type.
    /// </summary>
    public RuleMatchType MatchType { get; init; }

    /// <summary>
    /// Gets the value to match.
    /// </summary>
    public string MatchValue { get; init; } = string.Empty;

    /// <summary>
    /// Gets the category ID to assign.
    /// </summary>
    public Guid CategoryId { get; init; }

    /// <summary>
    /// Gets the category name (for display).
    /// </summary>
    public string CategoryName { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether the rule is active.
    /// </summary>
    public bool IsActive { get; init; } = true;

    /// <summary>
    /// Gets whether this rule requires manual review.
    /// </summary>
    public bool RequiresManualReview { get; init; }

    /// <summary>
    /// Gets the execution priority.
    /// </summary>
    public int Priority { get; init; }

    /// <summary>
    /// Gets the list of account names this rule applies to.
    /// </summary>
    public IReadOnlyList<string>? AccountNames { get; init; }

    /// <summary>
    /// Gets the list of account IDs this rule applies to.
    /// </summary>
    public IReadOnlyList<Guid>? AccountIds { get; init; }

    /// <summary>
    /// Gets the display string for the condition.
    /// </summary>
    public string ConditionDisplay
    {
        get
        {
            // Amount rules parse MatchValue as a decimal and format it with the current culture's
            // currency format; a value that is not a number is shown as entered.
            return MatchType switch
            {
                RuleMatchType.DescriptionContains => $"Description contains \"{MatchValue}\"",
                RuleMatchType.DescriptionStartsWith => $"Description starts with \"{MatchValue}\"",
                RuleMatchType.DescriptionEquals => $"Description equals \"{MatchValue}\"",
                RuleMatchType.DescriptionEndsWith => $"Description ends with \"{MatchValue}\"",
                RuleMatchType.PayeeEquals => $"Payee = \"{MatchValue}\"",
                RuleMatchType.AmountGreaterThan => decimal.TryParse(MatchValue, out var greaterAmount) ? $"Amount > {greaterAmount:C}" : $"Amount > {MatchValue}",
                RuleMatchType.AmountLessThan => decimal.TryParse(MatchValue, out var lessAmount) ? $"Amount < {lessAmount:C}" : $"Amount < {MatchValue}",
                _ => MatchValue
            };
        }
    }

    /// <summary>
    /// Gets the display string for account scope.
    /// </summary>
    public string AccountScopeDisplay => AccountNames?.Count > 0 ? string.Join(", ", AccountNames) : "All accounts";

    /// <summary>
    /// Gets whether this rule has specific account scope.
    /// </summary>
    public bool HasAccountScope => AccountNames?.Count > 0;

    /// <summary>
    /// Gets the display string for the category or action.
    /// </summary>
    public string CategoryDisplay => RequiresManualReview ? "[Manual Review]" : CategoryName;

    /// <summary>
    /// Action to execute when edit is requested.
    /// </summary>
    public Action<CategoryRuleViewModel>? OnEditRequested { get; set; }

    /// <summary>
    /// Action to execute when delete is requested.
    /// </summary>
    public Action<CategoryRuleViewModel>? OnDeleteRequested { get; set; }

    [RelayCommand]
    private void Edit()
    {
        // Edit and delete do nothing themselves; they hand this row to whatever callback the
        // owning list assigned, and do nothing if none is set.
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Delete()
    {
        OnDeleteRequested?.Invoke(this);
    }
}
