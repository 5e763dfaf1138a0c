/*
 * Loads all categorization rules, including disabled ones, through the mediator and maps each DTO
 * into a row view model whose edit and delete callbacks point back here. Create and edit open a
 * fresh editor whose save callback closes it and reloads the list. Deleting takes two steps: a row
 * request stores the pending rule and opens a dialog, then the confirm command deletes it.
 * HasRules and ShowEmptyState are raised by hand after each list change.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categorization.Commands.DeleteCategoryRule;
using RenlaRa.Application.Categorization.DTOs;
using RenlaRa.Application.Categorization.Queries.GetAllCategoryRules;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for managing categorization rules.
/// </summary>
public partial class RulesManagerViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when null, deletes skip cache invalidation here and the editor is given null as
    /// well.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;

    // ==================== Actions ====================

    /// <summary>Action to close the rules manager panel</summary>
    public Action? OnClose { get; set; }

    // ==================== Collections ====================

    /// <summary>All categorization rules</summary>
    public ObservableCollection<CategoryRuleViewModel> Rules { get; } = new();

    // ==================== Editor Panel ====================

    [ObservableProperty]
    private bool _isEditorOpen;

    [ObservableProperty]
    private RuleEditorViewModel? _editorViewModel;

    // ==================== Delete Confirmation ====================

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private CategoryRuleViewModel? _ruleBeingDeleted;

    // ==================== Computed Properties ====================

    /// <summary>Whether there are any rules</summary>
    public bool HasRules => Rules.Count > 0;

    /// <summary>Whether to show the empty state</summary>
    public bool ShowEmptyState => !HasRules && !IsLoading;

    /// <summary>
    /// Loading starts without being awaited; IsLoading is set and Rules cleared before the first
    /// await, and exceptions from the query are caught and passed to SetError.
    /// </summary>
    public RulesManagerViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        // Fire and forget - loads rules in background
        _ = LoadRulesAsync();
    }

    // ==================== Commands ====================

    [RelayCommand]
    private async Task LoadRulesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Clearing before the query means a reload empties the list while waiting, and a
            // failed query leaves it empty rather than stale.
            Rules.Clear();

            // Disabled rules are included so they can still be listed; their state is carried into
            // IsActive.
            var query = new GetAllCategoryRulesQuery(IncludeDisabled: true);
            var rules = await _mediator.Send(query);

            foreach (var rule in rules)
            {
                var viewModel = MapToViewModel(rule);
                // Row-level edit and delete requests are routed to EditRule and ConfirmDeleteRule
                // on this view model.
                viewModel.OnEditRequested = EditRule;
                viewModel.OnDeleteRequested = ConfirmDeleteRule;
                Rules.Add(viewModel);
            }

            // Changes to the collection do not notify these computed properties, so they are
            // raised explicitly.
            OnPropertyChanged(nameof(HasRules));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load rules: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Example: RuleType "AmountRange" with MinAmount 25 and no MaxAmount yields AmountGreaterThan
    /// and a MatchValue of 25 formatted to two decimals. If both bounds are set, or the pair is not
    /// recognized, the match type falls back to DescriptionContains, and only MinAmount is used as
    /// the value.
    /// </summary>
    private static CategoryRuleViewModel MapToViewModel(CategoryRuleDto dto)
    {
        // Determine MatchType from RuleType and PatternMatchType
        var matchType = (dto.RuleType, dto.PatternMatchType) switch
        {
            ("PayeePattern", "Contains") => RuleMatchType.DescriptionContains,
            ("PayeePattern", "StartsWith") => RuleMatchType.DescriptionStartsWith,
            ("PayeePattern", "EndsWith") => RuleMatchType.DescriptionEndsWith,
            ("PayeePattern", "Equals") => RuleMatchType.PayeeEquals,
            ("AmountRange", _) when dto.MinAmount != null && dto.MaxAmount == null => RuleMatchType.AmountGreaterThan,
            ("AmountRange", _) when dto.MaxAmount != null && dto.MinAmount == null => RuleMatchType.AmountLessThan,
            _ => RuleMatchType.DescriptionContains
        };

        // Determine MatchValue based on rule type
        var matchValue = dto.RuleType switch
        {
            "PayeePattern" => dto.PayeePattern ?? string.Empty,
            "AmountRange" => (dto.MinAmount ?? dto.MaxAmount)?.ToString("F2") ?? string.Empty,
            _ => string.Empty
        };

        // A missing category id becomes Guid.Empty; the name prefers the full path, then the plain
        // name, then an empty string.
        return new CategoryRuleViewModel
        {
            Id = dto.Id,
            MatchType = matchType,
            MatchValue = matchValue,
            CategoryId = dto.CategoryId ?? Guid.Empty,
            CategoryName = dto.CategoryFullPath ?? dto.CategoryName ?? string.Empty,
            RequiresManualReview = dto.RequiresManualReview,
            Priority = dto.Priority,
            IsActive = dto.IsEnabled,
            AccountIds = dto.ApplicableAccountIds,
            AccountNames = dto.ApplicableAccountNames
        };
    }

    [RelayCommand]
    private void CreateRule()
    {
        // A new editor per open means no form state carries over from an earlier create or edit.
        EditorViewModel = new RuleEditorViewModel(_mediator, _cacheInvalidationService)
        {
            OnSaved = OnRuleSaved,
            OnCancelled = CloseEditor
        };
        IsEditorOpen = true;
    }

    private void EditRule(CategoryRuleViewModel rule)
    {
        EditorViewModel = new RuleEditorViewModel(_mediator, _cacheInvalidationService)
        {
            OnSaved = OnRuleSaved,
            OnCancelled = CloseEditor
        };
        // The rule is loaded into the editor before IsEditorOpen is set, so the panel is shown
        // only after loading.
        EditorViewModel.LoadForEdit(rule);
        IsEditorOpen = true;
    }

    private void OnRuleSaved()
    {
        // The editor closes first; the reload is not awaited and replaces every row with newly
        // mapped instances.
        CloseEditor();
        // Fire and forget - reloads rules in background
        _ = LoadRulesAsync();
    }

    private void CloseEditor()
    {
        IsEditorOpen = false;
        EditorViewModel = null;
    }

    private void ConfirmDeleteRule(CategoryRuleViewModel rule)
    {
        RuleBeingDeleted = rule;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // Nothing is pending if the command runs after CancelDelete has cleared the rule.
        if (RuleBeingDeleted == null)
            return;

        try
        {
            var command = new DeleteCategoryRuleCommand(RuleBeingDeleted.Id);
            await _mediator.Send(command);

            // Invalidation and row removal run only if the delete command returned without
            // throwing; on failure the row stays and an error is set.
            _cacheInvalidationService?.InvalidateCategories("RuleDeleted");
            // Removes the same instance the row passed to ConfirmDeleteRule, so no lookup by id is
            // needed.
            Rules.Remove(RuleBeingDeleted);
            OnPropertyChanged(nameof(HasRules));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete rule: {ex.Message}");
        }
        finally
        {
            // Runs on success and failure, so the dialog closes and the pending rule is cleared
            // either way.
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        RuleBeingDeleted = null;
    }

    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }
}
