/*
 * Backs a dialog that adds an expense category to a budget, or edits one already in it, and sends
 * the result through MediatR. The constructor starts loading the category list without waiting for
 * it. A caller then either calls LoadForEdit with an existing row, which sets CategoryId and
 * switches the dialog to edit mode, or calls Reset to return to add mode. SaveCommand uses
 * IsEditing to choose between the add and update commands, then raises OnSaved if it is set.
 * Per-month amounts are sent only when UseVariableAmounts is on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Budgets.Commands.AddBudgetCategory;
using RenlaRa.Application.Budgets.Commands.UpdateBudgetCategory;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Budgets;

public partial class BudgetCategoryDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly Guid _budgetId;

    /// <summary>
    /// Changing the selection or the amount recomputes CanSave and re-queries SaveCommand, so the
    /// Save button's enabled state follows the input.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private CategorySummaryDto? _selectedCategory;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private decimal _amount;

    /// <summary>
    /// Switching this on also fills every month from Amount when Amount is positive (see
    /// OnUseVariableAmountsChanged).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMonthlyAmounts))]
    private bool _useVariableAmounts;

    [ObservableProperty]
    private bool _allowRollover;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAlertThreshold))]
    private bool _enableAlert;

    /// <summary>
    /// Starts at 80 and returns to 80 on Reset. It is sent only when EnableAlert is true; otherwise
    /// the request carries null.
    /// </summary>
    [ObservableProperty]
    private int _alertThresholdPercent = 80;

    [ObservableProperty]
    private bool _alertOnExceed;

    // Monthly amounts
    [ObservableProperty]
    private decimal _januaryAmount;

    [ObservableProperty]
    private decimal _februaryAmount;

    [ObservableProperty]
    private decimal _marchAmount;

    [ObservableProperty]
    private decimal _aprilAmount;

    [ObservableProperty]
    private decimal _mayAmount;

    [ObservableProperty]
    private decimal _juneAmount;

    [ObservableProperty]
    private decimal _julyAmount;

    [ObservableProperty]
    private decimal _augustAmount;

    [ObservableProperty]
    private decimal _septemberAmount;

    [ObservableProperty]
    private decimal _octoberAmount;

    [ObservableProperty]
    private decimal _novemberAmount;

    [ObservableProperty]
    private decimal _decemberAmount;

    /// <summary>
    /// Set only by LoadForEdit and cleared by Reset. Having a value puts the dialog in edit mode.
    /// It raises no change notification itself, so its dependents are notified by hand.
    /// </summary>
    public Guid? CategoryId { get; private set; }
    public bool IsEditing => CategoryId.HasValue;

    public string DialogTitle => IsEditing ? "Edit Budget Category" : "Add Budget Category";
    public string SaveButtonText => IsEditing ? "Save Changes" : "Add Category";

    public bool ShowMonthlyAmounts => UseVariableAmounts;
    public bool ShowAlertThreshold => EnableAlert;

    /// <summary>
    /// Indicates whether the Save button should be enabled. True when a category is selected
    /// and the amount is non-negative.
    /// </summary>
    public bool CanSave => (SelectedCategory != null || IsEditing) && Amount >= 0m;

    /// <summary>
    /// OnSaved runs only after the add or update send finishes without throwing. OnCancelled runs
    /// from Cancel.
    /// </summary>
    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    // Available categories for selection
    public ObservableCollection<CategorySummaryDto> AvailableCategories { get; } = [];

    public BudgetCategoryDialogViewModel(IMediator mediator, Guid budgetId)
    {
        _mediator = mediator;
        _budgetId = budgetId;
        // The constructor does not wait for this load. If LoadForEdit runs right after
        // construction, AvailableCategories may still be empty and SelectedCategory stays null.
        // CanSave allows saving in edit mode without a selection.
        _ = LoadCategoriesAsync();
    }

    private async Task LoadCategoriesAsync()
    {
        try
        {
            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            AvailableCategories.Clear();
            // Only categories whose Type is exactly "Expense" are offered; the comparison is
            // case-sensitive.
            foreach (var category in categories.Where(c => c.Type == "Expense"))
            {
                AvailableCategories.Add(category);
            }
        }
        catch
        {
            // Load errors are ignored
        }
    }

    public void LoadForEdit(Guid categoryId, string categoryName, AnnualBudgetCategoryRowDto rowDto)
    {
        CategoryId = categoryId;
        
        // Find the category in available list
        SelectedCategory = AvailableCategories.FirstOrDefault(c => c.Id == categoryId);

        // At first Amount holds the yearly average, so a TotalBudget of 1200 gives 100. When all
        // months match, it is overwritten below with the first month's budget.
        Amount = rowDto.TotalBudget / 12; // Average
        AllowRollover = rowDto.AllowRollover;
        
        // Check if amounts vary by month
        var hasVariableAmounts = rowDto.Months.Any(m => m.Budget != rowDto.Months[0].Budget);
        // This assignment runs OnUseVariableAmountsChanged, which may copy the averaged Amount
        // into every month. When the amounts vary, the explicit assignments that follow overwrite
        // those values.
        UseVariableAmounts = hasVariableAmounts;
        
        if (hasVariableAmounts)
        {
            JanuaryAmount = rowDto.Months[0].Budget;
            FebruaryAmount = rowDto.Months[1].Budget;
            MarchAmount = rowDto.Months[2].Budget;
            AprilAmount = rowDto.Months[3].Budget;
            MayAmount = rowDto.Months[4].Budget;
            JuneAmount = rowDto.Months[5].Budget;
            JulyAmount = rowDto.Months[6].Budget;
            AugustAmount = rowDto.Months[7].Budget;
            SeptemberAmount = rowDto.Months[8].Budget;
            OctoberAmount = rowDto.Months[9].Budget;
            NovemberAmount = rowDto.Months[10].Budget;
            DecemberAmount = rowDto.Months[11].Budget;
        }
        else
        {
            Amount = rowDto.Months[0].Budget;
            ApplyAmountToAllMonths();
        }

        // These properties derive from CategoryId, which raises no notification of its own, so the
        // bindings are refreshed here.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(DialogTitle));
        OnPropertyChanged(nameof(SaveButtonText));
        OnPropertyChanged(nameof(CanSave));
    }

    /// <summary>
    /// Returns every field to its add-mode default so one instance can be reused for the next add.
    /// </summary>
    public void Reset()
    {
        CategoryId = null;
        SelectedCategory = null;
        Amount = 0;
        UseVariableAmounts = false;
        AllowRollover = false;
        EnableAlert = false;
        AlertThresholdPercent = 80;
        AlertOnExceed = false;
        ClearMonthlyAmounts();

        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(DialogTitle));
        OnPropertyChanged(nameof(SaveButtonText));
        OnPropertyChanged(nameof(CanSave));
    }

    /// <summary>
    /// This generated hook runs after UseVariableAmounts changes. Switching on with Amount &gt; 0
    /// sets each month to Amount. Switching off leaves the monthly values as they are, but they are
    /// then not sent.
    /// </summary>
    partial void OnUseVariableAmountsChanged(bool value)
    {
        if (value && Amount > 0)
        {
            ApplyAmountToAllMonths();
        }
    }

    private void ClearMonthlyAmounts()
    {
        JanuaryAmount = 0;
        FebruaryAmount = 0;
        MarchAmount = 0;
        AprilAmount = 0;
        MayAmount = 0;
        JuneAmount = 0;
        JulyAmount = 0;
        AugustAmount = 0;
        SeptemberAmount = 0;
        OctoberAmount = 0;
        NovemberAmount = 0;
        DecemberAmount = 0;
    }

    /// <summary>
    /// Also exposed as ApplyAmountToAllMonthsCommand, so the view can push the single amount into
    /// every month on demand.
    /// </summary>
    [RelayCommand]
    private void ApplyAmountToAllMonths()
    {
        JanuaryAmount = Amount;
        FebruaryAmount = Amount;
        MarchAmount = Amount;
        AprilAmount = Amount;
        MayAmount = Amount;
        JuneAmount = Amount;
        JulyAmount = Amount;
        AugustAmount = Amount;
        SeptemberAmount = Amount;
        OctoberAmount = Amount;
        NovemberAmount = Amount;
        DecemberAmount = Amount;
    }

    /// <summary>
    /// The command is disabled while CanSave is false: no category is selected outside edit mode,
    /// or Amount is negative.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        try
        {
            if (IsEditing)
            {
                await UpdateCategoryAsync();
            }
            else
            {
                await AddCategoryAsync();
            }

            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            // A failure in either send is reported through SetError, and OnSaved is not raised.
            SetError($"Failed to save category: {ex.Message}");
        }
    }

    private async Task AddCategoryAsync()
    {
        // Without a selection nothing is sent, yet SaveAsync still raises OnSaved afterwards.
        if (SelectedCategory == null) return;

        var request = new AddBudgetCategoryRequest
        {
            BudgetId = _budgetId,
            CategoryId = SelectedCategory.Id,
            CategoryName = SelectedCategory.Name,
            Amount = Amount,
            AllowRollover = AllowRollover,
            AlertThresholdPercent = EnableAlert ? AlertThresholdPercent : null,
            AlertOnExceed = AlertOnExceed,
            MonthlyAmounts = UseVariableAmounts ? GetMonthlyAmounts() : null
        };

        await _mediator.Send(new AddBudgetCategoryCommand(request));
    }

    private async Task UpdateCategoryAsync()
    {
        // With no CategoryId nothing is sent, but SaveAsync still raises OnSaved.
        if (CategoryId == null) return;

        // Unlike the add request, no category name is included; the category is identified by
        // CategoryId alone.
        var request = new UpdateBudgetCategoryRequest
        {
            BudgetId = _budgetId,
            CategoryId = CategoryId.Value,
            Amount = Amount,
            AllowRollover = AllowRollover,
            AlertThresholdPercent = EnableAlert ? AlertThresholdPercent : null,
            AlertOnExceed = AlertOnExceed,
            MonthlyAmounts = UseVariableAmounts ? GetMonthlyAmounts() : null
        };

        await _mediator.Send(new UpdateBudgetCategoryCommand(request));
    }

    /// <summary>
    /// Keys are month numbers from 1 for January to 12 for December. Both request types take this
    /// same shape.
    /// </summary>
    private Dictionary<int, decimal> GetMonthlyAmounts()
    {
        return new Dictionary<int, decimal>
        {
            { 1, JanuaryAmount },
            { 2, FebruaryAmount },
            { 3, MarchAmount },
            { 4, AprilAmount },
            { 5, MayAmount },
            { 6, JuneAmount },
            { 7, JulyAmount },
            { 8, AugustAmount },
            { 9, SeptemberAmount },
            { 10, OctoberAmount },
            { 11, NovemberAmount },
            { 12, DecemberAmount }
        };
    }

    [RelayCommand]
    private void Cancel()
    {
        // Only raises the callback; the entered values stay until Reset is called.
        OnCancelled?.Invoke();
    }
}
