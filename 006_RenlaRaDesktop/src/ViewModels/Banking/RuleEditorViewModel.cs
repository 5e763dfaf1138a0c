/*
 * Holds the state of a form that creates or edits a categorization rule and turns it into mediator
 * commands. The constructor starts an unawaited load of categories and non-archived accounts. Each
 * account goes both into the category picker, with a bracketed name, and into the
 * account-restriction list. LoadForEdit copies an existing rule in and records its id, its
 * selected accounts and its original active flag, while change hooks keep IsValid and the
 * placeholder current. SaveAsync maps the match type to a rule kind, a pattern and amount bounds,
 * then sends an update or create command. When the active state must change it sends a separate
 * toggle command, invalidating the category cache after each send and invoking OnSaved only once
 * every send succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Configuration;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Categorization.Commands.CreateCategoryRule;
using RenlaRa.Application.Categorization.Commands.ToggleCategoryRule;
using RenlaRa.Application.Categorization.Commands.UpdateCategoryRule;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using System.Diagnostics.CodeAnalysis;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// Available match types for categorization rules.
/// </summary>
public enum RuleMatchType
{
    DescriptionContains,
    DescriptionStartsWith,
    DescriptionEndsWith,
    DescriptionEquals,
    /// <summary>
    /// PayeeEquals maps to the same rule kind and Equals pattern as DescriptionEquals; only the
    /// generated rule name and the placeholder differ.
    /// </summary>
    PayeeEquals,
    /// <summary>
    /// The two amount types need a MatchValue that parses as decimal, or IsValid stays false.
    /// </summary>
    AmountGreaterThan,
    AmountLessThan
}

/// <summary>
/// Option for match type selection.
/// </summary>
public class MatchTypeOption
{
    /// <summary>
    /// Type ties the dropdown entry to the enum value that MatchType takes; Name and Description
    /// are display text only.
    /// </summary>
    public RuleMatchType Type { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
}

/// <summary>
/// ViewModel for creating and editing categorization rules.
/// </summary>
public partial class RuleEditorViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Null means create mode; only LoadForEdit sets it, and IsEditing and Title follow from it.
    /// </summary>
    private Guid? _editingRuleId;
    /// <summary>
    /// Kept so that a LoadDataAsync finishing after LoadForEdit can still mark the rule's accounts
    /// as selected; it stays null for rules with no accounts.
    /// </summary>
    private HashSet<Guid>? _editingAccountIds;
    /// <summary>
    /// The active state at load time; SaveAsync sends a toggle command only when IsActive differs
    /// from it.
    /// </summary>
    private bool _editingWasActive;

    /// <summary>
    /// When no cache service is given, saves skip every cache invalidation.
    /// </summary>
    public RuleEditorViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        // Fire-and-forget: a failure in loading is not observed here. LoadForEdit may run
        // before the account list is filled; its account selections are applied as accounts load.
        _ = LoadDataAsync();
    }

    public bool IsEditing => _editingRuleId.HasValue;
    public string Title => IsEditing ? "Edit Rule" : "Create Rule";

    /// <summary>
    /// Callback invoked after a successful save.
    /// </summary>
    public Action? OnSaved { get; set; }

    /// <summary>
    /// Callback if cancelled.
    /// </summary>
    public Action? OnCancelled { get; set; }

    #region Match Type

    /// <summary>
    /// Setting this runs OnMatchTypeChanged, which refreshes the placeholder and validity.
    /// </summary>
    [ObservableProperty]
    private RuleMatchType _matchType = RuleMatchType.DescriptionContains;

    /// <summary>
    /// The value to match against (text or number).
    /// </summary>
    [ObservableProperty]
    private string _matchValue = string.Empty;

    #endregion

    /// <summary>
    /// Available match types for the dropdown.
    /// </summary>
    public ObservableCollection<MatchTypeOption> MatchTypeOptions { get; } = new()
    {
        new MatchTypeOption { Type = RuleMatchType.DescriptionContains, Name = "Description contains", Description = "Match if the bank description contains this text" },
        new MatchTypeOption { Type = RuleMatchType.DescriptionStartsWith, Name = "Description starts with", Description = "Match if the bank description starts with this text" },
        new MatchTypeOption { Type = RuleMatchType.DescriptionEndsWith, Name = "Description ends with", Description = "Match if the bank description ends with this text" },
        new MatchTypeOption { Type = RuleMatchType.DescriptionEquals, Name = "Description equals", Description = "Match if the bank description exactly equals this text" },
        new MatchTypeOption { Type = RuleMatchType.PayeeEquals, Name = "Payee equals", Description = "Match if the payee name equals this text" },
        new MatchTypeOption { Type = RuleMatchType.AmountGreaterThan, Name = "Amount greater than", Description = "Match if the amount is greater than this value" },
        new MatchTypeOption { Type = RuleMatchType.AmountLessThan, Name = "Amount less than", Description = "Match if the amount is less than this value" },
    };
    /// <summary>
    /// Dynamic placeholder based on match type.
    /// </summary>
    public string MatchValuePlaceholder => MatchType switch
    {
        RuleMatchType.AmountGreaterThan => "e.g., 500",
        RuleMatchType.AmountLessThan => "e.g., 100",
        RuleMatchType.PayeeEquals => "e.g., Acme Corp",
        _ => "e.g., AMAZON"
    };

    /// <summary>
    /// Computed properties get no automatic notification, so they are raised here. For example,
    /// switching to AmountGreaterThan while MatchValue is "AMAZON" turns IsValid false.
    /// </summary>
    partial void OnMatchTypeChanged(RuleMatchType value)
    {
        OnPropertyChanged(nameof(MatchValuePlaceholder));
        OnPropertyChanged(nameof(IsValid));
    }

    #region Category

    /// <summary>
    /// Available categories for the category picker.
    /// </summary>
    public ObservableCollection<CategoryLookupItem> Categories { get; } = new();

    /// <summary>
    /// Wrapped category items for AutocompleteDropdown.
    /// </summary>
    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = new();

    /// <summary>
    /// Available accounts for source restriction.
    /// Empty list means the rule applies to all accounts.
    /// </summary>
    public ObservableCollection<AccountSelectionItem> AvailableAccounts { get; } = new();

    /// <summary>
    /// Selected category ID.
    /// </summary>
    [ObservableProperty]
    private Guid? _selectedCategoryId;

    #endregion

    #region Processing Mode

    /// <summary>
    /// Whether this rule requires manual review instead of auto-posting.
    /// </summary>
    [ObservableProperty]
    private bool _requiresManualReview;

    #endregion

    #region Priority & Status

    /// <summary>
    /// Passed unchanged to both create and update commands.
    /// </summary>
    [ObservableProperty]
    private int _priority = 100;

    /// <summary>
    /// Defaults to active, so a new rule needs a toggle call only when the user unticks it.
    /// </summary>
    [ObservableProperty]
    private bool _isActive = true;

    #endregion

    // ── Queries ──────────────────────────────────────────────────────────────

    private async Task LoadDataAsync()
    {
        // Clear any existing categories before loading
        Categories.Clear();
        CategoryItems.Clear();
        // Clearing all three collections means a repeated load does not duplicate entries.
        AvailableAccounts.Clear();

        // Each category is added to Categories and CategoryItems in the same order, so the two
        // lists stay parallel, with accounts appended after them.
        var categories = await _mediator.Send(new GetAllCategoriesQuery(false));
        foreach (var c in categories)
        {
            // The full path is shown when present; otherwise the plain name is used.
            var displayName = c.FullPath ?? c.Name;
            Categories.Add(new CategoryLookupItem
            {
                Id = c.Id,
                Name = displayName,
                IsExpense = c.Type == "Expense",
                IsIncome = c.Type == "Income"
            });
            // A null category type becomes an empty string for the wrapper.
            CategoryItems.Add(new CategoryLookupItemWrapper(c.Id, displayName, c.Type ?? ""));
        }

        // Load accounts for source restriction
        var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false));
        // Archived accounts are skipped completely: they are neither picker targets nor
        // restriction choices. The status is compared as an exact string.
        foreach (var acc in accounts.Where(a => a.Status != "Archived"))
        {
            // Brackets set accounts apart from categories in the shared picker, so "Checking"
            // shows as "[Checking]"; AvailableAccounts keeps the plain name.
            var name = $"[{acc.Name}]";
            Categories.Add(new CategoryLookupItem
            {
                Id = acc.Id,
                Name = name,
                IsExpense = false,
                IsIncome = false,
                IsAccount = true
            });
            CategoryItems.Add(new CategoryLookupItemWrapper(acc.Id, name, "Account"));
            // If LoadForEdit ran first, its saved ids select the account here; with no saved ids
            // the comparison yields false.
            AvailableAccounts.Add(new AccountSelectionItem
            {
                AccountId = acc.Id,
                AccountName = acc.Name,
                IsSelected = _editingAccountIds?.Contains(acc.Id) == true
            });
        }
    }

    /// <summary>
    /// Gets the selected account IDs from the available accounts.
    /// Returns null if no accounts are selected (meaning the rule applies to all accounts).
    /// </summary>
    public IReadOnlyList<Guid>? GetSelectedAccountIds()
    {
        // The ids come back in the order of AvailableAccounts.
        var selected = AvailableAccounts
            .Where(a => a.IsSelected)
            .Select(a => a.AccountId)
            .ToList();

        // Null rather than an empty list is what the commands receive to mean all accounts.
        return selected.Count > 0 ? selected : null;
    }

    /// <summary>
    /// Load an existing rule for editing.
    /// </summary>
    public void LoadForEdit(CategoryRuleViewModel rule)
    {
        // Setting the id switches to edit mode; IsEditing and Title are announced at the end of
        // this method.
        _editingRuleId = rule.Id;
        MatchType = rule.MatchType;
        MatchValue = rule.MatchValue;
        // Guid.Empty counts as no category, so IsValid stays false unless manual review is on.
        SelectedCategoryId = rule.CategoryId != Guid.Empty ? rule.CategoryId : null;
        // This is set after SelectedCategoryId, and its change hook clears the category when true.
        // A rule loaded with manual review therefore ends with no selected category.
        RequiresManualReview = rule.RequiresManualReview;
        Priority = rule.Priority;
        IsActive = rule.IsActive;
        // Stored separately from IsActive so SaveAsync can tell whether the user changed it.
        _editingWasActive = rule.IsActive;

        // Load selected accounts
        if (rule.AccountIds is { Count: > 0 })
        {
            // Stored as well as applied, because accounts that have not loaded yet are marked
            // later by LoadDataAsync.
            var selectedAccounts = new HashSet<Guid>(rule.AccountIds);
            _editingAccountIds = selectedAccounts;
            // Only accounts already loaded are updated here. A rule with no account ids leaves any
            // current selections and _editingAccountIds untouched.
            foreach (var account in AvailableAccounts)
            {
                account.IsSelected = selectedAccounts.Contains(account.AccountId);
            }
        }

        // Both depend on _editingRuleId, a plain field, so they are announced by hand.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));
    }

    // ── State ────────────────────────────────────────────────────────────────

    public bool IsValid => !string.IsNullOrWhiteSpace(MatchValue) &&
                          (RequiresManualReview || SelectedCategoryId != null) &&
                          (MatchType is not (RuleMatchType.AmountGreaterThan or RuleMatchType.AmountLessThan) ||
                           decimal.TryParse(MatchValue, out _));

    /// <summary>
    /// Every input that IsValid reads raises it again on change.
    /// </summary>
    partial void OnMatchValueChanged(string value) => OnPropertyChanged(nameof(IsValid));
    partial void OnSelectedCategoryIdChanged(Guid? value) => OnPropertyChanged(nameof(IsValid));
    /// <summary>
    /// Manual review makes a category optional, so turning it on clears the category; turning it
    /// off does not restore it.
    /// </summary>
    partial void OnRequiresManualReviewChanged(bool value)
    {
        if (value)
        {
            SelectedCategoryId = null;
        }
        OnPropertyChanged(nameof(IsValid));
    }

    // ── Commands ─────────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The command can still run while the form is invalid, so validity is checked again here.
        if (!IsValid)
        {
            SetError("Please fill in all required fields.");
            return;
        }

        // The busy flag covers all sends and is reset in the finally block even when a send
        // throws.
        IsLoading = true;
        ClearError();

        try
        {
            // Map match type to new categorization command values
            var (ruleKind, patternMatchType, pattern, minAmount, maxAmount, isDebit) = MapMatchTypeToCommand();

            // Generate a rule name
            var ruleName = GenerateRuleName();

            // Get selected account IDs
            var accountIds = GetSelectedAccountIds();

            // The rule is saved first and its active state is set in a second call, so a failure
            // between the two leaves it saved with its previous active state.
            if (IsEditing && _editingRuleId.HasValue)
            {
                // Unlike the create call, the update call carries no rule kind.
                await _mediator.Send(new UpdateCategoryRuleCommand(
                    _editingRuleId.Value,
                    ruleName,
                    null,
                    Priority,
                    pattern,
                    patternMatchType,
                    minAmount,
                    maxAmount,
                    isDebit,
                    SelectedCategoryId,
                    null,
                    RequiresManualReview,
                    accountIds));

                // The cache is invalidated after each successful send, so a failure in the later
                // toggle still leaves the update reflected.
                _cacheInvalidationService?.InvalidateCategories("RuleChanged");

                // Toggle active status if needed
                if (IsActive != _editingWasActive)
                {
                    // The toggle is sent with the form's wanted state only when it differs from
                    // the state at load.
                    await _mediator.Send(new ToggleCategoryRuleCommand(_editingRuleId.Value, IsActive));
                    _cacheInvalidationService?.InvalidateCategories("RuleChanged");
                }
            }
            else
            {
                // The create call returns the new rule's id, which the optional toggle below
                // needs.
                var ruleId = await _mediator.Send(new CreateCategoryRuleCommand(
                    ruleName,
                    ruleKind,
                    null,
                    Priority,
                    pattern,
                    patternMatchType,
                    minAmount,
                    maxAmount,
                    isDebit,
                    SelectedCategoryId,
                    null,
                    RequiresManualReview,
                    accountIds));

                _cacheInvalidationService?.InvalidateCategories("RuleChanged");

                // Toggle active status if needed
                if (!IsActive)
                {
                    // This is sent only when the form asks for an inactive rule.
                    await _mediator.Send(new ToggleCategoryRuleCommand(ruleId, false));
                    _cacheInvalidationService?.InvalidateCategories("RuleChanged");
                }
            }

            // This runs only after every send succeeds; on an exception the error is shown and the
            // callback is skipped.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            // The exception text is shown to the user through the base error state.
            SetError($"Failed to save rule: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// This maps each match type to command values. For example, AmountGreaterThan with "500"
    /// yields (AmountRange, Contains, null, 500, null, true). Both amount types set the debit flag
    /// to true, and text types set no bounds. An unparsable amount would give a null bound, but
    /// IsValid blocks that path in SaveAsync.
    /// </summary>
    private (CategoryRuleType ruleKind, PatternMatchType patternMatchType, string? pattern,
             decimal? minAmount, decimal? maxAmount, bool? isDebit) MapMatchTypeToCommand()
    {
        return MatchType switch
        {
            RuleMatchType.DescriptionContains => (CategoryRuleType.PayeePattern, PatternMatchType.Contains, MatchValue, null, null, null),
            RuleMatchType.DescriptionStartsWith => (CategoryRuleType.PayeePattern, PatternMatchType.StartsWith, MatchValue, null, null, null),
            RuleMatchType.DescriptionEndsWith => (CategoryRuleType.PayeePattern, PatternMatchType.EndsWith, MatchValue, null, null, null),
            RuleMatchType.DescriptionEquals => (CategoryRuleType.PayeePattern, PatternMatchType.Equals, MatchValue, null, null, null),
            RuleMatchType.PayeeEquals => (CategoryRuleType.PayeePattern, PatternMatchType.Equals, MatchValue, null, null, null),
            RuleMatchType.AmountGreaterThan => (CategoryRuleType.AmountRange, PatternMatchType.Contains, null,
                decimal.TryParse(MatchValue, out var min) ? min : null, null, true),
            RuleMatchType.AmountLessThan => (CategoryRuleType.AmountRange, PatternMatchType.Contains, null, null,
                decimal.TryParse(MatchValue, out var max) ? max : null, true),
            _ => (CategoryRuleType.PayeePattern, PatternMatchType.Contains, MatchValue, null, null, null)
        };
    }

    /// <summary>
    /// For DescriptionContains with "AMAZON" and manual review, the name is "Rule: contains
    /// 'AMAZON' → Manual Review". Without manual review, Trim removes the trailing space, giving
    /// "Rule: contains 'AMAZON'".
    /// </summary>
    private string GenerateRuleName()
    {
        var matchDesc = MatchType switch
        {
            RuleMatchType.DescriptionContains => $"contains '{MatchValue}'",
            RuleMatchType.DescriptionStartsWith => $"starts with '{MatchValue}'",
            RuleMatchType.DescriptionEndsWith => $"ends with '{MatchValue}'",
            RuleMatchType.DescriptionEquals => $"equals '{MatchValue}'",
            RuleMatchType.PayeeEquals => $"payee = '{MatchValue}'",
            RuleMatchType.AmountGreaterThan => $"amount > {MatchValue}",
            RuleMatchType.AmountLessThan => $"amount < {MatchValue}",
            _ => MatchValue
        };

        var actionDesc = RequiresManualReview ? "→ Manual Review" : "";
        return $"Rule: {matchDesc} {actionDesc}".Trim();
    }

    /// <summary>
    /// Cancel only raises the callback; form state is not reset.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }
}
