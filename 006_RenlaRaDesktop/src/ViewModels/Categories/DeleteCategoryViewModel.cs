/*
 * Drives a confirm-delete dialog for one category. Load sets the category, and the generated
 * OnCategoryChanged hook then rebuilds the transaction-handling choices. Load also fills the list
 * of other categories that transactions may move to. The caller reads the chosen option and target
 * from this object after DialogResult is set and OnDelete or OnCancel is invoked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class DeleteCategoryViewModel : ViewModelBase
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanDelete)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private CategoryTreeItemViewModel? _category;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanDelete)), NotifyCanExecuteChangedFor(nameof(DeleteCommand)), NotifyPropertyChangedFor(nameof(ShowCategoryPicker))]
    private DeleteTransactionOption _selectedOption;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanDelete)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private CategoryTreeItemViewModel? _targetCategory;

    [ObservableProperty] private bool? _dialogResult;

    public ObservableCollection<CategoryTreeItemViewModel> AvailableTargets { get; } = new();
    public ObservableCollection<DeleteTransactionOption> AvailableOptions { get; } = new();

    public bool ShowCategoryPicker => SelectedOption == DeleteTransactionOption.MoveToCategory;
    /// <summary>
    /// Only MoveToCategory needs a target, so MoveToParent with TargetCategory null still enables
    /// Delete.
    /// </summary>
    public bool CanDelete => Category is not null && (SelectedOption != DeleteTransactionOption.MoveToCategory || TargetCategory is not null);
    public bool HasParent => Category?.Parent is not null;

    public Action<DeleteCategoryViewModel>? OnDelete { get; set; }
    public Action? OnCancel { get; set; }

    public void Load(CategoryTreeItemViewModel category, IEnumerable<CategoryTreeItemViewModel> allCategories)
    {
        // Assigning a different Category runs OnCategoryChanged here, so AvailableOptions is
        // rebuilt before the selection below.
        Category = category;
        AvailableTargets.Clear();
        foreach (var c in allCategories)
        {
            // The category being deleted and the uncategorized entry are never offered as targets.
            if (c.Id == category.Id) continue;
            if (c.IsUncategorized) continue;
            AvailableTargets.Add(c);
        }
        // This resets the choice even when Category was unchanged and OnCategoryChanged did not
        // run, as when the same instance is reloaded.
        SelectedOption = HasParent ? DeleteTransactionOption.MoveToParent : DeleteTransactionOption.MarkUncategorized;
        OnPropertyChanged(nameof(HasParent));
    }

    partial void OnCategoryChanged(CategoryTreeItemViewModel? value)
    {
        AvailableOptions.Clear();
        // MoveToParent is listed first only when a parent exists, so FirstOrDefault picks it then,
        // and MarkUncategorized otherwise.
        if (value?.Parent is not null)
            AvailableOptions.Add(DeleteTransactionOption.MoveToParent);
        AvailableOptions.Add(DeleteTransactionOption.MarkUncategorized);
        AvailableOptions.Add(DeleteTransactionOption.MoveToCategory);
        SelectedOption = AvailableOptions.FirstOrDefault();
        OnPropertyChanged(nameof(HasParent));
    }

    [RelayCommand(CanExecute = nameof(CanDelete))]
    private void Delete()
    {
        DialogResult = true;
        OnDelete?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }
}
