/*
 * Records a new payment against an invoice, or edits or deletes an existing one, through MediatR
 * commands and queries. A caller runs InitializeAsync or InitializeForEditAsync first. These fill
 * the invoice figures, load active accounts, and look for candidate transactions within a cent of
 * the balance. New payments also load income categories. The user then picks one of three
 * transaction options: none, create a deposit in a chosen account, or link an existing transaction
 * found by auto-match or by the picker. Change handlers keep CanConfirm and the visibility flags
 * current. ConfirmAsync or DeletePaymentAsync sends the command, awaits OnPaymentRecorded, then
 * invokes OnClose. Load failures are swallowed, while save and delete failures are reported
 * through SetError.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Invoices.Commands.DeletePayment;
using RenlaRa.Application.Invoices.Commands.RecordPayment;
using RenlaRa.Application.Invoices.Commands.UpdatePayment;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Transactions.Queries.GetTransactionById;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Desktop.ViewModels.Attachments;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class RecordPaymentDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Used for every query and command here, and handed on to the attachment panel and the
    /// transaction picker.
    /// </summary>
    private readonly IMediator _mediator;

    public Guid InvoiceId { get; private set; }
    public Guid PaymentId { get; private set; }
    /// <summary>
    /// The computed display properties depend on observable fields that raise no change for them,
    /// so the initialize methods raise their notifications by hand.
    /// </summary>
    public string WindowTitle => IsEditMode ? $"Edit Payment — {InvoiceNumber}" : $"Record Payment — {InvoiceNumber} — {CustomerName}";
    public string ConfirmButtonText => IsEditMode ? "Save Changes" : "Record Payment";
    public string FormattedTotal => InvoiceTotal.ToString("C");
    public string FormattedPaid => AmountPaid.ToString("C");
    public string FormattedBalance => BalanceDue.ToString("C");
    public DateOnly InvoiceIssueDate { get; private set; }
    /// <summary>
    /// Awaited after a successful save or delete and before OnClose, so the caller can refresh its
    /// data while the dialog is still open.
    /// </summary>
    public Func<Task>? OnPaymentRecorded { get; set; }
    public Action? OnClose { get; set; }

    public ObservableCollection<PaymentMethodItem> PaymentMethods { get; } = new();
    public ObservableCollection<AccountItem> Accounts { get; } = new();
    public ObservableCollection<CategoryDropdownItem> IncomeCategories { get; } = new();

    /// <summary>
    /// Stays null when no storage service is supplied, and every use below checks for null.
    /// </summary>
    [ObservableProperty]
    private AttachmentPanelViewModel? _attachmentPanel;

    [ObservableProperty]
    private bool _isEditMode;

    // Invoice context (read-only display)
    [ObservableProperty]
    private string _invoiceNumber = string.Empty;

    [ObservableProperty]
    private string _customerName = string.Empty;

    [ObservableProperty]
    private decimal _invoiceTotal;

    [ObservableProperty]
    private decimal _amountPaid;

    [ObservableProperty]
    private decimal _balanceDue;

    // Payment details
    [ObservableProperty]
    private decimal _amount;

    /// <summary>
    /// CanConfirm does not look at this value, so a null date makes .Value throw inside
    /// ConfirmAsync's try block, and the error message reports it.
    /// </summary>
    [ObservableProperty]
    private DateTime? _paymentDate = DateTime.Today;

    [ObservableProperty]
    private PaymentMethod _selectedMethod = PaymentMethod.BankTransfer;

    [ObservableProperty]
    private string _referenceNumber = string.Empty;

    // Transaction options
    [ObservableProperty]
    private PaymentTransactionOption _transactionOption;

    [ObservableProperty]
    private Guid? _selectedAccountId;

    [ObservableProperty]
    private SelectedTransactionInfo? _linkedTransaction;

    // Auto-match handling
    [ObservableProperty]
    private bool _isTransactionPickerOpen;

    [ObservableProperty]
    private TransactionPickerDialogViewModel? _transactionPickerViewModel;

    /// <summary>
    /// Filled only by LoadAutoMatchesAsync, which asks for one page of five and drops uncategorized
    /// results.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SelectedTransactionInfo> _autoMatchedTransactions = new();

    /// <summary>
    /// Set explicitly after each auto-match load rather than tracking the collection's count.
    /// </summary>
    [ObservableProperty]
    private bool _hasAutoMatches;

    /// <summary>
    /// Sent only for new payments whose option is not NoTransaction, and may be prefilled from a
    /// linked transaction.
    /// </summary>
    [ObservableProperty]
    private Guid? _selectedCategoryId;

    [ObservableProperty]
    private string _notes = string.Empty;

    public bool ShowAccountSelector => TransactionOption == PaymentTransactionOption.CreateNew;
    public bool ShowTransactionSelector => TransactionOption == PaymentTransactionOption.LinkExisting;
    /// <summary>
    /// Hidden in edit mode because the update request carries no category.
    /// </summary>
    public bool ShowCategoryPicker => !IsEditMode && TransactionOption != PaymentTransactionOption.NoTransaction;
    public bool HasLinkedTransaction => LinkedTransaction != null;
    public string LinkedTransactionDisplay => LinkedTransaction != null
        ? $"{LinkedTransaction.PayeeDisplayName} • {LinkedTransaction.AccountName} • {LinkedTransaction.Date:MM/dd/yyyy} • {LinkedTransaction.Amount:C}"
        : string.Empty;

    /// <summary>
    /// For example, with BalanceDue 250, an Amount of 300 fails, while an Amount of 250 with
    /// CreateNew and an account selected passes. The Amount, TransactionOption, SelectedAccountId
    /// and LinkedTransaction handlers re-raise it. BalanceDue changes do not, but both initialize
    /// methods set Amount after BalanceDue, so the flag is refreshed.
    /// </summary>
    public bool CanConfirm =>
        Amount > 0 &&
        Amount <= BalanceDue &&
        (TransactionOption == PaymentTransactionOption.NoTransaction ||
         (TransactionOption == PaymentTransactionOption.CreateNew && SelectedAccountId.HasValue) ||
         (TransactionOption == PaymentTransactionOption.LinkExisting && LinkedTransaction != null));

    /// <summary>
    /// Without a storage service there is no attachment panel, so attachment linking and loading
    /// are skipped.
    /// </summary>
    public RecordPaymentDialogViewModel(IMediator mediator, IAttachmentStorageService? storageService = null)
    {
        _mediator = mediator;

        if (storageService is not null)
            AttachmentPanel = new AttachmentPanelViewModel(mediator, storageService);

        InitializePaymentMethods();
    }

    private void InitializePaymentMethods()
    {
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.BankTransfer, "Bank Transfer (ACH)"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.Check, "Check"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.CreditCard, "Credit Card"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.DebitCard, "Debit Card"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.Cash, "Cash"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.OnlinePayment, "Online Payment"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.WireTransfer, "Wire Transfer"));
        PaymentMethods.Add(new PaymentMethodItem(PaymentMethod.Other, "Other"));
    }

    /// <summary>
    /// The order matters here. The balance and issue date must be set before LoadAutoMatchesAsync,
    /// which searches with them, and accounts load first so that matched transactions can show
    /// their account names.
    /// </summary>
    public async Task InitializeAsync(InvoiceDto invoice)
    {
        InvoiceId = invoice.Id;
        InvoiceNumber = invoice.InvoiceNumber;
        CustomerName = invoice.CustomerName;
        InvoiceTotal = invoice.Total;
        AmountPaid = invoice.AmountPaid;
        BalanceDue = invoice.AmountDue;
        // If the balance is zero, Amount is zero too and CanConfirm stays false until the amount
        // changes.
        Amount = invoice.AmountDue; // Default to full balance

        InvoiceIssueDate = DateOnly.FromDateTime(invoice.IssueDate);

        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(FormattedTotal));
        OnPropertyChanged(nameof(FormattedPaid));
        OnPropertyChanged(nameof(FormattedBalance));

        await LoadAccountsAsync();
        await LoadIncomeCategoriesAsync();

        // Auto-match on invoice balance for "link existing" mode
        await LoadAutoMatchesAsync();
    }

    /// <summary>
    /// Sets IsEditMode before LinkedTransaction, so the link handler neither overwrites Amount nor
    /// prefills the category.
    /// </summary>
    public async Task InitializeForEditAsync(InvoiceDto invoice, InvoicePaymentDto payment)
    {
        IsEditMode = true;
        PaymentId = payment.Id;
        InvoiceId = invoice.Id;
        InvoiceNumber = invoice.InvoiceNumber;
        CustomerName = invoice.CustomerName;
        InvoiceTotal = invoice.Total;
        AmountPaid = invoice.AmountPaid;
        // The payment being edited is added back to the available balance. For example, 100 still
        // due plus a 40 payment gives 140, so this payment can be raised to 140 and still pass
        // CanConfirm.
        BalanceDue = invoice.AmountDue + payment.Amount; // Available = current balance + this payment
        Amount = payment.Amount;
        PaymentDate = payment.PaymentDate;
        SelectedMethod = payment.Method;
        ReferenceNumber = payment.ReferenceNumber ?? string.Empty;
        Notes = payment.Notes ?? string.Empty;
        InvoiceIssueDate = DateOnly.FromDateTime(invoice.IssueDate);

        if (payment.LinkedTransactionId.HasValue)
        {
            TransactionOption = PaymentTransactionOption.LinkExisting;
            // Payee and account are not fetched, so placeholder names fill the display, and the
            // date and amount come from the payment itself.
            LinkedTransaction = new SelectedTransactionInfo(
                payment.LinkedTransactionId.Value,
                "Linked Transaction",
                "Linked Account",
                DateOnly.FromDateTime(payment.PaymentDate),
                payment.Amount);
        }
        else
        {
            TransactionOption = PaymentTransactionOption.NoTransaction;
        }

        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(ConfirmButtonText));
        OnPropertyChanged(nameof(FormattedTotal));
        OnPropertyChanged(nameof(FormattedPaid));
        OnPropertyChanged(nameof(FormattedBalance));

        // Income categories are not loaded in edit mode because the category picker is hidden
        // there.
        await LoadAccountsAsync();
        await LoadAutoMatchesAsync();

        if (AttachmentPanel is not null)
        {
            // The panel is bound to the existing payment so that its current attachments load and
            // new ones attach directly.
            AttachmentPanel.SetEntity(AttachmentEntityType.InvoicePayment, PaymentId);
            await AttachmentPanel.LoadAttachmentsAsync();
        }
    }

    /// <summary>
    /// Selects the first active account. If none exist or the query fails while CreateNew is
    /// chosen, it falls back to NoTransaction so the dialog is not left without a valid deposit
    /// account.
    /// </summary>
    private async Task LoadAccountsAsync()
    {
        try
        {
            var result = await _mediator.Send(new GetAllAccountsQuery(IncludeClosed: false));
            Accounts.Clear();
            // Closed accounts are already excluded by the query, and this also drops any status
            // other than "Active".
            foreach (var a in result.Where(a => a.Status == "Active"))
                Accounts.Add(new AccountItem(a.Id, a.Name, a.AccountType));

            if (Accounts.Count > 0)
                SelectedAccountId = Accounts[0].Id;
            else if (TransactionOption == PaymentTransactionOption.CreateNew)
                TransactionOption = PaymentTransactionOption.NoTransaction;
        }
        catch (Exception)
        {
            if (TransactionOption == PaymentTransactionOption.CreateNew)
                TransactionOption = PaymentTransactionOption.NoTransaction;
        }
    }

    private async Task LoadIncomeCategoriesAsync()
    {
        try
        {
            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            IncomeCategories.Clear();
            // Keeps only Income and OtherIncome categories and sorts them by full path, so child
            // categories sit under their parents.
            foreach (var c in categories
                .Where(c => c.Type == "Income" || c.Type == "OtherIncome")
                .OrderBy(c => c.FullPath))
            {
                IncomeCategories.Add(new CategoryDropdownItem(c.Id, c.FullPath));
            }
        }
        catch (Exception)
        {
            // Categories are optional — leave empty on failure.
        }
    }

    /// <summary>
    /// Suggests existing transactions that could be this payment. Any failure simply hides the
    /// suggestions.
    /// </summary>
    private async Task LoadAutoMatchesAsync()
    {
        try
        {
            // Nothing is owed, so there is no amount to match.
            if (BalanceDue <= 0)
                return;

            // Searches from the invoice issue date to today with a one-cent tolerance. For
            // example, a balance of 125.00 searches 124.99 to 125.01, first page only, at most
            // five rows.
            var query = new SearchTransactionsQuery(
                DateRange: DateRange.Custom(InvoiceIssueDate, DateOnly.FromDateTime(DateTime.Today)),
                MinAmount: BalanceDue - 0.01m,
                MaxAmount: BalanceDue + 0.01m,
                Page: 1,
                PageSize: 5);

            var result = await _mediator.Send(query);

            AutoMatchedTransactions.Clear();
            // Only categorized transactions are suggested (the query has no such filter).
            foreach (var tx in result.Items.Where(t => t.CategoryId != null))
            {
                // Names come from the active accounts loaded earlier, and "Unknown" appears when
                // the account is not in that list.
                var accountName = Accounts.FirstOrDefault(a => a.Id == tx.AccountId)?.Name ?? "Unknown";
                AutoMatchedTransactions.Add(new SelectedTransactionInfo(
                    tx.Id, tx.PayeeDisplayName, accountName, tx.Date, tx.Amount));
            }

            HasAutoMatches = AutoMatchedTransactions.Count > 0;
        }
        catch (Exception)
        {
            HasAutoMatches = false;
        }
    }

    /// <summary>
    /// Partial hooks generated by the toolkit for the observable fields. They re-raise the computed
    /// properties that depend on the changed field.
    /// </summary>
    partial void OnAmountChanged(decimal value)
    {
        OnPropertyChanged(nameof(CanConfirm));
    }

    partial void OnTransactionOptionChanged(PaymentTransactionOption value)
    {
        OnPropertyChanged(nameof(ShowAccountSelector));
        OnPropertyChanged(nameof(ShowTransactionSelector));
        OnPropertyChanged(nameof(ShowCategoryPicker));
        OnPropertyChanged(nameof(CanConfirm));

        // Switching away from LinkExisting drops the link, so CanConfirm and the display no longer
        // reflect a stale choice.
        if (value != PaymentTransactionOption.LinkExisting)
            LinkedTransaction = null;
    }

    partial void OnSelectedAccountIdChanged(Guid? value)
    {
        OnPropertyChanged(nameof(CanConfirm));
    }

    partial void OnLinkedTransactionChanged(SelectedTransactionInfo? value)
    {
        OnPropertyChanged(nameof(HasLinkedTransaction));
        OnPropertyChanged(nameof(LinkedTransactionDisplay));
        OnPropertyChanged(nameof(CanConfirm));

        // Default the amount to the linked transaction (capped at the balance)
        // and suggest the linked transaction's category.
        if (value != null && !IsEditMode)
        {
            // The amount is capped at the balance. For example, a 500 transaction against a 320
            // balance sets Amount to 320.
            Amount = Math.Min(value.Amount, BalanceDue);
            // Started without awaiting, which is acceptable because the method catches its own
            // exceptions.
            _ = PrefillCategoryFromLinkedTransactionAsync(value.Id);
        }
    }

    private async Task PrefillCategoryFromLinkedTransactionAsync(Guid transactionId)
    {
        try
        {
            var tx = await _mediator.Send(new GetTransactionByIdQuery(transactionId));
            if (tx?.CategoryId is not { } existingCategoryId)
                return;

            // The category is applied only if it is one of the loaded income categories, so the
            // picker never receives an id it cannot show.
            if (IncomeCategories.Any(c => c.Id == existingCategoryId))
                SelectedCategoryId = existingCategoryId;
        }
        catch (Exception)
        {
            // Prefill is a convenience only — leave category blank on any failure.
        }
    }

    [RelayCommand]
    private void PayInFull()
    {
        Amount = BalanceDue;
    }

    [RelayCommand]
    private void SelectAutoMatch(SelectedTransactionInfo transaction)
    {
        LinkedTransaction = transaction;
        TransactionOption = PaymentTransactionOption.LinkExisting;
    }

    [RelayCommand]
    private async Task BrowseTransactionsAsync()
    {
        // When the picker closes, a null result leaves any earlier link in place, and the picker
        // view model is released either way.
        var picker = new TransactionPickerDialogViewModel(_mediator);
        picker.OnClose = () =>
        {
            if (picker.Result != null)
                LinkedTransaction = picker.Result;
            IsTransactionPickerOpen = false;
            TransactionPickerViewModel = null;
        };
        TransactionPickerViewModel = picker;
        // The picker is shown before its own initialization is awaited.
        IsTransactionPickerOpen = true;
        await picker.InitializeAsync(InvoiceNumber, InvoiceIssueDate, BalanceDue);
    }

    [RelayCommand]
    private void RemoveLinkedTransaction()
    {
        LinkedTransaction = null;
    }

    [RelayCommand]
    private async Task ConfirmAsync()
    {
        if (!CanConfirm)
        {
            // These checks run in the same order as the CanConfirm clauses, so the first failing
            // rule is the one reported.
            if (Amount <= 0)
                SetError("Please enter a payment amount greater than zero.");
            else if (Amount > BalanceDue)
                SetError($"Amount cannot exceed the balance due ({BalanceDue:C}).");
            else if (TransactionOption == PaymentTransactionOption.CreateNew && !SelectedAccountId.HasValue)
                SetError("Please select a deposit account, or choose \"Don't create transaction\".");
            else if (TransactionOption == PaymentTransactionOption.LinkExisting && LinkedTransaction is null)
                SetError("Please select a transaction to link, or choose a different option.");
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            if (IsEditMode)
            {
                // The update carries no category or deposit account, only the link, and only when
                // the option is LinkExisting.
                var cmd = new UpdateInvoicePaymentRequest
                {
                    PaymentId = PaymentId,
                    InvoiceId = InvoiceId,
                    Amount = Amount,
                    PaymentDate = PaymentDate!.Value,
                    Method = SelectedMethod,
                    ReferenceNumber = string.IsNullOrWhiteSpace(ReferenceNumber) ? null : ReferenceNumber.Trim(),
                    LinkedTransactionId = TransactionOption == PaymentTransactionOption.LinkExisting ? LinkedTransaction?.Id : null,
                    Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim()
                };
                await _mediator.Send(new UpdateInvoicePaymentCommand(cmd));
            }
            else
            {
                // A deposit account is sent only for CreateNew, and a category only when some
                // transaction option applies.
                var cmd = new RecordInvoicePaymentRequest
                {
                    InvoiceId = InvoiceId,
                    Amount = Amount,
                    PaymentDate = PaymentDate!.Value,
                    Method = SelectedMethod,
                    ReferenceNumber = string.IsNullOrWhiteSpace(ReferenceNumber) ? null : ReferenceNumber.Trim(),
                    CreateTransaction = TransactionOption == PaymentTransactionOption.CreateNew,
                    DepositAccountId = TransactionOption == PaymentTransactionOption.CreateNew ? SelectedAccountId : null,
                    CategoryId = TransactionOption == PaymentTransactionOption.NoTransaction ? null : SelectedCategoryId,
                    LinkedTransactionId = TransactionOption == PaymentTransactionOption.LinkExisting ? LinkedTransaction?.Id : null,
                    Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim()
                };
                var createdPayment = await _mediator.Send(new RecordInvoicePaymentCommand(cmd));

                // Link any pending attachments to the new payment
                if (AttachmentPanel?.PendingAttachmentIds.Count > 0)
                {
                    var linkTargets = new List<(AttachmentEntityType EntityType, Guid EntityId)>
                    {
                        (AttachmentEntityType.InvoicePayment, createdPayment.Id)
                    };

                    if (createdPayment.LinkedTransactionId.HasValue)
                        linkTargets.Add((AttachmentEntityType.Transaction, createdPayment.LinkedTransactionId.Value));

                    await AttachmentPanel.LinkPendingAttachmentsToManyAsync(linkTargets, (AttachmentEntityType.InvoicePayment, createdPayment.Id));
                }
            }

            // If this callback throws, the dialog stays open and shows the failure through the
            // catch.
            if (OnPaymentRecorded != null)
                await OnPaymentRecorded();

            OnClose?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to {( IsEditMode ? "update" : "record")} payment: {FormatExceptionMessage(ex)}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DeletePaymentAsync()
    {
        // The user must confirm before anything is sent, and declining returns with no state
        // changed.
        var confirm = await ShowConfirmationAsync(
            "Delete Payment",
            $"Are you sure you want to delete this {Amount:C} payment? This cannot be undone.",
            "Delete");
        if (!confirm)
            return;

        IsLoading = true;
        ClearError();

        try
        {
            // Both ids are sent, so the deletion is tied to this invoice's payment.
            await _mediator.Send(new DeleteInvoicePaymentCommand(PaymentId, InvoiceId));

            if (OnPaymentRecorded != null)
                await OnPaymentRecorded();

            OnClose?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete payment: {FormatExceptionMessage(ex)}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnClose?.Invoke();
    }

    /// <summary>
    /// Flattens validation errors into one bullet line per message. For example, an error keyed
    /// Amount with the message "must be positive" becomes "• Amount: must be positive", with lines
    /// joined by newlines. Any other exception, or a validation exception with no errors, yields
    /// its Message.
    /// </summary>
    private static string FormatExceptionMessage(Exception ex)
    {
        if (ex is ValidationException validationEx && validationEx.Errors.Count > 0)
        {
            var errorMessages = validationEx.Errors
                .SelectMany(kvp => kvp.Value.Select(msg => $"• {kvp.Key}: {msg}"));
            return string.Join("\n", errorMessages);
        }

        return ex.Message;
    }
}
