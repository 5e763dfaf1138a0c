/*
 * Prepares a move dialog: LoadParents fills the list of allowed new parents for a source category
 * and preselects its current parent, while Move or Cancel report the outcome through DialogResult
 * and the OnMove or OnCancel callbacks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class MoveCategoryViewModel : ViewModelBase
{
    [ObservableProperty] private CategoryTreeItemViewModel? _sourceCategory;
    public ObservableCollection<CategoryTreeItemViewModel> AvailableParents { get; } = new();
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanMove)), NotifyCanExecuteChangedFor(nameof(MoveCommand))]
    private CategoryTreeItemViewModel? _newParent;
    [ObservableProperty] private bool? _dialogResult;

    public bool CanMove => SourceCategory is not null;
    public Action<MoveCategoryViewModel>? OnMove { get; set; }
    public Action? OnCancel { get; set; }

    public void LoadParents(IEnumerable<CategoryTreeItemViewModel> allCategories, CategoryTreeItemViewModel source)
    {
        SourceCategory = source;
        AvailableParents.Clear();
        // This entry stands for "no parent": a new item with only a Name, so it has no Parent and
        // its Id keeps its default.
        AvailableParents.Add(new CategoryTreeItemViewModel { Name = "(Top Level - no parent)" });
        foreach (var c in allCategories)
        {
            if (c.Id == source.Id) continue;
            // Skipping the source and its descendants prevents a move under itself, which would
            // form a cycle.
            if (source.IsAncestorOf(c)) continue;
            if (c.IsUncategorized) continue;
            AvailableParents.Add(c);
        }
        // A root category preselects the top-level entry. If the current parent was filtered out,
        // for example as uncategorized, NewParent becomes null, yet Move stays enabled because
        // CanMove checks only SourceCategory.
        if (source.Parent is not null)
            NewParent = AvailableParents.FirstOrDefault(p => p.Id == source.Parent.Id);
        else
            NewParent = AvailableParents.FirstOrDefault();
    }

    [RelayCommand(CanExecute = nameof(CanMove))]
    private void Move()
    {
        DialogResult = true;
        OnMove?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }
}
