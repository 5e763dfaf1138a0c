/*
 * Edits how one bank transaction is split across categories, using the shared split editor for the
 * split lines and validation. InitializeAsync must run first: it records the transaction id and
 * header values, loads the visible categories into both this view model and the editor, then seeds
 * the editor with the absolute amount and any existing splits. The editor's validation callback
 * keeps CanSave and the save command's enabled state current. Saving maps each split's category
 * text to a category id, sends an UpdateTransactionSplitsCommand through MediatR and raises
 * CloseRequested with true on success; Cancel raises it with false.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// Simplified split editor for banking transactions - uses the shared SplitEditorViewModel.
/// </summary>
public partial class BankingSplitEditorViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly ILogger<BankingSplitEditorViewModel> _logger;

    /// <summary>
    /// Set only by InitializeAsync and read when building the save command; it stays Guid.Empty
    /// until initialization.
    /// </summary>
    private Guid _transactionId;

    [ObservableProperty]
    private string _transactionDescription = string.Empty;

    [ObservableProperty]
    private DateOnly _transactionDate;

    [ObservableProperty]
    private decimal _transactionAmount;

    /// <summary>
    /// This attribute only fires when the editor instance is replaced; changes inside the editor
    /// reach CanSave through ValidationChangedCallback.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private SplitEditorViewModel _splitEditor = new();

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    public ObservableCollection<CategorySummaryDto> Categories { get; } = new();

    public event EventHandler<bool>? CloseRequested;

    public bool CanSave => SplitEditor.IsBalanced && SplitEditor.AllSplitsValid;
    /// <summary>
    /// A negative amount means an expense; for example, -42.50 gives IsExpense true and
    /// AbsoluteAmount 42.50.
    /// </summary>
    public bool IsExpense => TransactionAmount < 0;
    public decimal AbsoluteAmount => Math.Abs(TransactionAmount);

    /// <summary>
    /// The callback is attached to the editor instance created by the field initializer.
    /// </summary>
    public BankingSplitEditorViewModel(IMediator mediator, ILogger<BankingSplitEditorViewModel> logger)
    {
        _mediator = mediator;
        _logger = logger;

        // Subscribe to validation changes
        SplitEditor.ValidationChangedCallback = OnValidationChanged;
    }

    public async Task InitializeAsync(
        Guid transactionId,
        string description,
        DateOnly date,
        decimal amount,
        IEnumerable<SplitLineViewModel>? existingSplits = null)
    {
        _transactionId = transactionId;
        TransactionDescription = description;
        TransactionDate = date;
        TransactionAmount = amount;
        ErrorMessage = null;
        IsLoading = true;

        try
        {
            await LoadCategoriesAsync();

            // Convert existing splits for initialization
            IEnumerable<(string CategoryName, decimal Amount, string Memo, bool IsBusiness)>? initialSplits = null;
            if (existingSplits != null && existingSplits.Any())
            {
                // Existing amounts are converted to positive values (a -30 split becomes 30) and
                // IsBusiness is reset to false. The projection is lazy and runs when
                // InitializeSplits enumerates it.
                initialSplits = existingSplits.Select(s => (
                    s.CategoryName,
                    Math.Abs(s.Amount),
                    s.Memo,
                    false
                ));
            }

            // Initialize the shared split editor
            SplitEditor.InitializeSplits(Math.Abs(amount), initialSplits);

            _logger.LogInformation(
                "Split editor initialized for transaction {Id}",
                transactionId);

            // Trigger initial validation update
            OnValidationChanged();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to initialize split editor");
            ErrorMessage = $"Failed to load: {ex.Message}";
        }
        finally
        {
            // Runs even when loading fails, so the busy flag clears and the save button reflects
            // the editor's current state.
            IsLoading = false;
            // Notify the save command that its CanExecute state may have changed
            OnPropertyChanged(nameof(CanSave));
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Both collections receive the same non-hidden categories in FullPath order; the order also
    /// decides which one wins a name lookup at save time.
    /// </summary>
    private async Task LoadCategoriesAsync()
    {
        Categories.Clear();
        SplitEditor.Categories.Clear();

        var categories = await _mediator.Send(
            new GetAllCategoriesQuery(IncludeHidden: false));

        foreach (var cat in categories.OrderBy(c => c.FullPath))
        {
            Categories.Add(cat);
            SplitEditor.Categories.Add(cat);
        }
    }

    private void OnValidationChanged()
    {
        OnPropertyChanged(nameof(CanSave));
        SaveCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        // Repeats the CanExecute check for cases where the command is run without the binding
        // first checking CanSave.
        if (!CanSave) return;

        IsLoading = true;
        ErrorMessage = null;

        try
        {
            // Convert ViewModel splits to Commands
            var splits = new List<SplitItem>();
            foreach (var split in SplitEditor.Splits)
            {
                // Find category ID from name
                var category = Categories.FirstOrDefault(c =>
                    c.FullPath == split.Category || c.Name == split.Category);

                // A split matches a category by full path or by bare name, and the first match in
                // FullPath order wins. On a miss the method stops before sending anything, and the
                // finally block still clears IsLoading.
                if (category == null)
                {
                    ErrorMessage = $"Category not found: {split.Category}";
                    return;
                }

                splits.Add(new SplitItem
                {
                    CategoryId = category.Id,
                    Amount = split.Amount,
                    Memo = split.Memo,
                    IsBusiness = split.IsBusiness
                });
            }

            var command = new UpdateTransactionSplitsCommand
            {
                TransactionId = _transactionId,
                Splits = splits
            };

            var result = await _mediator.Send(command);

            if (result.Success)
            {
                _logger.LogInformation("Created {Count} splits for transaction {Id}",
                    result.SplitsCreated, _transactionId);
                // True tells the listener that the splits were saved.
                CloseRequested?.Invoke(this, true);
            }
            else
            {
                // Uses a generic message when the handler reports failure without giving an error
                // text.
                ErrorMessage = result.Error ?? "Failed to save splits";
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save splits");
            ErrorMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // False tells the listener that the editor closed without saving.
        CloseRequested?.Invoke(this, false);
    }
}
