/*
 * Represents one node of the category tree. It copies a category DTO's identity and display
 * fields, links to its parent node, and carries per-period spending totals. Its four commands pass
 * the node itself to actions supplied by the owner, so delete, edit, merge and move logic live
 * outside this class. The properties are plain auto-properties that raise no change notifications,
 * so bound views will not see later assignments on their own.
 */
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.DTOs.Categorization;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Categories;

public partial class CategoryTreeItemViewModel : ViewModelBase
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Color { get; set; } = "#808080";
    public CategoryType Type { get; set; }
    public string UsageType { get; set; } = "NotBusiness";
    /// <summary>
    /// Only the exact strings "Business" and "Personal" produce a label; the default "NotBusiness"
    /// or any other value, including a different casing, yields an empty string.
    /// </summary>
    public string UsageTypeLabel => UsageType switch
    {
        "Business" => "Business",
        "Personal" => "Personal",
        _ => ""
    };
    public bool IsHidden { get; set; }
    public decimal DeductiblePercent { get; set; }
    public CategoryTreeItemViewModel? Parent { get; set; }

    /// <summary>
    /// These totals start at zero; nothing in this class assigns them.
    /// </summary>
    public decimal ThisMonthAmount { get; set; }
    public decimal LastMonthAmount { get; set; }
    public decimal ThisQuarterAmount { get; set; }
    public decimal LastQuarterAmount { get; set; }
    public decimal Last30DaysAmount { get; set; }
    public decimal Last60DaysAmount { get; set; }
    public decimal Last90DaysAmount { get; set; }
    public decimal YearToDateAmount { get; set; }
    public decimal AllTimeAmount { get; set; }
    public decimal? BudgetAmount { get; set; }
    /// <summary>
    /// True when any period total is strictly positive; zero or negative totals, and the budget
    /// amount, don't count. Example: AllTimeAmount 12.50 with every other total at 0 gives true,
    /// and every total at -5 gives false.
    /// </summary>
    public bool IsInUse => ThisMonthAmount > 0 || LastMonthAmount > 0 || ThisQuarterAmount > 0 || LastQuarterAmount > 0 ||
                           Last30DaysAmount > 0 || Last60DaysAmount > 0 || Last90DaysAmount > 0 || YearToDateAmount > 0 || AllTimeAmount > 0;
    public bool IsUncategorized { get; set; }

    public IRelayCommand DeleteCommand { get; }
    public IRelayCommand EditCommand { get; }
    public IRelayCommand MergeCommand { get; }
    public IRelayCommand MoveCommand { get; }

    /// <summary>
    /// The DTO's colour replaces the grey default. DeductiblePercent, IsUncategorized and the
    /// amounts are not taken from the DTO and keep their defaults until assigned.
    /// </summary>
    public CategoryTreeItemViewModel(CategoryDto dto, CategoryTreeItemViewModel? parent, Action<CategoryTreeItemViewModel> deleteAction, Action<CategoryTreeItemViewModel?> editAction, Action<CategoryTreeItemViewModel> mergeAction, Action<CategoryTreeItemViewModel> moveAction)
    {
        Id = dto.Id;
        Name = dto.Name;
        Color = dto.Color;
        Type = dto.Type;
        UsageType = dto.UsageType;
        IsHidden = dto.IsHidden;
        Parent = parent;

        // Delete and Merge evaluate IsProtectedCategory each time their CanExecute is queried,
        // while Edit and Move have no guard and are always enabled.
        DeleteCommand = new RelayCommand(() => deleteAction(this), () => !IsProtectedCategory);
        EditCommand = new RelayCommand(() => editAction(this));
        MergeCommand = new RelayCommand(() => mergeAction(this), () => !IsProtectedCategory);
        MoveCommand = new RelayCommand(() => moveAction(this));

    }
}
