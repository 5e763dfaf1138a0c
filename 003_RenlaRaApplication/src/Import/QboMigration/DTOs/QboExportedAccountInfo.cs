using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Represents an account exported from QBO (from the customer's Chart of Accounts).
/// </summary>
public record QboExportedAccountInfo
{
    /// <summary>
    /// Account name from QBO.
    /// </summary>
    public required string AccountName { get; init; }

    /// <summary>
    /// QBO account type (Bank, Credit Card, Loan, Accounts Receivable, etc.).
    /// </summary>
    public required string QboType { get; init; }

    /// <summary>
    /// QBO detail type. Sub-type classification (Savings, Checking, CorporateCreditCard, etc.).
    /// </summary>
    public string? DetailType { get; init; }

    /// <summary>
    /// Optional description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Current balance in the account (optional — used for verification only).
    /// </summary>
    public decimal? Balance { get; init; }

    /// <summary>
    /// Infers the QBO account category from the QBO type.
    /// </summary>
    public QboAccountCategory GetCategory()
    {
        // Checks run in order and the first match wins, so a type containing both "credit card"
        // and "loan" is a CreditCard; reordering changes results.
        var typeLower = QboType.ToLowerInvariant();
        // A null DetailType becomes empty, so every detail-based check fails and only QboType
        // decides.
        var detailLower = DetailType?.ToLowerInvariant() ?? "";

        // Bank accounts
        if (typeLower == "bank")
            return QboAccountCategory.BankAccount;

        // Credit cards
        if (typeLower == "credit card" || typeLower.Contains("credit card"))
            return QboAccountCategory.CreditCard;

        // Accounts Receivable
        if (typeLower.Contains("receivable") || typeLower.Contains("a/r"))
            return QboAccountCategory.AccountsReceivable;

        // Accounts Payable
        if (typeLower.Contains("payable") || typeLower.Contains("a/p"))
            return QboAccountCategory.AccountsPayable;

        // Loans and Lines of Credit
        if (typeLower.Contains("loan") || typeLower.Contains("line of credit") ||
            detailLower.Contains("loan") || detailLower.Contains("line of credit"))
            return QboAccountCategory.Loan;

        // Holding/Trust accounts (other current liability with a trust detail type)
        if (typeLower.Contains("other current liabilit") && detailLower.Contains("trust"))
            return QboAccountCategory.HoldingAccount;

        // Other expense/income types
        if (typeLower == "expenses" || typeLower.Contains("other expense") || typeLower.Contains("cost of goods"))
            return QboAccountCategory.ExpenseOrIncome;

        // Exact "income" or "expenses" matches are used so that broader types such as "other
        // current liabilities" do not match on substrings.
        if (typeLower == "income" || typeLower.Contains("other income"))
            return QboAccountCategory.ExpenseOrIncome;

        // Equity accounts share the ExpenseOrIncome category, so they are treated like income and
        // expense types rather than falling through to Other.
        if (typeLower == "equity")
            return QboAccountCategory.ExpenseOrIncome;

        // Default to other/untyped
        return QboAccountCategory.Other;
    }

    /// <summary>
    /// Gets the RenlaRa AccountType that should be used for this account.
    /// </summary>
    public AccountType GetSuggestedAccountType()
    {
        // Detail type is lowercased again here because GetCategory keeps its lowercased copy
        // local.
        var category = GetCategory();
        var detailLower = DetailType?.ToLowerInvariant() ?? "";

        // Only bank, credit card, receivable, payable, loan and holding categories get a specific
        // type; ExpenseOrIncome and Other both land on Checking.
        return category switch
        {
            QboAccountCategory.BankAccount => GetBankAccountType(detailLower),
            QboAccountCategory.CreditCard => AccountType.CreditCard,
            QboAccountCategory.AccountsReceivable => AccountType.AccountsReceivable,
            QboAccountCategory.AccountsPayable => AccountType.AccountsPayable,
            QboAccountCategory.Loan => detailLower.Contains("line of credit") ? AccountType.LineOfCredit : AccountType.OtherLiability,
            QboAccountCategory.HoldingAccount => AccountType.Cash,
            _ => AccountType.Checking // Fallback
        };
    }

    /// <summary>
    /// Matches the lowercased detail type exactly, so a value such as "savings account" falls
    /// through to Checking.
    /// </summary>
    private static AccountType GetBankAccountType(string detailLower)
    {
        return detailLower switch
        {
            "savings" => AccountType.Savings,
            "money market" => AccountType.Savings,
            "cash on hand" => AccountType.Cash,
            _ => AccountType.Checking
        };
    }
}
