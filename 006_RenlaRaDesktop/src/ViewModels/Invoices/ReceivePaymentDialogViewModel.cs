using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomerLookup;
using RenlaRa.Application.Invoices.Commands.ReceivePayment;
using RenlaRa.Application.Invoices.Queries.GetOutstandingInvoicesByCustomer;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.ViewModels.Attachments;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// "Receive Payment" dialog opened from the invoices page without an invoice: one customer payment
/// applied across that customer's open invoices, optionally with other (non-invoice) deposit lines,
/// recorded as a new deposit or linked to an existing one (ReceivePaymentCommand).
/// </summary>
public partial class ReceivePaymentDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private bool _isUpdatingTotal;
    private int _invoiceLoadVersion;

    public ReceivePaymentDialogViewModel(IMediator mediator, IAttachmentStorageService? storageService = null)
    {
        _mediator = mediator;
        if (storageService is not null)
            AttachmentPanel = new AttachmentPanelViewModel(mediator, storageService);

        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.BankTransfer, "Bank Transfer (ACH)"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.Check, "Check"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.CreditCard, "Credit Card"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.DebitCard, "Debit Card"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.Cash, "Cash"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.OnlinePayment, "Online Payment"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.WireTransfer, "Wire Transfer"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.Other, "Other"));

        InvoiceAllocations.CollectionChanged += (_, _) => OnAllocationsChanged();
        OtherLines.CollectionChanged += (_, e) =>
        {
            if (e.NewItems is not null)
                foreach (OtherLineItem line in e.NewItems) line.PropertyChanged += OnOtherLineChanged;
            if (e.OldItems is not null)
                foreach (OtherLineItem line in e.OldItems) line.PropertyChanged -= OnOtherLineChanged;
            OnAllocationsChanged();
        };
    }

    /// <summary>Awaited after a successful save, before the dialog closes.</summary>
    public Func<Task>? OnPaymentRecorded { get; set; }

    public Action? OnClose { get; set; }

    public AttachmentPanelViewModel? AttachmentPanel { get; }

    public ObservableCollection<CustomerLookupDto> Customers { get; } = [];
    public ObservableCollection<PaymentMethodItem> PaymentMethods { get; } = [];
    public ObservableCollection<AccountSummaryDto> Accounts { get; } = [];
    public ObservableCollection<CategorySummaryDto> AvailableCategories { get; } = [];
    public ObservableCollection<InvoiceAllocationItem> InvoiceAllocations { get; } = [];
    public ObservableCollection<OtherLineItem> OtherLines { get; } = [];
    public ObservableCollection<TransactionPickerItemViewModel> MatchingTransactions { get; } = [];

    [ObservableProperty]
    private CustomerLookupDto? _selectedCustomer;

    [ObservableProperty]
    private decimal? _totalAmount;

    [ObservableProperty]
    private DateTime? _paymentDate = DateTime.Today;

    [ObservableProperty]
    private PaymentMethod _selectedMethod = PaymentMethod.BankTransfer;

    [ObservableProperty]
    private string? _referenceNumber;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private Guid? _selectedAccountId;

    [ObservableProperty]
    private ReceivePaymentTransactionOption _transactionOption = ReceivePaymentTransactionOption.NoTransaction;

    [ObservableProperty]
    private TransactionPickerItemViewModel? _selectedMatchingTransaction;

    [ObservableProperty]
    private bool _isLoadingTransactions;

    [ObservableProperty]
    private string? _setupErrorMessage;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SavePaymentCommand))]
    private bool _isSaving;

    public bool ShowAccountSelector => Accounts.Count > 0;
    public bool ShowTransactionSelector => TransactionOption == ReceivePaymentTransactionOption.LinkExisting;
    public bool ShowOtherLinesSection => OtherLines.Count > 0;
    public bool NoMatchingTransactions => ShowTransactionSelector && !IsLoadingTransactions && MatchingTransactions.Count == 0;

    /// <summary>A linked deposit fixes the amount received.</summary>
    public bool IsTotalAmountReadOnly => ShowTransactionSelector && SelectedMatchingTransaction is not null;

    private decimal SelectedInvoicesTotal => InvoiceAllocations.Where(a => a.IsSelected).Sum(a => a.ApplyAmount);
    private decimal OtherLinesTotal => OtherLines.Sum(o => o.Amount);

    public string FormattedSelectedInvoicesTotal => SelectedInvoicesTotal.ToString("C");

    /// <summary>
    /// Why the payment cannot be applied as entered, or empty when it can.
    /// </summary>
    public string ApplyBlockedReason
    {
        get
        {
            var over = InvoiceAllocations.FirstOrDefault(a => a.IsSelected && a.ApplyAmount > a.BalanceDue);
            if (over is not null)
                return $"The amount applied to {over.InvoiceNumber} is more than its balance due ({over.FormattedBalance}).";
            if (OtherLines.Count > 0 && TransactionOption != ReceivePaymentTransactionOption.CreateNew)
                return "Other lines can only be recorded on a new deposit transaction.";
            if (ShowTransactionSelector && SelectedMatchingTransaction is { } linked
                && SelectedInvoicesTotal - linked.Amount > 0.01m)
                return $"The invoices selected ({FormattedSelectedInvoicesTotal}) are more than the linked deposit ({linked.FormattedAmount}).";
            if (!ShowTransactionSelector && TotalAmount is { } total
                && Math.Abs(total - SelectedInvoicesTotal - OtherLinesTotal) > 0.01m)
                return $"The total amount must equal the invoices applied plus other lines ({(SelectedInvoicesTotal + OtherLinesTotal):C}).";
            return string.Empty;
        }
    }

    public bool HasApplyBlockedReason => !string.IsNullOrEmpty(ApplyBlockedReason);

    /// <summary>
    /// For a linked deposit larger than the invoices applied, the handler records the rest as an
    /// uncategorized split.
    /// </summary>
    public string LinkedRemainderNotice
    {
        get
        {
            if (!ShowTransactionSelector || SelectedMatchingTransaction is not { } linked || linked.SplitAmounts.Count > 0)
                return string.Empty;
            var remainder = linked.Amount - SelectedInvoicesTotal;
            return remainder > 0.01m
                ? $"The remaining {remainder:C} of this deposit will be recorded as a separate uncategorized line (\"Not related to invoice\")."
                : string.Empty;
        }
    }

    public bool HasLinkedRemainderNotice => !string.IsNullOrEmpty(LinkedRemainderNotice);

    /// <summary>
    /// A linked deposit that already has a category is split into the invoices' income categories.
    /// </summary>
    public string SelectedRowCategoryWarning =>
        ShowTransactionSelector && SelectedMatchingTransaction is { CategoryName: { Length: > 0 } category } row && row.SplitAmounts.Count == 0
            ? $"This deposit is categorized as \"{category}\". Linking it splits it by the invoices' income categories."
            : string.Empty;

    public bool IsSelectedRowCategoryWarning => !string.IsNullOrEmpty(SelectedRowCategoryWarning);

    public string OtherLineValidationMessage
    {
        get
        {
            if (OtherLines.Any(o => o.Amount <= 0))
                return "Each other line needs an amount greater than zero.";
            if (OtherLines.Any(o => o.SelectedCategory is null))
                return "Each other line needs a category.";
            if (OtherLines.Any(o => o.Memo is { Length: > 200 }))
                return "An other line's memo cannot exceed 200 characters.";
            return string.Empty;
        }
    }

    public bool IsValid =>
        !IsSaving
        && SelectedCustomer is not null
        && PaymentDate is not null
        && InvoiceAllocations.Any(a => a.IsSelected && a.ApplyAmount > 0)
        && !HasApplyBlockedReason
        && string.IsNullOrEmpty(OtherLineValidationMessage)
        && TransactionOption switch
        {
            ReceivePaymentTransactionOption.CreateNew => SelectedAccountId.HasValue,
            ReceivePaymentTransactionOption.LinkExisting => SelectedMatchingTransaction is not null,
            _ => true
        };

    /// <summary>
    /// Loads customers, deposit accounts and categories. With no accounts the payment is recorded
    /// without a transaction.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            var customers = await _mediator.Send(new GetCustomerLookupQuery(ActiveOnly: true));
            Customers.Clear();
            foreach (var customer in customers.OrderBy(c => c.Name))
                Customers.Add(customer);

            var accounts = await _mediator.Send(new GetAllAccountsQuery());
            Accounts.Clear();
            foreach (var account in accounts.OrderBy(a => a.Name))
                Accounts.Add(account);

            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            AvailableCategories.Clear();
            foreach (var category in categories.OrderBy(c => c.FullPath))
                AvailableCategories.Add(category);

            if (Accounts.Count > 0)
            {
                SelectedAccountId = Accounts[0].Id;
                TransactionOption = ReceivePaymentTransactionOption.CreateNew;
            }
            OnPropertyChanged(nameof(ShowAccountSelector));
        }
        catch (Exception ex)
        {
            SetupErrorMessage = $"Failed to load the payment form: {ex.Message}";
        }
    }

    partial void OnSelectedCustomerChanged(CustomerLookupDto? value) => _ = LoadOutstandingInvoicesAsync(value);

    private async Task LoadOutstandingInvoicesAsync(CustomerLookupDto? customer)
    {
        var version = ++_invoiceLoadVersion;
        foreach (var item in InvoiceAllocations)
            item.PropertyChanged -= OnAllocationChanged;
        InvoiceAllocations.Clear();
        if (customer is null)
            return;

        try
        {
            var invoices = await _mediator.Send(new GetOutstandingInvoicesByCustomerQuery(customer.Id));
            if (version != _invoiceLoadVersion)
                return;
            foreach (var invoice in invoices.OrderBy(i => i.DueDate))
            {
                var item = new InvoiceAllocationItem
                {
                    InvoiceId = invoice.InvoiceId,
                    InvoiceNumber = invoice.InvoiceNumber,
                    DueDate = invoice.DueDate,
                    Total = invoice.Total,
                    AmountPaid = invoice.AmountPaid,
                    BalanceDue = invoice.BalanceDue
                };
                item.PropertyChanged += OnAllocationChanged;
                InvoiceAllocations.Add(item);
            }
        }
        catch (Exception ex)
        {
            SetupErrorMessage = $"Failed to load open invoices: {ex.Message}";
        }
    }

    /// <summary>
    /// Ticking an invoice applies its whole balance; unticking clears its amount.
    /// </summary>
    private void OnAllocationChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is InvoiceAllocationItem item && e.PropertyName == nameof(InvoiceAllocationItem.IsSelected))
        {
            item.ApplyAmount = item.IsSelected ? item.BalanceDue : 0;
        }
        OnAllocationsChanged();
    }

    private void OnOtherLineChanged(object? sender, PropertyChangedEventArgs e) => OnAllocationsChanged();

    /// <summary>
    /// Unless a linked deposit fixes it, the total follows the invoices applied plus the other lines.
    /// </summary>
    private void OnAllocationsChanged()
    {
        if (!IsTotalAmountReadOnly)
        {
            _isUpdatingTotal = true;
            var sum = SelectedInvoicesTotal + OtherLinesTotal;
            TotalAmount = sum > 0 ? sum : null;
            _isUpdatingTotal = false;
        }
        RaiseStateChanged();
    }

    partial void OnTotalAmountChanged(decimal? value)
    {
        if (!_isUpdatingTotal)
            RaiseStateChanged();
    }

    partial void OnPaymentDateChanged(DateTime? value) => RaiseStateChanged();

    partial void OnSelectedAccountIdChanged(Guid? value) => RaiseStateChanged();

    partial void OnTransactionOptionChanged(ReceivePaymentTransactionOption value)
    {
        OnPropertyChanged(nameof(ShowTransactionSelector));
        if (value == ReceivePaymentTransactionOption.LinkExisting)
        {
            _ = LoadMatchingTransactionsAsync();
        }
        else
        {
            SelectedMatchingTransaction = null;
            OnAllocationsChanged();
        }
        RaiseStateChanged();
    }

    partial void OnSelectedMatchingTransactionChanged(TransactionPickerItemViewModel? value)
    {
        if (value is not null)
            TotalAmount = value.Amount;
        else
            OnAllocationsChanged();
        RaiseStateChanged();
    }

    partial void OnIsLoadingTransactionsChanged(bool value) => OnPropertyChanged(nameof(NoMatchingTransactions));

    /// <summary>
    /// Deposits (positive amounts) from the last 90 days before the payment date, newest first.
    /// </summary>
    private async Task LoadMatchingTransactionsAsync()
    {
        IsLoadingTransactions = true;
        MatchingTransactions.Clear();
        try
        {
            var end = DateOnly.FromDateTime(PaymentDate ?? DateTime.Today);
            var query = new SearchTransactionsQuery(
                DateRange: DateRange.Custom(end.AddDays(-90), end),
                MinAmount: 0.01m,
                IsIncomeOnly: true,
                PageSize: 100);
            var result = await _mediator.Send(query);
            var target = SelectedInvoicesTotal + OtherLinesTotal;
            foreach (var tx in result.Items.OrderByDescending(t => t.Date))
            {
                var accountName = Accounts.FirstOrDefault(a => a.Id == tx.AccountId)?.Name ?? "Unknown";
                MatchingTransactions.Add(new TransactionPickerItemViewModel(
                    tx.Id, tx.Date, tx.PayeeDisplayName, tx.Amount, accountName, tx.CategoryName,
                    target > 0 && Math.Abs(tx.Amount - target) < 0.01m,
                    tx.IsSplit ? tx.Splits.Select(sp => sp.Amount).ToList() : null));
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load transactions: {ex.Message}");
        }
        finally
        {
            IsLoadingTransactions = false;
            OnPropertyChanged(nameof(NoMatchingTransactions));
        }
    }

    private void RaiseStateChanged()
    {
        OnPropertyChanged(nameof(FormattedSelectedInvoicesTotal));
        OnPropertyChanged(nameof(ApplyBlockedReason));
        OnPropertyChanged(nameof(HasApplyBlockedReason));
        OnPropertyChanged(nameof(LinkedRemainderNotice));
        OnPropertyChanged(nameof(HasLinkedRemainderNotice));
        OnPropertyChanged(nameof(SelectedRowCategoryWarning));
        OnPropertyChanged(nameof(IsSelectedRowCategoryWarning));
        OnPropertyChanged(nameof(OtherLineValidationMessage));
        OnPropertyChanged(nameof(ShowOtherLinesSection));
        OnPropertyChanged(nameof(IsTotalAmountReadOnly));
        OnPropertyChanged(nameof(IsValid));
        SavePaymentCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void AddOtherLine() => OtherLines.Add(new OtherLineItem());

    [RelayCommand]
    private void RemoveOtherLine(OtherLineItem? line)
    {
        if (line is not null)
            OtherLines.Remove(line);
    }

    [RelayCommand(CanExecute = nameof(IsValid))]
    private async Task SavePaymentAsync()
    {
        if (!IsValid)
            return;

        IsSaving = true;
        ClearError();
        try
        {
            var allocations = InvoiceAllocations
                .Where(a => a.IsSelected && a.ApplyAmount > 0)
                .Select(a => new PaymentAllocation(a.InvoiceId, a.ApplyAmount))
                .ToList();
            var command = new ReceivePaymentCommand
            {
                CustomerId = SelectedCustomer?.Id,
                TotalAmount = TotalAmount ?? allocations.Sum(a => a.Amount),
                PaymentDate = PaymentDate ?? DateTime.Today,
                Method = SelectedMethod,
                ReferenceNumber = string.IsNullOrWhiteSpace(ReferenceNumber) ? null : ReferenceNumber.Trim(),
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim(),
                TransactionOption = TransactionOption,
                DepositAccountId = TransactionOption == ReceivePaymentTransactionOption.CreateNew ? SelectedAccountId : null,
                LinkedTransactionId = TransactionOption == ReceivePaymentTransactionOption.LinkExisting ? SelectedMatchingTransaction?.Id : null,
                Allocations = allocations,
                OtherLines = OtherLines.Select(o => new OtherDepositLine(o.Amount, o.SelectedCategory?.Id, o.Memo)).ToList()
            };
            var result = await _mediator.Send(command);

            if (AttachmentPanel?.PendingAttachmentIds.Count > 0 && result.PaymentIds.Count > 0)
            {
                var targets = result.PaymentIds
                    .Select(id => (AttachmentEntityType.InvoicePayment, id))
                    .ToList();
                if (result.TransactionId is { } transactionId)
                    targets.Add((AttachmentEntityType.Transaction, transactionId));
                await AttachmentPanel.LinkPendingAttachmentsToManyAsync(targets, targets[0]);
            }

            if (OnPaymentRecorded != null)
                await OnPaymentRecorded();

            OnClose?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to record payment: {ex.Message}");
        }
        finally
        {
            IsSaving = false;
            RaiseStateChanged();
        }
    }

    [RelayCommand]
    private void Cancel() => OnClose?.Invoke();
}
