/*
 * Backs the form that creates or edits one categorisation rule. One of the two Initialize methods
 * must run before the form is shown. Each one resets every field, reloads categories and accounts
 * through the mediator, and sets RulePk, which is Guid.Empty for a new rule. Saving reads that key
 * to choose between an update and a create command, sends it, and then either shows the returned
 * error or closes the dialog with true. Changing the match type only swaps the input placeholder.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Commands.Banking;
using RenlaRa.Application.Queries.Banking;
using RenlaRa.Domain.Entities.Banking;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// Pairs a match type with the label and description offered in MatchTypeOptions.
/// </summary>
public record MatchTypeOption(RuleMatchType Type, string Name, string Description);

public partial class RuleEditorViewModel : FormValidationViewModelBase
{
    [ObservableProperty]
    private string _title = "New Categorisation Rule";

    [ObservableProperty]
    private RuleMatchType _matchType = RuleMatchType.Contains;

    [ObservableProperty]
    private string _matchValue = string.Empty;
    
    [ObservableProperty]
    private string _matchValuePlaceholder = "e.g. Safeway";

    [ObservableProperty]
    private bool _requiresManualReview;

    [ObservableProperty]
    private ObservableCollection<CategoryLookupItemWrapper> _categoryItems = [];

    [ObservableProperty]
    private Guid? _selectedCategoryId;

    [ObservableProperty]
    private int _priority = 100;

    [ObservableProperty]
    private bool _isActive = true;

    public ObservableCollection<AccountSelectionItem> AvailableAccounts { get; } = [];

    public ObservableCollection<MatchTypeOption> MatchTypeOptions { get; } = new()
    {
        new MatchTypeOption(RuleMatchType.Contains, "Contains", "Match if description contains string"),
        new MatchTypeOption(RuleMatchType.StartsWith, "Starts With", "Match if description starts with string"),
        new MatchTypeOption(RuleMatchType.Always, "Always", "Match every transaction"),
        new MatchTypeOption(RuleMatchType.Regex, "Regex", "Match if description matches regex pattern"),
        new MatchTypeOption(RuleMatchType.Anywhere, "Anywhere", "Match if string appears anywhere in description"),
        new MatchTypeOption(RuleMatchType.AbsoluteAmount, "Absolute Amount", "Match if absolute amount equals value"),
        new MatchTypeOption(RuleMatchType.ExactMatch, "Exact Match", "Match if description equals string exactly")
    };

    /// <summary>
    /// Updates the hint for the value box whenever the match type changes, including when an
    /// Initialize method sets it.
    /// </summary>
    partial void OnMatchTypeChanged(RuleMatchType value)
    {
        MatchValuePlaceholder = value switch
        {
            RuleMatchType.AbsoluteAmount => "e.g. 50.00",
            RuleMatchType.Always => "Leave blank to match all transactions",
            RuleMatchType.Regex => "e.g. ^SAFEWAY\\s.*",
            _ => "e.g. Safeway"
        };
    }

    public RuleEditorViewModel(IMediator mediator) : base(mediator)
    {
        SaveCommand = new AsyncRelayCommand(ExecuteSaveAsync);
    }

    public IAsyncRelayCommand SaveCommand { get; }

    /// <summary>
    /// A category is always required, and the match value may be blank only for Always. Contains
    /// with "  " fails, while Always with an empty value passes once a category is chosen.
    /// </summary>
    public bool IsValid => SelectedCategoryId.HasValue && (MatchType == RuleMatchType.Always || !string.IsNullOrWhiteSpace(MatchValue));

    public bool IsEditing => RulePk != Guid.Empty;

    /// <summary>
    /// Guid.Empty marks create mode; InitializeForEditAsync stores the edited rule's key here.
    /// </summary>
    private Guid RulePk = Guid.Empty;

    public async Task InitializeForCreateAsync()
    {
        // Resets the fields to the same defaults as their initialisers, because one editor
        // instance is reused for every create and edit.
        RulePk = Guid.Empty;
        Title = "New Categorisation Rule";
        MatchType = RuleMatchType.Contains;
        MatchValue = string.Empty;
        RequiresManualReview = false;
        SelectedCategoryId = null;
        Priority = 100;
        IsActive = true;

        var categories = await Mediator.Send(new GetAllCategoriesQuery());
        // Name and Path both take the category path, so the lookup shows full paths; the category
        // type name becomes the description.
        CategoryItems = new ObservableCollection<CategoryLookupItemWrapper>(
            categories.Select(c => new CategoryLookupItemWrapper
            {
                Pk = c.Pk,
                Name = c.Path,
                TypeDescription = c.Type.ToString(),
                Path = c.Path
            }));

        var accounts = await Mediator.Send(new GetAccountsQuery());
        // Cleared and refilled in place because the property has no setter; no account starts
        // ticked.
        AvailableAccounts.Clear();
        foreach (var acc in accounts)
        {
            AvailableAccounts.Add(new AccountSelectionItem { AccountPk = acc.Pk, AccountName = acc.Name, IsSelected = false });
        }

        // Drops validation messages left over from the previous use of the form.
        ClearErrors();
    }

    public async Task InitializeForEditAsync(CategoryRuleViewModel existingRule)
    {
        RulePk = existingRule.Pk;
        // The title shows the rule's match value, for example "Edit Rule: Safeway".
        Title = $"Edit Rule: {existingRule.MatchValue}";
        MatchType = existingRule.MatchType;
        MatchValue = existingRule.MatchValue;
        RequiresManualReview = existingRule.RequiresManualReview;
        SelectedCategoryId = existingRule.CategoryPk;
        Priority = existingRule.Priority;
        IsActive = existingRule.IsActive;

        var categories = await Mediator.Send(new GetAllCategoriesQuery());
        CategoryItems = new ObservableCollection<CategoryLookupItemWrapper>(
            categories.Select(c => new CategoryLookupItemWrapper
            {
                Pk = c.Pk,
                Name = c.Path,
                TypeDescription = c.Type.ToString(),
                Path = c.Path
            }));


        var accounts = await Mediator.Send(new GetAccountsQuery());
        AvailableAccounts.Clear();
        foreach (var acc in accounts)
        {
            // An account starts ticked only when its key is among the rule's BankingAccountPks.
            AvailableAccounts.Add(new AccountSelectionItem
            {
                AccountPk = acc.Pk,
                AccountName = acc.Name,
                IsSelected = existingRule.BankingAccountPks.Contains(acc.Pk)
            });
        }

        ClearErrors();
    }

    private async Task ExecuteSaveAsync()
    {
        // An invalid form is ignored silently, and no error message is set.
        if (!IsValid)
        {
            return;
        }

        ClearErrors();

        // Only ticked accounts are sent; with none ticked the list is empty, which
        // CategoryRuleViewModel treats as having no account scope.
        var selectedAccounts = AvailableAccounts.Where(x => x.IsSelected).Select(x => x.AccountPk).ToList();

        if (IsEditing)
        {
            // SelectedCategoryId is non-null here because IsValid required a value.
            var command = new UpdateCategoryRuleCommand(
                RulePk,
                MatchType,
                MatchValue,
                RequiresManualReview,
                SelectedCategoryId!.Value,
                Priority,
                IsActive,
                selectedAccounts);

            var result = await Mediator.Send(command);
            if (result.IsFailure)
            {
                // On failure the dialog stays open and the backend's description is shown through
                // ErrorMessage.
                SetError(() => ErrorMessage, result.ErrorDescription);
            }
            else
            {
                CloseDialog(true);
            }
        }
    else if (RulePk == Guid.Empty)
        {
            // Create, unlike update, also carries the default user-profile metadata.
            var metadata = UserProfileMetadataViewModel.GetDefaultMetadata();
            var command = new CreateCategoryRuleCommand(
                0,
                MatchType,
                MatchValue,
                RequiresManualReview,
                SelectedCategoryId!.Value,
                Priority,
                IsActive,
                metadata,
                selectedAccounts);

            var result = await Mediator.Send(command);
            if (result.IsFailure)
            {
                SetError(() => ErrorMessage, result.ErrorDescription);
            }
            else
            {
                CloseDialog(true);
            }
        }
    }
}
