/*
 * Backs a quick manual transaction entry form. The constructor starts loading accounts, the
 * category tree and the most used payees through MediatR queries into observable collections the
 * view binds to. Each change to Payee, Amount or SelectedAccount, and each start or end of an add,
 * re-evaluates CanAdd and the Add command. AddAsync creates any payee not yet in the suggestions,
 * turns the chosen category path into an id, sends the create command, notifies the cache service
 * and the view, and clears the form. Load failures are swallowed and leave the affected list
 * empty.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.Queries.GetCategoryTree;
using RenlaRa.Application.Payees.Queries.GetMostUsedPayees;
using RenlaRa.Application.Payees.Queries.SearchPayees;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

// Quick Add ViewModel for Manual Entry Screen
public partial class QuickAddViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly ICacheInvalidationService? _cacheInvalidationService;

    public QuickAddViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        // Fire-and-forget: each loader catches its own exceptions, so the discarded task does not
        // surface errors.
        _ = LoadDataAsync();
    }

    // Design-time constructor
    public QuickAddViewModel()
    {
        // With a null mediator the loaders, search and payee creation return early, so nothing is
        // loaded.
        _mediator = null!;
    }

    // Load all dropdown data
    private async Task LoadDataAsync()
    {
        // Runs the three loads one after another, not in parallel, in this fixed order.
        await LoadAccountsAsync();
        await LoadCategoriesAsync();
        await LoadPayeeSuggestionsAsync();
    }

    // Reload dropdown data
    public void RefreshDropdowns()
    {
        // Same as Refresh; the whole load runs again and each list is rebuilt.
        _ = LoadDataAsync();
    }

    // Load accounts from database
    private async Task LoadAccountsAsync()
    {
        if (_mediator == null) return;

        // Cleared before querying so a reload replaces entries instead of appending duplicates.
        Accounts.Clear();
        try
        {
            var query = new GetAllAccountsQuery(IncludeArchived: false);
            var accounts = await _mediator.Send(query);
            
            // Archived accounts are filtered here as well as through the query flag.
            foreach (var acc in accounts.Where(a => a.Status != "Archived"))
            {
                Accounts.Add(new QuickAddAccountItem(acc.Id, acc.Name));
            }

            // Picks the first account, or null when there are none, which keeps CanAdd false.
            SelectedAccount = Accounts.FirstOrDefault();
        }
        catch { }
    }

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    [CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedFor(nameof(CanAdd))]
    private QuickAddAccountItem? _selectedAccount;

    /// <summary>
    /// NotifyPropertyChangedFor only raises PropertyChanged for CanAdd; the command's CanExecute
    /// must be refreshed explicitly.
    /// </summary>
    partial void OnSelectedAccountChanged(QuickAddAccountItem? value)
    {
        AddCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Amount must be strictly positive; the sign is applied later from IsExpense, so a typed 25
    /// becomes -25 for an expense.
    /// </summary>
    public bool CanAdd => !IsAdding
                          && SelectedAccount != null
                          && !string.IsNullOrWhiteSpace(Payee)
                          && Amount > 0;

    /// <summary>Raised after a transaction has been added successfully.</summary>
    public event EventHandler? TransactionAdded;

    /// <summary>Raised after a successful add so the view can move focus to PayeeBox.</summary>
    public event EventHandler? FocusPayeeRequested;

    // Load categories from shared source
    private async Task LoadCategoriesAsync()
    {
        if (_mediator == null) return;

        Categories.Clear();
        try
        {
            var query = new GetCategoryTreeQuery(IncludeHidden: false);
            var categoryTree = await _mediator.Send(query);

            foreach (var category in categoryTree)
            {
                Categories.Add(MapToCategoryItem(category));
            }
        }
        catch { }
    }

    // Map category dto to category item for the dropdown
    private static CategoryItem MapToCategoryItem(RenlaRa.Application.Categories.DTOs.CategoryTreeItemDto dto)
    {
        // Nodes with children start expanded; a UsageType string that does not parse to the enum
        // gives null rather than failing.
        var item = new CategoryItem
        {
            Id = dto.Id,
            Name = dto.Name,
            FullPath = dto.FullPath,
            IsExpanded = dto.Children.Count > 0,
            UsageType = Enum.TryParse<CategoryUsageType>(dto.UsageType, out var usageType)
                ? usageType : (CategoryUsageType?)null
        };

        // Recurses so the whole tree is mapped depth-first, each child keeping its place under its
        // parent.
        foreach (var child in dto.Children)
        {
            item.Children.Add(MapToCategoryItem(child));
        }

        return item;
    }

    // The picker hands back the chosen category's path; the transaction is saved with its id.
    private static Guid? FindCategoryId(IEnumerable<CategoryItem> items, string? fullPath) =>
        items.Select(i => i.FullPath == fullPath ? i.Id : FindCategoryId(i.Children, fullPath))
            .FirstOrDefault(id => id.HasValue);

    // Load payee suggestions
    private async Task LoadPayeeSuggestionsAsync()
    {
        if (_mediator == null) return;

        PayeeSuggestions.Clear();
        try
        {
            // Only the 100 most used payees are preloaded; others are found through
            // SearchPayeesAsync.
            var query = new GetMostUsedPayeesQuery(Limit: 100);
            var payees = await _mediator.Send(query);

            foreach (var payee in payees)
            {
                var suggestion = new PayeeSuggestion
                {
                    PayeeMasterId = payee.Id,
                    Name = payee.Name,
                    DefaultCategoryId = payee.DefaultCategoryId,
                    DefaultCategory = payee.DefaultCategoryName,
                    DefaultBusinessType = payee.DefaultBusinessType,
                    UseCount = payee.UsageCount
                };

                PayeeSuggestions.Add(suggestion);
            }
        }
        catch {  }
    }

    // Refresh all dropdown data
    public void Refresh()
    {
        _ = LoadDataAsync();
    }

    // Handle payee selection to set the payee name, category and type
    public void OnPayeeSelected(PayeeSuggestion suggestion)
    {
        // A null selection changes nothing.
        if (suggestion != null)
        {
            Payee = suggestion.Name;
            // The payee's default category fills Category only when the user has not chosen one,
            // so a manual choice is kept.
            if (!string.IsNullOrEmpty(suggestion.DefaultCategory) && string.IsNullOrEmpty(Category))
            {
                Category = suggestion.DefaultCategory;
            }

            // Optional type hint
            if (!string.IsNullOrEmpty(suggestion.DefaultCategory))
            {
                // Runs even when Category was not replaced: a default of "Income:Salary" sets
                // income, "Food" sets expense.
                IsExpense = !suggestion.DefaultCategory.StartsWith("Income");
            }
        }
    }

    // Search payees, fetching up to 15 matches
    public async Task<IReadOnlyList<PayeeSuggestion>> SearchPayeesAsync(string searchText, CancellationToken ct)
    {
        // Blank input returns an empty list without querying.
        if (_mediator == null || string.IsNullOrWhiteSpace(searchText)) return Array.Empty<PayeeSuggestion>();

        try
        {
            var query = new SearchPayeesQuery(SearchTerm: searchText, Limit: 15);
            var results = await _mediator.Send(query, ct);

            // LastUsedDate is set to today for every result, not read from the query.
            return results.Select(static p => new PayeeSuggestion
            {
                PayeeMasterId = p.Id,
                Name = p.Name,
                DefaultCategoryId = p.DefaultCategoryId,
                DefaultCategory = p.DefaultCategoryName,
                DefaultBusinessType = p.DefaultBusinessType,
                UseCount = p.UsageCount,
                LastUsedDate = DateTime.Today
            }).ToArray();
        }
        catch (OperationCanceledException)
        {
            // Cancellation, like any other failure, yields an empty list so the caller never sees
            // an exception.
            return Array.Empty<PayeeSuggestion>();
        }
        catch { return Array.Empty<PayeeSuggestion>(); }
    }

    // Create a payee and add it to the suggestions
    public async Task AutoCreatePayeeAsync(string payeeName)
    {
        if (_mediator == null || string.IsNullOrWhiteSpace(payeeName)) return;

        try
        {
            var createPayeeCommand = new RenlaRa.Application.Payees.Commands.CreatePayeeMaster.CreatePayeeMasterCommand(
                Name: payeeName.Trim());
            var createdId = await _mediator.Send(createPayeeCommand);

            // Adding locally means AddAsync's later name check finds this payee and does not
            // create it again. Failures are swallowed, so the transaction is still created.
            PayeeSuggestions.Add(new PayeeSuggestion
            {
                PayeeMasterId = createdId,
                Name = payeeName.Trim(),
                DefaultCategoryId = null,
                DefaultCategory = null,
                DefaultBusinessType = nameof(RenlaRa.Domain.Transactions.BusinessType.Personal),
                UseCount = 0,
                LastUsedDate = DateTime.Today
            });
        }
        catch { }
    }

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private async Task AddAsync()
    {
        // Guards re-entry when AddAsync is reached through HandleEnterKey rather than the command.
        if (IsAdding) return;
        if (!CanAdd) { ValidationError = "Please fill in all required fields"; return; }

        // IsAdding makes CanAdd false; the explicit notify disables the button while the add runs.
        IsAdding = true;
        AddCommand.NotifyCanExecuteChanged();

        try
        {
            // The trimmed name is used for the case-insensitive lookup, so "Cafe " matches an
            // existing "cafe".
            var payeeName = Payee?.Trim();
            // Auto-create payee if new to the dropdown list
            if (!string.IsNullOrWhiteSpace(payeeName) && !PayeeSuggestions.Any(s => string.Equals(s.Name, payeeName, StringComparison.OrdinalIgnoreCase)))
            {
                await AutoCreatePayeeAsync(payeeName);
            }

            // A null Date falls back to today; CategoryId is null when no category is chosen or
            // the path matches no node; the business type is always Personal.
            var request = new CreateTransactionRequest
            {
                AccountId = SelectedAccount!.Id,
                Date = Date.HasValue ? DateOnly.FromDateTime(Date.Value) : DateOnly.FromDateTime(DateTime.Today),
                Amount = IsExpense ? -Amount : Amount,
                Payee = Payee ?? string.Empty,
                CategoryId = FindCategoryId(Categories, Category),
                BusinessType = BusinessType.Personal
            };

            var command = new CreateTransactionCommand(request);
            await _mediator.Send(command);

            // Lets other views drop cached transaction data.
            _cacheInvalidationService?.InvalidateTransactions("QuickAddTransaction");

            // Raised before ClearForm, so handlers still see the entered values. ClearForm keeps
            // Date and SelectedAccount, so consecutive entries share them.
            TransactionAdded?.Invoke(this, EventArgs.Empty);
            ClearForm();

            // Move focus back to payee for continuous entry
            FocusPayeeRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // The form is not cleared on failure, so the user can retry with the same values.
            ValidationError = $"Failed to add transaction: {ex.Message}";
        }
        finally
        {
            // Runs on success and failure so the button is always re-enabled.
            IsAdding = false;
            AddCommand.NotifyCanExecuteChanged();
        }
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private string _payee = string.Empty;

    /// <summary>
    /// Editing the payee clears any earlier error message.
    /// </summary>
    partial void OnPayeeChanged(string? value)
    {
        AddCommand.NotifyCanExecuteChanged();
        ValidationError = null;
    }

    [ObservableProperty]
    private string? _category;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private decimal _amount;

    /// <summary>
    /// Editing the amount also clears the error and refreshes the command.
    /// </summary>
    partial void OnAmountChanged(decimal value)
    {
        AddCommand.NotifyCanExecuteChanged();
        ValidationError = null;
    }

    /// <summary>
    /// New entries default to expense; ClearForm restores this.
    /// </summary>
    [ObservableProperty]
    private bool _isExpense = true;

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    private bool _isAdding;

    [ObservableProperty]
    private string? _validationError;

    /// <summary>
    /// Set once at construction; ClearForm does not reset it.
    /// </summary>
    [ObservableProperty]
    private DateTime? _date = DateTime.Today;

    public ObservableCollection<QuickAddAccountItem> Accounts { get; } = new();

    public ObservableCollection<CategoryItem> Categories { get; } = new();

    public ObservableCollection<PayeeSuggestion> PayeeSuggestions { get; } = new();

    [RelayCommand]
    private void ClearForm()
    {
        // Leaves Date, SelectedAccount and IsExpanded untouched for fast repeated entry.
        Payee = string.Empty;
        Category = null;
        Amount = 0;
        IsExpense = true;
        ValidationError = null;
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    /// <summary>
    /// Returns true when an add was started so the view can mark the key as handled; AddAsync
    /// catches its own errors.
    /// </summary>
    public bool HandleEnterKey()
    {
        if (CanAdd)
        {
            _ = AddAsync();
            return true;
        }
        return false;
    }
}

/// <summary>
/// Lightweight account entry for the dropdown; ToString returns Name so a list without a template
/// shows the account name.
/// </summary>
public class QuickAddAccountItem
{
    public Guid Id { get; }
    public string Name { get; }

    public QuickAddAccountItem(Guid id, string name)
    {
        Id = id;
        Name = name;
    }

    public override string ToString() => Name;
}
