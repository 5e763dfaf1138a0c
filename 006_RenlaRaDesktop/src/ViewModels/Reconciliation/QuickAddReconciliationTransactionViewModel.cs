/*
 * Collects a single transaction during reconciliation and hands it to the host as a
 * CreateTransactionRequest. Initialize sets the account and date and starts loading categories
 * through the mediator into two parallel lists, one of plain options and one of lookup wrappers.
 * The Add command checks CanAdd, sets the amount's sign from IsExpense and passes the request and
 * the cleared flag to OnAdd, while Cancel calls OnCancel. Reset clears the entry fields for reuse
 * but leaves both category lists as loaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Transactions.DTOs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// ViewModel for quick transaction entry during reconciliation.
/// </summary>
public partial class QuickAddReconciliationTransactionViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private decimal _amount;

    [ObservableProperty]
    private CategoryOption? _selectedCategory;

    public ObservableCollection<CategoryOption> Categories { get; } = new();

    public ObservableCollection<RenlaRa.Desktop.Controls.CategoryLookupItemWrapper> CategoryItems { get; } = new();

    [ObservableProperty]
    private Guid? _selectedCategoryId;

    [ObservableProperty]
    private string? _memo;

    [ObservableProperty]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private bool _markAsClearedImmediately = true;

    public QuickAddReconciliationTransactionViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    // Parameterless constructor for XAML designer support / default DI if needed
    public QuickAddReconciliationTransactionViewModel()
    {
        // With no mediator, LoadCategoriesAsync returns at once, so the category lists stay empty
        // when this constructor is used.
        _mediator = null!;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private DateTime? _date = DateTime.Today;

    [ObservableProperty]
    private bool _isExpense = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private string _payee = string.Empty;

    public Guid AccountId { get; private set; }

    /// <summary>
    /// Amount may be entered as negative or positive here, and only zero is rejected, because Add
    /// applies the sign itself.
    /// </summary>
    public bool CanAdd => Date.HasValue && Amount != 0 && !string.IsNullOrWhiteSpace(Payee);

    partial void OnDateChanged(DateTime? value) => OnPropertyChanged(nameof(CanAdd));

    partial void OnAmountChanged(decimal value) => OnPropertyChanged(nameof(CanAdd));

    partial void OnPayeeChanged(string value) => OnPropertyChanged(nameof(CanAdd));

    /// <summary>
    /// Callback invoked when transaction should be added.
    /// </summary>
    public Action<CreateTransactionRequest, bool>? OnAdd { get; set; }

    /// <summary>
    /// Callback invoked when user cancels.
    /// </summary>
    public Action? OnCancel { get; set; }

    /// <summary>
    /// Dialog result indicating success.
    /// </summary>
    public bool? DialogResult { get; private set; }

    /// <summary>
    /// Initialize the view model for a specific account.
    /// </summary>
    public void Initialize(Guid accountId, string accountName, DateTime? defaultDate = null)
    {
        AccountId = accountId;
        AccountName = accountName;
        Date = defaultDate ?? DateTime.Today;
        // The load is started without awaiting, so Initialize returns before the category lists
        // are filled and the default category is selected.
        LoadCategoriesAsync();
    }

    private async Task LoadCategoriesAsync()
    {
        if (_mediator == null) return;

        // Both lists are cleared before the query runs, so a failure inside the try leaves them
        // empty or only partly filled.
        Categories.Clear();
        CategoryItems.Clear();
        try
        {
            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            foreach (var cat in categories)
            {
                Categories.Add(new CategoryOption
                {
                    Id = cat.Id,
                    Name = cat.FullPath ?? cat.Name,
                });
                
                CategoryItems.Add(new RenlaRa.Desktop.Controls.CategoryLookupItemWrapper(
                    cat.Id,
                    cat.FullPath ?? cat.Name,
                    cat.Type ?? ""));
            }

            // Picks the first category whose name contains "Miscellaneous" (case-sensitive),
            // otherwise the first category, otherwise null when the list is empty. The id is then
            // copied so that SelectedCategoryId matches the selection.
            SelectedCategory = Categories.FirstOrDefault(c => c.Name.Contains("Miscellaneous")) ?? Categories.FirstOrDefault();
            SelectedCategoryId = SelectedCategory?.Id;
        }
        catch
        {
            // Ignore errors loading categories, user can still create transaction
        }
    }

    public void Reset()
    {
        AccountId = Guid.Empty;
        AccountName = string.Empty;
        Date = DateTime.Today;
        Amount = 0;
        IsExpense = true;
        Payee = string.Empty;
        SelectedCategory = null;
        SelectedCategoryId = null;
        MarkAsClearedImmediately = true;
        Memo = null;
        DialogResult = null;
    }

    [RelayCommand]
    private void Add()
    {
        if (!CanAdd || !Date.HasValue) return;

        // The sign comes from IsExpense alone, so an entered 25 or -25 becomes -25 for an expense
        // and 25 otherwise. The time part of the date is dropped, and AutoCategorize is true only
        // when no category id is chosen.
        var request = new CreateTransactionRequest
        {
            AccountId = AccountId,
            Date = DateOnly.FromDateTime(Date.Value),
            Payee = Payee.Trim(),
            Amount = IsExpense ? -Math.Abs(Amount) : Math.Abs(Amount),
            CategoryId = SelectedCategoryId,
            Memo = Memo,
            AutoCategorize = SelectedCategoryId == null
        };

        // DialogResult is set before the callback runs, so it already reads true if the host
        // checks it inside OnAdd.
        DialogResult = true;
        OnAdd?.Invoke(request, MarkAsClearedImmediately);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }
}

public class CategoryOption
{
    public Guid? Id { get; init; }
    public string Name { get; init; } = string.Empty;
}
