using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// ViewModel for the Adjustment Dialog.
/// </summary>
public partial class AdjustmentDialogViewModel : ViewModelBase
{
    private readonly IMediator? _mediator;

    /// <summary>
    /// Without a mediator the category list never loads, and only the fixed Categories and
    /// SelectedCategory apply.
    /// </summary>
    public AdjustmentDialogViewModel()
    {
        _mediator = null;
    }

    public AdjustmentDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Available categories for adjustment.
    /// </summary>
    public ObservableCollection<string> Categories { get; } = new()
    {
        "Miscellaneous:Adjustment",
        "Miscellaneous:Bank Fee",
        "Miscellaneous:Interest",
        "Miscellaneous:Other",
        "Income:Interest",
        "Banking:Fee"
    };

    /// <summary>
    /// Observable collection of category lookup items for the autocomplete control.
    /// </summary>
    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = new();

    /// <summary>
    /// AdjustmentAmount raises no change for its derived properties, so whoever sets it must raise
    /// FormattedAmount, IsPositive and AdjustmentDescription itself.
    /// </summary>
    [ObservableProperty]
    private decimal _adjustmentAmount;

    /// <summary>
    /// Formatted amount for display.
    /// </summary>
    public string FormattedAmount => AdjustmentAmount.ToString("C2");

    /// <summary>
    /// Whether the adjustment amount is positive.
    /// </summary>
    public bool IsPositive => AdjustmentAmount >= 0;

    /// <summary>
    /// Selected category name (read-only display field).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCreate))]
    private string _selectedCategory = "Miscellaneous:Adjustment";

    /// <summary>
    /// Selected category ID from the autocomplete.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCreate))]
    private Guid? _selectedCategoryId;

    /// <summary>
    /// Memo for the adjustment.
    /// </summary>
    [ObservableProperty]
    private string _memo = string.Empty;

    /// <summary>
    /// Statement period for display.
    /// </summary>
    [ObservableProperty]
    private string _statementPeriod = string.Empty;

    /// <summary>
    /// Description of what the adjustment will do.
    /// </summary>
    public string AdjustmentDescription => 
        $"This will {(IsPositive ? "add" : "subtract")} {FormattedAmount} to bring your cleared balance to match the statement.";

    /// <summary>
    /// Whether the Create button is enabled.
    /// </summary>
    public bool CanCreate => SelectedCategoryId.HasValue || !string.IsNullOrWhiteSpace(SelectedCategory);

    /// <summary>
    /// Called when Create is clicked with the adjustment details.
    /// </summary>
    public Action<decimal, string, string>? OnCreate { get; set; }

    /// <summary>
    /// Called when Cancel is clicked.
    /// </summary>
    public Action? OnCancel { get; set; }

    /// <summary>
    /// Dialog result for the parent window to track.
    /// </summary>
    public bool? DialogResult { get; private set; }

    /// <summary>
    /// Raises CanCreate again on top of the attribute on the field, so it fires twice per change.
    /// </summary>
    partial void OnSelectedCategoryChanged(string value)
    {
        OnPropertyChanged(nameof(CanCreate));
    }

    /// <summary>
    /// Initialize the dialog with the reconciliation difference.
    /// </summary>
    public void Initialize(decimal difference, string statementPeriod)
    {
        // Setting the amount does not refresh the derived text, hence the explicit notifications
        // below.
        AdjustmentAmount = difference;
        StatementPeriod = statementPeriod;
        // Overwrites any memo typed before Initialize, e.g. "Reconciliation adjustment - Jan
        // 2024".
        Memo = $"Reconciliation adjustment - {statementPeriod}";
        
        OnPropertyChanged(nameof(FormattedAmount));
        OnPropertyChanged(nameof(IsPositive));
        OnPropertyChanged(nameof(AdjustmentDescription));
        
        // Load categories
        _ = LoadCategoriesAsync();
    }

    /// <summary>
    /// Runs unawaited from Initialize; it resumes on the caller's context, so the collection
    /// updates happen where Initialize was called.
    /// </summary>
    private async Task LoadCategoriesAsync()
    {
        if (_mediator is null)
            return;

        // Cleared before the query, so a failed load leaves the list empty rather than stale.
        CategoryItems.Clear();
        try
        {
            var categories = await _mediator.Send(
                new GetAllCategoriesQuery(false));

            // Sorting by FullPath puts parents before their children; a null FullPath sorts first.
            var topLevel = categories.OrderBy(c => c.FullPath);
            
            foreach (var cat in topLevel)
            {
                CategoryItems.Add(new CategoryLookupItemWrapper(
                    cat.Id, 
                    cat.FullPath ?? cat.Name,
                    cat.Type ?? ""));
            }

            // Set default selection to Miscellaneous:Adjustment if available
            var defaultCat = CategoryItems.FirstOrDefault(c => 
                c.DisplayName.Contains("Miscellaneous") || 
                c.DisplayName.Contains("Adjustment"));
            
            // Falls back to the first item, or to null when the list is empty; the match is
            // case-sensitive and takes the first name containing either word.
            SelectedCategoryId = (defaultCat ?? CategoryItems.FirstOrDefault())?.Id;
        }
        catch
        {
            // Leave the list as it is if loading fails
        }
    }

    /// <summary>
    /// Reset the dialog for a new adjustment.
    /// </summary>
    public void Reset()
    {
        // Amount 0 counts as positive, so the description says "add" until Initialize runs.
        AdjustmentAmount = 0;
        SelectedCategory = "Miscellaneous:Adjustment";
        SelectedCategoryId = null;
        Memo = string.Empty;
        StatementPeriod = string.Empty;
        DialogResult = null;
    }

    [RelayCommand]
    private void Create()
    {
        // CanCreate stays true while either the id or the name is set, so this blocks only when
        // both are empty.
        if (!CanCreate) return;
        
        DialogResult = true;
        // Only the category name is passed; SelectedCategoryId is not reported to the caller.
        OnCreate?.Invoke(AdjustmentAmount, SelectedCategory, Memo);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }
}
