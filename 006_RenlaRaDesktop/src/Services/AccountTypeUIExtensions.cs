using RenlaRa.Domain.Accounts;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Extension methods to map between domain AccountType and AccountTypeUI.
/// </summary>
public static class AccountTypeUIExtensions
{
    /// <summary>
    /// Convert domain AccountType to UI AccountType for display.
    /// </summary>
    public static AccountType ToUIAccountType(this Domain.Accounts.AccountType domainType)
    {
        return domainType switch
        {
            Domain.Accounts.AccountType.Checking => AccountType.Checking,
            Domain.Accounts.AccountType.Savings => AccountType.Savings,
            Domain.Accounts.AccountType.MoneyMarket => AccountType.MoneyMarket,
            Domain.Accounts.AccountType.Cash => AccountType.Cash,
            Domain.Accounts.AccountType.CreditCard => AccountType.CreditCard,
            Domain.Accounts.AccountType.LineOfCredit => AccountType.LineOfCredit,
            Domain.Accounts.AccountType.Brokerage => AccountType.Brokerage,
            Domain.Accounts.AccountType.TraditionalIRA => AccountType.TraditionalIRA,
            Domain.Accounts.AccountType.RothIRA => AccountType.RothIRA,
            Domain.Accounts.AccountType.Account401k => AccountType.Account401k,
            Domain.Accounts.AccountType.Account403b => AccountType.Account403b,
            Domain.Accounts.AccountType.Plan529 => AccountType.Plan529,
            Domain.Accounts.AccountType.HSA => AccountType.HSA,
            Domain.Accounts.AccountType.CryptoWallet => AccountType.CryptoWallet,
            Domain.Accounts.AccountType.RSU => AccountType.RSU,
            Domain.Accounts.AccountType.Mortgage => AccountType.Mortgage,
            Domain.Accounts.AccountType.AutoLoan => AccountType.AutoLoan,
            Domain.Accounts.AccountType.StudentLoan => AccountType.StudentLoan,
            Domain.Accounts.AccountType.PersonalLoan => AccountType.PersonalLoan,
            Domain.Accounts.AccountType.HELOC => AccountType.HELOC,
            Domain.Accounts.AccountType.RealEstate => AccountType.RealEstate,
            Domain.Accounts.AccountType.Vehicle => AccountType.Vehicle,
            Domain.Accounts.AccountType.OtherAsset => AccountType.OtherAsset,
            Domain.Accounts.AccountType.AccountsReceivable => AccountType.AccountsReceivable,
            Domain.Accounts.AccountType.AccountsPayable => AccountType.AccountsPayable,
            Domain.Accounts.AccountType.OtherLiability => AccountType.OtherLiability,
            _ => AccountType.OtherAsset
        };
    }

    /// <summary>
    /// Convert UI AccountType to domain AccountType for persistence.
    /// </summary>
    public static Domain.Accounts.AccountType ToDomainAccountType(this AccountType uiType)
    {
        // This is the inverse of ToUIAccountType for the same 26 names. The fallback here is
        // Checking, not OtherAsset. An unmatched UI value therefore stays Checking after a further
        // trip back through ToUIAccountType. An unmatched domain value ends up as OtherAsset
        // instead.
        return uiType switch
        {
            AccountType.Checking => Domain.Accounts.AccountType.Checking,
            AccountType.Savings => Domain.Accounts.AccountType.Savings,
            AccountType.MoneyMarket => Domain.Accounts.AccountType.MoneyMarket,
            AccountType.Cash => Domain.Accounts.AccountType.Cash,
            AccountType.CreditCard => Domain.Accounts.AccountType.CreditCard,
            AccountType.LineOfCredit => Domain.Accounts.AccountType.LineOfCredit,
            AccountType.Brokerage => Domain.Accounts.AccountType.Brokerage,
            AccountType.TraditionalIRA => Domain.Accounts.AccountType.TraditionalIRA,
            AccountType.RothIRA => Domain.Accounts.AccountType.RothIRA,
            AccountType.Account401k => Domain.Accounts.AccountType.Account401k,
            AccountType.Account403b => Domain.Accounts.AccountType.Account403b,
            AccountType.Plan529 => Domain.Accounts.AccountType.Plan529,
            AccountType.HSA => Domain.Accounts.AccountType.HSA,
            AccountType.CryptoWallet => Domain.Accounts.AccountType.CryptoWallet,
            AccountType.RSU => Domain.Accounts.AccountType.RSU,
            AccountType.Mortgage => Domain.Accounts.AccountType.Mortgage,
            AccountType.AutoLoan => Domain.Accounts.AccountType.AutoLoan,
            AccountType.StudentLoan => Domain.Accounts.AccountType.StudentLoan,
            AccountType.PersonalLoan => Domain.Accounts.AccountType.PersonalLoan,
            AccountType.HELOC => Domain.Accounts.AccountType.HELOC,
            AccountType.RealEstate => Domain.Accounts.AccountType.RealEstate,
            AccountType.Vehicle => Domain.Accounts.AccountType.Vehicle,
            AccountType.OtherAsset => Domain.Accounts.AccountType.OtherAsset,
            AccountType.AccountsReceivable => Domain.Accounts.AccountType.AccountsReceivable,
            AccountType.AccountsPayable => Domain.Accounts.AccountType.AccountsPayable,
            AccountType.OtherLiability => Domain.Accounts.AccountType.OtherLiability,
            _ => Domain.Accounts.AccountType.Checking
        };
    }

    /// <summary>
    /// Get the group type for an account type.
    /// </summary>
    public static AccountGroupType GetGroupType(this AccountType type)
    {
        // Sorts the types into five groups: 4 cash types, 2 credit types, 9 investment types, 5
        // loans, and 6 in Other. Other holds asset types such as RealEstate and also payable and
        // liability types such as AccountsPayable and OtherLiability. The default arm also returns
        // Other, so every value, listed or not, gets some group. For example, HELOC goes to Loans
        // while LineOfCredit goes to CreditCards.
        return type switch
        {
            AccountType.Checking or AccountType.Savings or AccountType.MoneyMarket or AccountType.Cash
                => AccountGroupType.CashAndBanking,
            AccountType.CreditCard or AccountType.LineOfCredit
                => AccountGroupType.CreditCards,
            AccountType.Brokerage or AccountType.TraditionalIRA or AccountType.RothIRA
                or AccountType.Account401k or AccountType.Account403b or AccountType.Plan529
                or AccountType.HSA or AccountType.CryptoWallet or AccountType.RSU
                => AccountGroupType.Investments,
            AccountType.Mortgage or AccountType.AutoLoan or AccountType.StudentLoan
                or AccountType.PersonalLoan or AccountType.HELOC
                => AccountGroupType.Loans,
            AccountType.RealEstate or AccountType.Vehicle or AccountType.OtherAsset
                or AccountType.AccountsReceivable or AccountType.AccountsPayable or AccountType.OtherLiability
                => AccountGroupType.Other,
            _ => AccountGroupType.Other
        };
    }

    /// <summary>
    /// Get display name for account type.
    /// </summary>
    public static string GetDisplayName(this AccountType type)
    {
        // Spaced or formatted labels for each listed type, for example Account401k becomes
        // "401(k)" and CryptoWallet becomes "Cryptocurrency". The fallback uses the enum's
        // ToString. That gives the member name for a named value, or the number as text for an
        // unnamed one, so (AccountType)99 shows as "99".
        return type switch
        {
            AccountType.Checking => "Checking",
            AccountType.Savings => "Savings",
            AccountType.MoneyMarket => "Money Market",
            AccountType.Cash => "Cash",
            AccountType.CreditCard => "Credit Card",
            AccountType.LineOfCredit => "Line of Credit",
            AccountType.Brokerage => "Brokerage",
            AccountType.TraditionalIRA => "Traditional IRA",
            AccountType.RothIRA => "Roth IRA",
            AccountType.Account401k => "401(k)",
            AccountType.Account403b => "403(b)",
            AccountType.Plan529 => "529 Plan",
            AccountType.HSA => "HSA",
            AccountType.CryptoWallet => "Cryptocurrency",
            AccountType.RSU => "RSU",
            AccountType.Mortgage => "Mortgage",
            AccountType.AutoLoan => "Auto Loan",
            AccountType.StudentLoan => "Student Loan",
            AccountType.PersonalLoan => "Personal Loan",
            AccountType.HELOC => "HELOC",
            AccountType.RealEstate => "Real Estate",
            AccountType.Vehicle => "Vehicle",
            AccountType.OtherAsset => "Other Asset",
            AccountType.AccountsReceivable => "Accounts Receivable",
            AccountType.AccountsPayable => "Accounts Payable",
            AccountType.OtherLiability => "Other Liability",
            _ => type.ToString()
        };
    }

    /// <summary>
    /// Get group display name.
    /// </summary>
    public static string GetGroupDisplayName(this AccountGroupType groupType)
    {
        // Labels for the five groups that GetGroupType can return. An unnamed group value falls
        // back to its ToString text in the same way as GetDisplayName.
        return groupType switch
        {
            AccountGroupType.CashAndBanking => "Cash & Banking",
            AccountGroupType.CreditCards => "Credit Cards",
            AccountGroupType.Investments => "Investments",
            AccountGroupType.Loans => "Loans",
            AccountGroupType.Other => "Other",
            _ => groupType.ToString()
        };
    }
}
