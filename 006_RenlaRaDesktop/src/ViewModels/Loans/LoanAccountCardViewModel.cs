/*
 * Holds one debt account's details for a card view. Only IsSelected raises change notifications.
 * All other data is set once through init properties, and the display strings are computed from
 * that data on each read.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>
/// Card-view entry for one selected debt account.
/// </summary>
public partial class LoanAccountCardViewModel : ObservableObject
{
    [ObservableProperty] private bool _isSelected;

    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public string AccountMask { get; init; } = string.Empty;
    public string? LoanNumber { get; init; }
    public string AccountType { get; init; } = "Mortgage";
    public decimal CurrentBalance { get; init; }
    /// <summary>
    /// C0 formats as currency with no decimals in the current culture, so 1234.56 shows as $1,235
    /// under en-US.
    /// </summary>
    public string BalanceDisplay => CurrentBalance.ToString("C0");

    public decimal OriginalAmount { get; init; }
    public decimal? PurchasePrice { get; init; }
    public decimal? DownPayment { get; init; }
    public decimal InterestRate { get; init; }
    /// <summary>
    /// The rate is printed as stored, with no scaling by 100, and rounded to one decimal, so 6.37
    /// shows as "6.4%".
    /// </summary>
    public string RateDisplay => $"{InterestRate:F1}%";
    public string InterestType { get; init; } = "Fixed";

    /// <summary>
    /// TermDisplay uses integer division, so 30 months shows as "2yr" and 360 as "30yr".
    /// </summary>
    public int TermMonths { get; init; }
    /// <summary>"24mo" or "30yr" — derived purely from <see cref="TermMonths"/>.</summary>
    public string TermDisplay => TermMonths < 12 ? $"{TermMonths}mo" : $"{TermMonths / 12}yr";

    public decimal PaymentAmount { get; init; }
    public string PaymentFrequency { get; init; } = "Monthly";
    public DateOnly? MaturityDate { get; init; }

    /// <summary>
    /// An empty mask yields an empty string rather than bare bullets.
    /// </summary>
    public string MaskDisplay => !string.IsNullOrEmpty(AccountMask) ? "••" + AccountMask : "";
    /// <summary>
    /// Zero when OriginalAmount is not positive. Otherwise 200000 minus a balance of 150000 gives
    /// 50000, and the result goes negative if the balance exceeds the original amount.
    /// </summary>
    public decimal PaidDown => OriginalAmount > 0 ? OriginalAmount - CurrentBalance : 0m;

    public decimal? EscrowAmount { get; init; }
    /// <summary>
    /// A null escrow or PMI counts as zero, so 1500 plus 300 escrow plus null PMI totals 1800.
    /// </summary>
    public decimal? PmiAmount { get; init; }
    /// <summary>Payment + escrow + PMI = what the user actually pays each month.</summary>
    public decimal TotalMonthlyPayment => PaymentAmount + (EscrowAmount ?? 0) + (PmiAmount ?? 0);

    public DateOnly? NextPaymentDate { get; init; }
    public DateOnly? LoanStartDate { get; init; }

    public string? LenderName { get; init; }
    public string? PropertyAddress { get; init; }
    public decimal PayoffProgress { get; init; }

    public int RemainingPayments { get; init; }
    public decimal ExtraPaymentAmount { get; init; }

    /// <summary>
    /// Known type codes get spaced labels, and any other code is shown unchanged.
    /// </summary>
    public string AccountTypeDisplay => AccountType switch
    {
        "Mortgage" => "Mortgage",
        "AutoLoan" => "Auto Loan",
        "StudentLoan" => "Student Loan",
        "PersonalLoan" => "Personal Loan",
        "HELOC" => "HELOC",
        _ => AccountType,
    };
}
