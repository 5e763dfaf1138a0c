using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Maps QBO accounts to RenlaRa account types
/// </summary>
public static class QboAccountTypeMapper
{
    /// <summary>
    /// Determine the account type based on category and exported info
    /// </summary>
    public static AccountType DetermineAccountType(
        QboAccountCategory category,
        string accountName,
        QboExportedAccountInfo? exportedAccount = null)
    {
        // First, use exported account info if available
        if (exportedAccount != null)
        {
            // The exported suggestion wins only when it fits the category; otherwise the
            // name-based rules below decide.
            var suggestedType = exportedAccount.GetSuggestedAccountType();

            // Validate that the suggested type is appropriate for the category
            if (IsValidTypeForCategory(suggestedType, category))
            {
                // For a Loan category, a suggested Mortgage is kept, though the fallback alone
                // would only give Liability.
                return suggestedType;
            }
        }

        // Fall back to inference based on category and name
        return category switch
        {
            QboAccountCategory.BankAccount => accountName.Contains("saving", StringComparison.OrdinalIgnoreCase)
                ? AccountType.Savings
                : AccountType.Checking,

            QboAccountCategory.CreditCard => AccountType.CreditCard,

            QboAccountCategory.Loan => AccountType.OtherLiability, // General long-term liability

            QboAccountCategory.AccountsReceivable => AccountType.AccountsReceivable,

            QboAccountCategory.AccountsPayable => AccountType.AccountsPayable,

            _ => AccountType.Checking // Default fallback
        };
    }

    /// <summary>
    /// Check if the account type is valid for the QBO category
    /// </summary>
    public static bool IsValidTypeForCategory(AccountType type, QboAccountCategory category)
    {
        // Categories not listed accept any type, so an exported suggestion for them is always
        // taken as is.
        return category switch
        {
            QboAccountCategory.BankAccount =>
                type is AccountType.Checking or AccountType.Savings or AccountType.Cash,

            QboAccountCategory.CreditCard =>
                type == AccountType.CreditCard,

            QboAccountCategory.Loan =>
                type is AccountType.OtherLiability or AccountType.Mortgage or AccountType.LineOfCredit,

            QboAccountCategory.AccountsReceivable =>
                type == AccountType.AccountsReceivable,

            QboAccountCategory.AccountsPayable =>
                type == AccountType.AccountsPayable,

            _ => true
        };
    }
}
