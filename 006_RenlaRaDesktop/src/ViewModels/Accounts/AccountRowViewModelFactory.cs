/*
 * Turns one account summary from the list query into a row view model, using the type label, icon
 * and category colour that the caller looked up. Plain fields are copied straight across, nullable
 * dates become display strings, and the delete and hide actions are wrapped as commands that call
 * back into the owner.
 */
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Models;

namespace RenlaRa.Desktop.ViewModels.Accounts;

/// <summary>
/// Maps a <see cref="ListAccountsQuery.AccountSummary"/> to an <see cref="AccountRowViewModel"/>.
/// </summary>
public static class AccountRowViewModelFactory
{
    /// <summary>
    /// Builds the row in a single initializer. onDelete is required, while onToggleHide may be
    /// null, and in that case the row gets no ToggleHideCommand.
    /// </summary>
    public static AccountRowViewModel Create(
        ListAccountsQuery.AccountSummary s,
        AccountTypeInfo typeInfo,
        CategoryInfo categoryInfo,
        Action<AccountRowViewModel> onDelete,
        Action<Guid>? onToggleHide,
        Action<INavigationRequest>? onNavigationRequested)
    {
        // The variable is declared before it is assigned so the DeleteCommand lambda can capture
        // it. The lambda only runs when the command executes, and by then row holds the finished
        // object, so onDelete receives the row itself.
        AccountRowViewModel row = null!;
        // With no sync date the row shows "Never". A DaysSinceReconciled of 3 gives "3 days ago";
        // with no value, a bank-linked account shows "Never reconciled" and any other account gets
        // null. A next loan payment shows as the date followed by the day count, such as " (12d)".
        // A missing maturity date yields null through the ?. call.
        row = new AccountRowViewModel
        {
            AccountId               = s.AccountId,
            Name                    = s.Name,
            Category                = s.Category,
            AccountType             = s.AccountType,
            Balance                 = s.Balance,
            IsBusiness              = s.IsBusiness,
            Institution             = s.Institution,
            AccountNumber           = s.AccountNumber,
            AccountTypeDisplay      = typeInfo.Label,
            Icon                    = typeInfo.Icon,
            CategoryColor           = categoryInfo.Color,
            HasBankConnection       = s.HasBankConnection,
            HasCredentials          = s.HasCredentials,
            LastSyncedDisplay       = s.LastSyncedDate.HasValue
                ? s.LastSyncedDate.Value.ToString("yyyy-MM-dd")
                : "Never",
            TransactionCount        = s.TransactionCount,
            BankBalance             = s.BankBalance,
            DaysSinceReconciledDisplay = s.DaysSinceReconciled.HasValue
                ? $"{s.DaysSinceReconciled.Value} days ago"
                : s.HasBankLink ? "Never reconciled" : null,
            ReconciledBalance       = s.ReconciledBalance,
            LoanOriginalAmount      = s.LoanOriginalAmount,
            LoanInterestRate        = s.LoanInterestRate,
            LoanTermMonths          = s.LoanTermMonths,
            LoanPaymentAmount       = s.LoanPaymentAmount,
            LoanPaymentFrequency    = s.LoanPaymentFrequency,
            LoanNextPaymentDisplay  = s.LoanNextPaymentDate.HasValue
                ? $"{s.LoanNextPaymentDate.Value:yyyy-MM-dd} ({s.DaysUntilNextLoanPayment}d)"
                : null,
            LoanLenderName          = s.LoanLenderName,
            LoanInterestType        = s.LoanInterestType,
            LoanMaturityDisplay     = s.LoanMaturityDate?.ToString("yyyy-MM-dd"),
            IsHidden                = s.IsHidden,
            DeleteCommand           = new RelayCommand(() => onDelete(row)),
            ToggleHideCommand       = onToggleHide != null
                ? new RelayCommand(() => onToggleHide(s.AccountId))
                : null
        };
        return row;
    }
}
