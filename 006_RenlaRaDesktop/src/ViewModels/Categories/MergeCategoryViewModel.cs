/*
 * Backs a dialog that merges one category into another. LoadTargets records the source and fills
 * AvailableTargets, the view binds TargetCategory to a pick from that list, and Merge passes the
 * whole view model to OnMerge so the handler can read both categories. Each target change
 * re-raises CanMerge, MergeSummary and the merge command's executability, so the button and text
 * follow the selection. Cancel instead sets DialogResult false and calls OnCancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// ViewModel for the merge category dialog.
/// </summary>
public partial class MergeCategoryViewModel : ViewModelBase
{
    [ObservableProperty]
    private CategoryTreeItemViewModel? _sourceCategory;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMerge))]
    [NotifyCanExecuteChangedFor(nameof(MergeCommand))]
    private CategoryTreeItemViewModel? _targetCategory;

    [ObservableProperty]
    private bool? _dialogResult;

    // === Computed Properties ===
    public bool CanMerge => TargetCategory != null
                            && SourceCategory != null
                            && TargetCategory.Id != SourceCategory.Id;

    public string MergeSummary
    {
        get
        {
            if (SourceCategory == null || TargetCategory == null)
                return string.Empty;

            // With a source holding 12 transactions and a target named Food, the first line reads
            // • Move 12 transactions to "Food".
            return $"• Move {SourceCategory.TransactionCount} transactions to \"{TargetCategory.Name}\"\n" +
                   $"• Delete the \"{SourceCategory.Name}\" category\n" +
                   $"• This action cannot be undone";
        }
    }

    // === Available Targets ===
    public ObservableCollection<CategoryTreeItemViewModel> AvailableTargets { get; } = new();

    // === Callbacks ===
    public Action<MergeCategoryViewModel>? OnMerge { get; set; }
    public Action? OnCancel { get; set; }

    public MergeCategoryViewModel()
    {
    }

    /// <summary>
    /// Load available merge targets (all categories except source and its descendants).
    /// </summary>
    public void LoadTargets(IEnumerable<CategoryTreeItemViewModel> allCategories, CategoryTreeItemViewModel source)
    {
        SourceCategory = source;
        AvailableTargets.Clear();

        foreach (var category in allCategories)
        {
            // Exclude self, descendants, and Uncategorized
            if (category.Id == source.Id) continue;
            // Drops every category below the source in its tree, not only the source itself.
            if (source.IsAncestorOf(category)) continue;
            if (category.IsUncategorized) continue;

            AvailableTargets.Add(category);
        }

        // Raised by hand because setting SourceCategory does not notify MergeSummary; only the
        // target change hook below does.
        OnPropertyChanged(nameof(MergeSummary));
    }

    partial void OnTargetCategoryChanged(CategoryTreeItemViewModel? value)
    {
        OnPropertyChanged(nameof(MergeSummary));
    }

    // === Commands ===
    [RelayCommand(CanExecute = nameof(CanMerge))]
    private void Merge()
    {
        // Set before OnMerge runs, so the callback already sees true.
        DialogResult = true;
        OnMerge?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }
}
