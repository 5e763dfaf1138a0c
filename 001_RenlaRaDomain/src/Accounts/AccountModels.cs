using System.Linq;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Masked account number - ensures full account numbers are never fully exposed.
/// Shows only last 4 digits with masking indicator.
/// </summary>
public record AccountNumber : ValueObject
{
    public string MaskedNumber { get; init; }
    public string LastFourDigits { get; init; }
    
    // Private constructor for EF Core
    private AccountNumber()
    {
        MaskedNumber = string.Empty;
        LastFourDigits = string.Empty;
    }
    
    public AccountNumber(string fullNumber)
    {
        Guard.NotNullOrWhiteSpace(fullNumber, nameof(fullNumber));
        
        // Strip non-digits
        var digits = new string(fullNumber.Where(char.IsDigit).ToArray());
        
        // Fewer than four digits are left-padded with asterisks, e.g. "42" becomes **42, and the
        // masked form is the same four characters with no extra prefix.
        if (digits.Length < 4)
        {
            // Short number - mask what we can
            LastFourDigits = digits.PadLeft(4, '*');
            MaskedNumber = LastFourDigits;
        }
        else
        {
            // Only the final four digits are kept; the full number is never stored on this record.
            LastFourDigits = digits[^4..];
            // The masked form is always four asterisks plus the last four digits, e.g. 9876543210
            // becomes ****3210.
            MaskedNumber = $"****{LastFourDigits}";
        }
    }
    
    // Private constructor for value reconstruction from DB
    private AccountNumber(string maskedNumber, string lastFour)
    {
        MaskedNumber = maskedNumber;
        LastFourDigits = lastFour;
    }
    
    /// <summary>
    /// Takes the stored values as given, without validation or re-masking, for rebuilding from
    /// persisted data.
    /// </summary>
    public static AccountNumber FromMasked(string maskedNumber, string lastFour) 
        => new(maskedNumber, lastFour);
    
    public override string ToString() => MaskedNumber;
}

/// <summary>
/// Maps account types to their default financial class.
/// Credit and loan accounts are LIABILITIES, not assets.
/// </summary>
public static class AccountTypeExtensions
{
    /// <summary>
    /// Any type not listed, including newly added ones, falls back to Asset, so a new liability
    /// type must be added here.
    /// </summary>
    public static FinancialClass GetDefaultFinancialClass(this AccountType type) => type switch
    {
        AccountType.CreditCard => FinancialClass.Liability,
        AccountType.LineOfCredit => FinancialClass.Liability,
        AccountType.Mortgage => FinancialClass.Liability,
        AccountType.AutoLoan => FinancialClass.Liability,
        AccountType.StudentLoan => FinancialClass.Liability,
        AccountType.PersonalLoan => FinancialClass.Liability,
        AccountType.HELOC => FinancialClass.Liability,
        AccountType.AccountsPayable => FinancialClass.Liability,
        AccountType.OtherLiability => FinancialClass.Liability,
        _ => FinancialClass.Asset,
    };

    /// <summary>
    /// Range checks depend on the enum's declared order, so reordering AccountType members changes
    /// which types match here and in IsLoanAccount.
    /// </summary>
    public static bool IsInvestmentAccount(this AccountType type) => type is >= AccountType.Brokerage and <= AccountType.RSU;

    public static bool IsLoanAccount(this AccountType type) => type is (>= AccountType.Mortgage and <= AccountType.PersonalLoan) or AccountType.HELOC;

    public static bool IsCreditAccount(this AccountType type) => type is AccountType.CreditCard or AccountType.LineOfCredit;

    public static bool IsBankingAccount(this AccountType type) => type is AccountType.Checking or AccountType.Savings or AccountType.MoneyMarket;
    
    /// <summary>
    /// Schedule C eligible accounts — banking accounts and credit accounts.
    /// </summary>
    public static bool IsScheduleCEligible(this AccountType type) => IsBankingAccount(type) || IsCreditAccount(type);
}
