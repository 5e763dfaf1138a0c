/*
 * Backs a dialog that records a payment against a bill reminder. The constructor prefills amount,
 * method and category from the bill, and InitializeAsync must then be awaited to load the account
 * and category lists through MediatR and select the suggested account. Saving may look for
 * existing bank transactions on the chosen account and ask the host, through ShowMatchDialog, to
 * link one instead of creating a new transaction. It then sends the mark-paid command and sets
 * DialogResult. Load and save failures are reported through SetError rather than thrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Domain.Billing;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Billing.Commands.MarkBillAsPaid;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Desktop.Controls;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace RenlaRa.Desktop.ViewModels.Bills;

/// <summary>
/// Pairs a payment method with the text shown for it in the picker.
/// </summary>
public record PaymentMethodOption(PaymentMethod Value, string DisplayName);

public partial class MarkBillPaidDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    private readonly BillReminderDto _bill;
    public BillReminderDto Bill => _bill;

    /// <summary>
    /// Changing the amount, paid date or IsSaving re-raises CanSave and the save command's
    /// can-execute state, so the button follows them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private decimal _actualAmount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private DateTime? _paidDate = DateTime.Today;

    public ObservableCollection<PaymentMethodOption> PaymentMethods { get; } = new()
    {
        new(PaymentMethod.BankTransfer, "Bank Transfer (ACH)"),
        new(PaymentMethod.CreditCard, "Credit Card"),
        new(PaymentMethod.DebitCard, "Debit Card"),
        new(PaymentMethod.Check, "Check"),
        new(PaymentMethod.Cash, "Cash"),
        new(PaymentMethod.OnlinePayment, "Online Payment"),
        new(PaymentMethod.AutoPay, "Auto-Pay"),
        new(PaymentMethod.Other, "Other")
    };

    [ObservableProperty]
    private PaymentMethod _method = PaymentMethod.BankTransfer;

    public ObservableCollection<AccountPaymentOption> Accounts { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCategoryPicker))]
    [NotifyPropertyChangedFor(nameof(HasBankUrl))]
    private AccountPaymentOption? _selectedAccount;

    /// <summary>
    /// The category only matters when a transaction is created, which needs a real account, so the
    /// picker is hidden for the None entry.
    /// </summary>
    public bool ShowCategoryPicker => SelectedAccount is not null && !SelectedAccount.IsNone;
    public bool HasBankUrl => SelectedAccount is not null && !SelectedAccount.IsNone && SelectedAccount.AccountUrl is not null;

    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = new();

    [ObservableProperty]
    private Guid? _selectedCategoryId;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isSaving;

    /// <summary>
    /// An amount of 0 or a cleared date disables saving, and IsSaving blocks a second save while
    /// one is running.
    /// </summary>
    public bool CanSave => !IsSaving && ActualAmount > 0 && PaidDate.HasValue;

    [ObservableProperty]
    private bool _dialogResult;

    /// <summary>
    /// Set by the host view. It receives the account name, paid date, payee, amount and candidates,
    /// and returns the chosen bank transaction id or null. Throwing OperationCanceledException
    /// aborts the save, and leaving it null skips the duplicate check entirely.
    /// </summary>
    public Func<string, DateOnly, string?, decimal, IReadOnlyList<Application.Banking.DTOs.DuplicateCandidateDto>, Task<Guid?>>? ShowMatchDialog { get; set; }

    public MarkBillPaidDialogViewModel(IMediator mediator, BillReminderDto bill)
    {
        _mediator = mediator;
        _bill = bill;

        // With 0 remaining this cycle and an estimate of 120, the field starts at 120.
        ActualAmount = bill.AmountRemainingThisCycle > 0
            ? bill.AmountRemainingThisCycle
            : bill.EstimatedAmount;

        if (bill.IsAutoPay)
        {
            Method = PaymentMethod.AutoPay;
        }

        SelectedCategoryId = bill.SuggestedCategoryId;
    }

    public async Task InitializeAsync()
    {
        try
        {
            var accounts = await _mediator.Send(new GetAllAccountsQuery());
            // Only accounts whose AccountType string exactly matches one of these names are
            // offered.
            var allowedTypes = new HashSet<string> { "Checking", "Savings", "CreditCard" };
            Accounts.Clear();
            // The None entry comes first so a payment can be recorded without a transaction. It is
            // also the fallback when the suggested account is filtered out or missing.
            Accounts.Add(AccountPaymentOption.None);
            foreach (var a in accounts.Where(a => allowedTypes.Contains(a.AccountType)))
            {
                Accounts.Add(new AccountPaymentOption(a.Id, a.Name, a.AccountType, a.AccountUrl));
            }

            if (_bill.SuggestedAccountId.HasValue)
            {
                SelectedAccount = Accounts.FirstOrDefault(a => a.Id == _bill.SuggestedAccountId.Value)
                                  ?? AccountPaymentOption.None;
            }
            else
            {
                SelectedAccount = AccountPaymentOption.None;
            }

            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            CategoryItems.Clear();
            foreach (var c in categories)
            {
                CategoryItems.Add(new CategoryLookupItemWrapper(c.Id, c.FullPath, c.Type));
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load form data: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        // Repeats the guard because the method can run without the command's can-execute check.
        if (!CanSave) return;

        IsSaving = true;
        ClearError();

        try
        {
            var createTxn = SelectedAccount is not null && !SelectedAccount.IsNone;
            var paidDateOnly = DateOnly.FromDateTime(PaidDate!.Value);

            Guid? matchedBankTransactionId = null;
            if (createTxn && ShowMatchDialog is not null)
            {
                // The payment is searched as an outflow, so an entered amount of 50 or -50 both
                // look for -50 on the paid date.
                var candidates = await _mediator.Send(new Application.Banking.Queries.FindDuplicateCandidatesQuery(
                    Guid.Empty,
                    SelectedAccount!.Id,
                    -Math.Abs(ActualAmount),
                    paidDateOnly));

                if (candidates.Count > 0)
                {
                    try
                    {
                        matchedBankTransactionId = await ShowMatchDialog(
                            SelectedAccount.DisplayName,
                            paidDateOnly,
                            _bill.Payee,
                            ActualAmount,
                            candidates);

                        if (matchedBankTransactionId is not null)
                        {
                            // Linking an existing bank transaction replaces creating a new one,
                            // which also stops the category from being sent.
                            createTxn = false;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Returning here still runs the finally block, so IsSaving is reset, and
                        // DialogResult stays false.
                        return;
                    }
                }
            }

            var request = new MarkBillAsPaidRequest
            {
                ActualAmount = ActualAmount,
                PaidDate = paidDateOnly,
                Method = Method,
                CreateTransaction = createTxn,
                TransactionAccountId = SelectedAccount?.Id,
                CategoryId = createTxn ? SelectedCategoryId : null,
                Payee = _bill.Payee,
                Notes = Notes,
                LinkedTransactionId = matchedBankTransactionId
            };

            await _mediator.Send(new MarkBillAsPaidCommand(_bill.Id, request));

            // Set only after the command completes without an exception.
            DialogResult = true;
        }
        catch (OperationCanceledException)
        {
            // User cancelled - DialogResult stays false
        }
        catch (Exception ex)
        {
            SetError($"Failed to record payment: {ex.Message}");
        }
        finally
        {
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void LaunchBankUrl()
    {
        var url = SelectedAccount?.AccountUrl;
        // Accounts without a URL, including None, make the command do nothing.
        if (url is null) return;
        try
        {
            // UseShellExecute hands the URL to the operating system's default handler instead of
            // trying to start it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        {
            // Failures to open the URL are ignored
        }
    }
}
