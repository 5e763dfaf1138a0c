/*
 * Drives the rules page: it opens the shared rule editor for a new or an existing rule and runs
 * deletion in two steps. OpenDeleteDialogAsync remembers the rule's key and shows a confirmation
 * dialog. Cancelling clears that key, and confirming sends a delete command and reloads the data
 * when it succeeds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Queries.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class RulesManagerViewModel : ViewModelBase
{
    /// <summary>
    /// Key of the rule awaiting confirmation; Guid.Empty means none is pending.
    /// </summary>
    private Guid _ruleToDeletePk;

    [ObservableProperty]
    private bool _isEditorOpen;

    [ObservableProperty]
    private RuleEditorViewModel _editorViewModel;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private ObservableCollection<CategoryPathItem> _categoryPathItems = [];

    [ObservableProperty]
    private CategoryPathItem? _selectedCategoryPath;

    public bool ShowEmptyState => !HasRules;

    public bool HasRules => Rules.Count > 0;

    /// <summary>
    /// HasRules and ShowEmptyState are computed, so their change notices are raised here, when the
    /// Rules collection itself is replaced.
    /// </summary>
    partial void OnRulesChanged(ObservableCollection<CategoryRuleViewModel> value)
    {
        OnPropertyChanged(nameof(ShowEmptyState));
        OnPropertyChanged(nameof(HasRules));
    }

    public RulesManagerViewModel(IMediator mediator, RuleEditorViewModel editorViewModel)
        : base()
    {
        _editorViewModel = editorViewModel;
        CreateRuleCommand = new RelayCommand(ExecuteCreate);
        CancelDeleteCommand = new RelayCommand(ExecuteCancelDelete);
        ConfirmDeleteCommand = new AsyncRelayCommand(ExecuteConfirmDeleteAsync);
    }

    public async Task LoadCategoryPathItemsAsync(List<RenlaRa.Application.Models.Banking.CategoryLookupDTO> categories)
    {
        var paths = new List<CategoryPathItem>();
        foreach (var cat in categories)
        {
            paths.Add(new CategoryPathItem(cat.Pk, cat.Path));
        }
        
        // Sorted by full path with the default string comparer, and any earlier selection is
        // cleared.
        var sorted = paths.OrderBy(x => x.FullPath).ToList();
        CategoryPathItems = new ObservableCollection<CategoryPathItem>(sorted);
        SelectedCategoryPath = null;
        // The work is synchronous; this line only gives the method its Task signature.
        await Task.CompletedTask;
    }

    partial void OnSelectedCategoryPathChanged(CategoryPathItem? value)
    {
        SelectedCategoryPath = null;
    }

    public IRelayCommand CreateRuleCommand { get; }

    public IRelayCommand CancelDeleteCommand { get; }

    public IAsyncRelayCommand ConfirmDeleteCommand { get; }

    private async void ExecuteCreate()
    {
        // The editor is filled before IsEditorOpen is set, so the dialog opens with the reset
        // fields and freshly loaded lists.
        await EditorViewModel.InitializeForCreateAsync();
        IsEditorOpen = true;
    }

    public async Task OpenEditAsync(CategoryRuleViewModel rule)
    {
        await EditorViewModel.InitializeForEditAsync(rule);
        IsEditorOpen = true;
    }

    public async Task OpenDeleteDialogAsync(CategoryRuleViewModel rule)
    {
        _ruleToDeletePk = rule.Pk;
        IsDeleteDialogOpen = true;
        await Task.CompletedTask;
    }

    private async void ExecuteCancelDelete()
    {
        _ruleToDeletePk = Guid.Empty;
        IsDeleteDialogOpen = false;
        await Task.CompletedTask;
    }

    private async Task ExecuteConfirmDeleteAsync()
    {
        // Confirming with no pending rule does nothing.
        if (_ruleToDeletePk == Guid.Empty)
        {
            return;
        }

        var metadata = UserProfileMetadataViewModel.GetDefaultMetadata();
        var result = await Mediator.Send(new Application.Commands.Banking.DeleteCategoryRuleCommand(_ruleToDeletePk, metadata));
        // On failure the dialog and the pending key stay as they are, so the user can confirm
        // again or cancel.
        if (result.IsSuccess)
        {
            IsDeleteDialogOpen = false;
            _ruleToDeletePk = Guid.Empty;
            await LoadDataAsync();
        }
    }
}
