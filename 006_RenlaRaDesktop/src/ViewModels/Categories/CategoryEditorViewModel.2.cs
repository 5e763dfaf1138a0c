/*
 * Holds the form state for a category editor dialog and passes Save and Cancel straight to
 * callbacks supplied by the owner, which read the entered values back from this object. The parent
 * picker list is copied into its collection once, at construction, so later changes to the
 * caller's category list do not reach an open editor.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.DTOs.Categorization;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class CategoryEditorViewModel : ViewModelBase
{
    public string DialogTitle { get; }
    public IRelayCommand CancelCommand { get; }

    [ObservableProperty]
    private string _name = string.Empty;

    private string _nameError = string.Empty;

    public string NameError
    {
        get => _nameError;
        private set => SetProperty(ref _nameError, value);
    }

    /// <summary>
    /// Every CategoryType value in ascending numeric order, for the type selector.
    /// </summary>
    public CategoryType[] CategoryTypes { get; } = Enum.GetValues<CategoryType>();

    [ObservableProperty]
    private CategoryType _type;

    public ObservableCollection<CategoryLookupItemWrapper> ParentCategoryItems { get; }

    [ObservableProperty]
    private Guid? _selectedParentId;

    [ObservableProperty]
    private string? _selectedColor;

    public IRelayCommand<string> SelectColorCommand { get; }

    [ObservableProperty]
    private bool _isTaxDeductible;

    [ObservableProperty]
    private decimal _deductiblePercent;

    [ObservableProperty]
    private bool _isBusiness;

    [ObservableProperty]
    private bool _isHidden;

    public IRelayCommand SaveCommand { get; }

    public string SaveButtonText => "Save";

    public CategoryEditorViewModel(
        string dialogTitle,
        IEnumerable<CategoryTreeItemViewModel>? allCategories,
        Guid? editingCategoryId,
        Action onSave,
        Action onCancel)
    {
        DialogTitle = dialogTitle;
        CancelCommand = new RelayCommand(onCancel);

        ParentCategoryItems = new ObservableCollection<CategoryLookupItemWrapper>(
            BuildSelectableCategories(allCategories, editingCategoryId));

        // Disabled for null, empty or whitespace colour strings, so this command only ever sets
        // SelectedColor to a non-blank value.
        SelectColorCommand = new RelayCommand<string>(color => SelectedColor = color, color => !string.IsNullOrWhiteSpace(color));

        SaveCommand = new RelayCommand(onSave);
    }

    /// <summary>
    /// Returns an empty list, without even the no-parent entry, when no categories are given.
    /// Otherwise the first entry is a no-parent choice with Guid.Empty as its id. After it come the
    /// non-hidden categories other than the one being edited, sorted by name. Example: editing B
    /// among A, B and hidden C gives No Parent, then A.
    /// </summary>
    private static IEnumerable<CategoryLookupItemWrapper> BuildSelectableCategories(
        IEnumerable<CategoryTreeItemViewModel>? allCategories,
        Guid? editingCategoryId)
    {
        if (allCategories == null)
        {
            return [];
        }

        var top = new CategoryLookupItemWrapper(Guid.Empty, "none", "No Parent");
        return new[] { top }.Concat(
            allCategories
                .Where(category => category.Id != editingCategoryId && !category.IsHidden)
                .OrderBy(category => category.Name)
                .Select(category => new CategoryLookupItemWrapper(category.Id, category.Color, category.Name)));
    }
}
