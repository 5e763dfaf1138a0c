using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Transactions.ValueObjects;

namespace RenlaRa.Desktop.ViewModels.Investments
{
    /// <summary>
    /// View model for account option in dropdown (used by HoldingDialog).
    /// Display format: "Vanguard Brokerage - Brokerage Account"
    /// Built in code-behind to avoid XAML compilation complexity.
    /// </summary>
    public class AccountOptionViewModel
    {
        /// <summary>
        /// Display is computed once here, so it does not follow later renames of the account or
        /// changes to its type.
        /// </summary>
        public AccountOptionViewModel(Account account)
        {
            Account = account;
            Display = $"{account.Name} - {account.Type.DisplayName}";
        }

        public Account Account { get; }
        public string Display { get; }
    }
}
