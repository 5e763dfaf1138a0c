using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetCategoryTree;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Attachments;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// The values of the fields that decide whether a save changes balances, as they were when the
/// editor opened, with a flag per field telling whether it changed since.
/// </summary>
public record StructuralChangeDiagnostics(
    bool DateChanged,
    DateTime? OriginalDate,
    bool AmountChanged,
    decimal OriginalAmount,
    bool IsExpenseChanged,
    bool OriginalIsExpense,
    bool AccountChanged,
    Guid? OriginalAccountId);

/// <summary>
/// Edits one transaction, new or existing. Saving, cancelling and deleting are left to the owner
/// through <see cref="OnSave"/>, <see cref="OnCancel"/> and <see cref="OnDelete"/>; the editor
/// only holds the values and tells what changed since it opened.
/// </summary>
public partial class TransactionEditorViewModel : ViewModelBase
{
    private static readonly Regex AmazonPayeePattern = new("(AMAZON|AMZN)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private readonly IMediator _mediator;
    private readonly IAttachmentStorageService? _attachmentStorageService;
    private readonly IAmazonOrderMatchingService? _amazonMatchingService;
    private readonly IAmazonMatchingCoordinator? _amazonCoordinator;
    private readonly ILogger<TransactionEditorViewModel>? _logger;

    // Set while the owner handles a save; the owner clears it through ResetSaveGuard when the save
    // stops early, so a second click cannot send the same save twice.
    private bool _isSaving;

    // A pending (not yet posted) bank transaction being edited; it has no TransactionId yet.
    private Guid? _pendingTransactionId;

    private DateTime? _originalDate;
    private decimal _originalAmount;
    private bool _originalIsExpense;
    private Guid? _originalAccountId;

    public TransactionEditorViewModel(
        IMediator mediator,
        IAttachmentStorageService? attachmentStorageService = null,
        IAmazonOrderMatchingService? amazonMatchingService = null,
        IAmazonMatchingCoordinator? amazonCoordinator = null,
        ILogger<TransactionEditorViewModel>? logger = null,
        INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _attachmentStorageService = attachmentStorageService;
        _amazonMatchingService = amazonMatchingService;
        _amazonCoordinator = amazonCoordinator;
        _logger = logger;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditing))]
    [NotifyPropertyChangedFor(nameof(CanMatchAmazon))]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private Guid? _transactionId;

    [ObservableProperty]
    private DateTime? _date = DateTime.Today;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMatchAmazon))]
    private string? _payee;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private bool _isExpense = true;

    [ObservableProperty]
    private string? _memo;

    [ObservableProperty]
    private string? _checkNumber;

    [ObservableProperty]
    private string? _reference;

    [ObservableProperty]
    private bool _isBusiness;

    /// <summary>
    /// The category path as the pickers show it ("Food:Groceries"), or "[Account]" for a transfer.
    /// </summary>
    [ObservableProperty]
    private string? _category;

    [ObservableProperty]
    private Guid? _selectedCategoryId;

    [ObservableProperty]
    private QuickAddAccountItem? _selectedAccount;

    [ObservableProperty]
    private bool _isTransfer;

    [ObservableProperty]
    private string? _transferAccountName;

    [ObservableProperty]
    private Guid? _transferTargetAccountId;

    [ObservableProperty]
    private bool _isSplit;

    [ObservableProperty]
    private TransactionStatus _status = TransactionStatus.Pending;

    /// <summary>
    /// Whether the status choices include Reconciled; the owner sets it from the unlock setting.
    /// </summary>
    [ObservableProperty]
    private bool _isReconciledStatusVisible;

    [ObservableProperty]
    private AttachmentPanelViewModel? _attachmentPanel;

    [ObservableProperty]
    private string? _amazonMatchMessage;

    public ObservableCollection<QuickAddAccountItem> Accounts { get; } = new();

    /// <summary>
    /// The category tree, followed by the other accounts as "[Account]" transfer entries.
    /// </summary>
    public ObservableCollection<CategoryItem> Categories { get; } = new();

    public ObservableCollection<string> Tags { get; } = new();

    public SplitEditorViewModel SplitEditor { get; } = new();

    /// <summary>The transfer pair of the transaction as loaded; null when it had none.</summary>
    public Guid? TransferPairId { get; private set; }

    /// <summary>The transfer account of the transaction as loaded; null when it was no transfer.</summary>
    public Guid? OriginalTransferAccountId { get; private set; }

    public string? OriginalPayeeName { get; private set; }

    public bool WasReconciledAtOpen { get; private set; }

    public Action<TransactionEditorViewModel>? OnSave { get; set; }
    public Action? OnCancel { get; set; }
    public Action<TransactionEditorViewModel>? OnDelete { get; set; }

    /// <summary>
    /// True for a posted transaction (it has an id) and for a pending bank transaction set through
    /// <see cref="SetPendingTransactionEditMode"/>.
    /// </summary>
    public bool IsEditing => TransactionId.HasValue || _pendingTransactionId.HasValue;

    /// <summary>
    /// True when the date, the amount, its direction or the account changed since the editor
    /// opened; such a save changes balances.
    /// </summary>
    public bool HasStructuralChanges
    {
        get
        {
            if (!IsEditing) return false;
            var d = GetStructuralChangeDiagnostics();
            return d.DateChanged || d.AmountChanged || d.IsExpenseChanged || d.AccountChanged;
        }
    }

    /// <summary>
    /// True when an existing transaction's payee was renamed, which is when the owner offers to
    /// learn the new name for the payee's other transactions.
    /// </summary>
    public bool ShouldPromptForLearning =>
        IsEditing
        && !string.IsNullOrWhiteSpace(Payee)
        && !string.Equals(Payee.Trim(), OriginalPayeeName?.Trim(), StringComparison.OrdinalIgnoreCase);

    public bool CanMatchAmazon =>
        _amazonMatchingService != null
        && (TransactionId ?? _pendingTransactionId).HasValue
        && !string.IsNullOrEmpty(Payee)
        && AmazonPayeePattern.IsMatch(Payee);

    public StructuralChangeDiagnostics GetStructuralChangeDiagnostics() => new(
        DateChanged: Date?.Date != _originalDate?.Date,
        OriginalDate: _originalDate,
        AmountChanged: Amount != _originalAmount,
        OriginalAmount: _originalAmount,
        IsExpenseChanged: IsExpense != _originalIsExpense,
        OriginalIsExpense: _originalIsExpense,
        AccountChanged: SelectedAccount?.Id != _originalAccountId,
        OriginalAccountId: _originalAccountId);

    /// <summary>
    /// Loads the accounts and the category tree the pickers offer.
    /// </summary>
    public async Task RefreshDropdownDataAsync()
    {
        var accounts = await _mediator.Send(new GetAllAccountsQuery());
        var categories = await _mediator.Send(new GetCategoryTreeQuery());

        var selectedAccountId = SelectedAccount?.Id;
        Accounts.Clear();
        foreach (var account in accounts.Where(a => a.Status != "Archived").OrderBy(a => a.Name))
            Accounts.Add(new QuickAddAccountItem(account.Id, account.Name));
        SelectedAccount = Accounts.FirstOrDefault(a => a.Id == selectedAccountId);

        Categories.Clear();
        foreach (var category in categories)
            Categories.Add(ToCategoryItem(category));
        foreach (var account in Accounts)
        {
            Categories.Add(new CategoryItem
            {
                Name = account.Name,
                FullPath = "[" + account.Name + "]",
                TransferAccountId = account.Id,
                IsAccount = true
            });
        }

        SplitEditor.Categories.Clear();
        foreach (var summary in Flatten(categories))
        {
            SplitEditor.Categories.Add(new CategorySummaryDto
            {
                Id = summary.Id,
                Name = summary.Name,
                FullPath = summary.FullPath,
                Type = summary.Type,
                UsageType = summary.UsageType
            });
        }
    }

    /// <summary>
    /// Marks the editor as editing a pending bank transaction; it saves through the owner like an
    /// existing one but has no posted transaction id.
    /// </summary>
    public void SetPendingTransactionEditMode(Guid pendingTransactionId)
    {
        _pendingTransactionId = pendingTransactionId;
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(CanMatchAmazon));
        DeleteCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Fills the editor from a listed transaction and remembers the values it opened with.
    /// </summary>
    public async Task LoadTransactionAsync(TransactionRowViewModel row)
    {
        await RefreshDropdownDataAsync();

        TransactionId = row.Id;
        Date = row.Date;
        Payee = row.Payee;
        OriginalPayeeName = row.Payee;
        Amount = Math.Abs(row.Amount);
        IsExpense = row.Amount < 0;
        Memo = row.Memo;
        CheckNumber = row.CheckNumber;
        Reference = row.Reference;
        IsBusiness = row.IsBusiness;
        Status = row.Status;
        WasReconciledAtOpen = row.IsReconciled;
        SelectedAccount = Accounts.FirstOrDefault(a => a.Id == row.AccountId);

        IsTransfer = row.IsTransfer;
        TransferAccountName = row.TransferAccountName;
        TransferTargetAccountId = row.IsTransfer ? row.TransferAccountId : null;
        OriginalTransferAccountId = TransferTargetAccountId;
        TransferPairId = row.TransferPairId;
        Category = row.IsTransfer && !string.IsNullOrEmpty(row.TransferAccountName)
            ? $"[{row.TransferAccountName}]"
            : row.Category;
        SelectedCategoryId = row.IsTransfer ? null : row.CategoryId;

        Tags.Clear();
        foreach (var tag in row.TagNames)
            Tags.Add(tag);

        IsSplit = row.IsSplit && row.SplitDtos is { Count: > 0 };
        if (IsSplit)
        {
            // Split lines carry the parent's sign, as the split editor expects them.
            var sign = row.Amount < 0 ? -1 : 1;
            SplitEditor.InitializeSplits(Amount, row.SplitDtos!.Select(s => (
                (string?)(s.CategoryFullPath ?? s.CategoryName),
                s.Amount * sign,
                (string?)s.Memo,
                s.BusinessType == "Business")));
        }

        _originalDate = Date;
        _originalAmount = Amount;
        _originalIsExpense = IsExpense;
        _originalAccountId = SelectedAccount?.Id;

        if (_attachmentStorageService != null)
        {
            AttachmentPanel = new AttachmentPanelViewModel(_mediator, _attachmentStorageService);
            AttachmentPanel.Initialize(AttachmentEntityType.Transaction, row.Id);
            await AttachmentPanel.LoadAttachmentsAsync();
        }
    }

    /// <summary>
    /// Clears the editor for a new transaction in the given account (none when null); the pickers
    /// load in the background.
    /// </summary>
    public void Reset(Guid? accountId)
    {
        TransactionId = null;
        _pendingTransactionId = null;
        Date = DateTime.Today;
        Payee = null;
        OriginalPayeeName = null;
        Amount = 0;
        IsExpense = true;
        Memo = null;
        CheckNumber = null;
        Reference = null;
        IsBusiness = false;
        Category = null;
        SelectedCategoryId = null;
        IsTransfer = false;
        TransferAccountName = null;
        TransferTargetAccountId = null;
        OriginalTransferAccountId = null;
        TransferPairId = null;
        IsSplit = false;
        Status = TransactionStatus.Pending;
        WasReconciledAtOpen = false;
        Tags.Clear();
        AttachmentPanel = null;
        ResetSaveGuard();

        _ = LoadForNewTransactionAsync(accountId);
    }

    private async Task LoadForNewTransactionAsync(Guid? accountId)
    {
        try
        {
            await RefreshDropdownDataAsync();
            SelectedAccount = Accounts.FirstOrDefault(a => a.Id == accountId);
            _originalAccountId = SelectedAccount?.Id;
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "load accounts and categories");
        }
    }

    /// <summary>
    /// Lets the editor save again after the owner stopped a save (a cancelled confirmation, a
    /// blocked edit or a failure).
    /// </summary>
    public void ResetSaveGuard()
    {
        _isSaving = false;
        SaveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Picking a category fills its id; a "[Account]" entry makes the transaction a transfer to
    /// that account.
    /// </summary>
    partial void OnCategoryChanged(string? value)
    {
        var item = FindByPath(Categories, value);
        if (item is { IsTransfer: true })
        {
            IsTransfer = true;
            TransferTargetAccountId = item.TransferAccountId;
            TransferAccountName = item.Name;
            SelectedCategoryId = null;
        }
        else if (item != null)
        {
            IsTransfer = false;
            TransferTargetAccountId = null;
            SelectedCategoryId = item.CategoryId;
        }
    }

    /// <summary>
    /// Ticking Split starts the split lines from the amount; a loaded split replaces them with its
    /// own lines right after.
    /// </summary>
    partial void OnIsSplitChanged(bool value)
    {
        if (value)
            SplitEditor.InitializeSplits(Amount);
    }

    partial void OnAmountChanged(decimal value) => SplitEditor.TotalAmount = value;

    private bool CanSave() => !_isSaving;

    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        if (SelectedAccount is null)
        {
            SetError("Choose an account.");
            return;
        }

        if (Amount <= 0)
        {
            SetError("Enter an amount greater than zero.");
            return;
        }

        if (IsSplit && !SplitEditor.IsBalanced)
        {
            SetError(SplitEditor.BalanceError ?? "The splits do not add up to the amount.");
            return;
        }

        ClearError();
        _isSaving = true;
        SaveCommand.NotifyCanExecuteChanged();
        OnSave?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel() => OnCancel?.Invoke();

    private bool CanDelete() => IsEditing;

    [RelayCommand(CanExecute = nameof(CanDelete))]
    private void Delete() => OnDelete?.Invoke(this);

    /// <summary>
    /// Looks for the Amazon order this transaction paid for; the best match fills an empty memo with
    /// the order's items and an empty category with the category suggested for them.
    /// </summary>
    [RelayCommand]
    private async Task MatchAmazonOrderAsync()
    {
        var transactionId = TransactionId ?? _pendingTransactionId;
        if (_amazonMatchingService is null || transactionId is null)
            return;

        try
        {
            var result = await _amazonMatchingService.FindMatchingOrdersForTransactionAsync(transactionId.Value);
            var best = result.BestMatch;
            if (!result.HasMatches || best is null)
            {
                AmazonMatchMessage = "No matching Amazon order found.";
                return;
            }

            AmazonMatchMessage = $"Amazon order {best.AmazonOrderNumber} ({best.OrderDate:MMM d, yyyy}, {best.GrandTotal:C2})";

            if (string.IsNullOrWhiteSpace(Memo) && !string.IsNullOrWhiteSpace(best.ItemsSummary))
                Memo = best.ItemsSummary;

            if (string.IsNullOrWhiteSpace(Category))
            {
                var suggestion = result.SuggestedCategoryName;
                if (_amazonCoordinator != null && SelectedAccount != null && !string.IsNullOrWhiteSpace(best.ItemsSummary))
                {
                    var itemSuggestion = await _amazonCoordinator.GetCategorySuggestionForItemAsync(
                        best.ItemsSummary,
                        SelectedAccount.Id,
                        DateOnly.FromDateTime(Date ?? DateTime.Today));
                    suggestion = itemSuggestion?.SuggestedCategoryPath ?? itemSuggestion?.SuggestedCategoryName ?? suggestion;
                }

                if (!string.IsNullOrWhiteSpace(suggestion))
                    Category = FindByPath(Categories, suggestion)?.FullPath ?? suggestion;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Amazon order match failed for transaction {TransactionId}", transactionId);
            AmazonMatchMessage = $"Amazon order match failed: {ex.Message}";
        }
    }

    private static CategoryItem ToCategoryItem(CategoryTreeItemDto dto)
    {
        var item = new CategoryItem
        {
            Id = dto.Id,
            Name = dto.Name,
            FullPath = dto.FullPath,
            UsageType = Enum.TryParse<CategoryUsageType>(dto.UsageType, out var usageType) ? usageType : null
        };
        foreach (var child in dto.Children)
            item.Children.Add(ToCategoryItem(child));
        return item;
    }

    private static IEnumerable<CategoryTreeItemDto> Flatten(IEnumerable<CategoryTreeItemDto> items) =>
        items.SelectMany(i => new[] { i }.Concat(Flatten(i.Children)));

    /// <summary>
    /// Matches the full path first and the leaf name second, depth-first.
    /// </summary>
    private static CategoryItem? FindByPath(IEnumerable<CategoryItem> items, string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        var exact = FindByFullPath(items, path);
        if (exact != null)
            return exact;

        foreach (var item in items)
        {
            if (string.Equals(item.FullPath, path, StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Name, path, StringComparison.OrdinalIgnoreCase))
                return item;

            var child = FindByPath(item.Children, path);
            if (child != null)
                return child;
        }
        return null;
    }

    private static CategoryItem? FindByFullPath(IEnumerable<CategoryItem> items, string path)
    {
        foreach (var item in items)
        {
            if (string.Equals(item.FullPath, path, StringComparison.OrdinalIgnoreCase))
                return item;

            var child = FindByFullPath(item.Children, path);
            if (child != null)
                return child;
        }
        return null;
    }
}
