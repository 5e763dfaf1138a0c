/*
 * Carries the values a mortgage wizard collects across its steps: the account choice, loan terms,
 * closing costs, an optional statement and prior servicer details. Its only computed value is
 * TotalFinanced, which combines the loan amount, the closing costs picked by CostMode and the
 * statement adjustment.
 */
namespace RenlaRa.Desktop.ViewModels.Loans;

public class MortgageWizardState
{
    public Guid? ExistingAccountId { get; set; }
    public bool IsNewAccount { get; set; } = true;

    public string CurrencyCode { get; set; } = "USD";
    public string AccountName { get; set; } = string.Empty;
    public string? PropertyAddress { get; set; }
    public decimal? PurchasePrice { get; set; }
    public decimal? DownPayment { get; set; }
    public decimal LoanAmount { get; set; }
    public decimal InterestRate { get; set; }
    public string InterestType { get; set; } = "Fixed";
    public int TermMonths { get; set; } = 360;
    public decimal? MonthlyPayment { get; set; }
    public string? LenderName { get; set; }
    public string? LoanNumber { get; set; }
    public DateTime? ClosingDate { get; set; }
    public DateTime? FirstPaymentDate { get; set; }
    public decimal? EscrowAmount { get; set; }
    public bool HasPmi { get; set; }
    public decimal? PmiAmount { get; set; }

    public ClosingCostMode CostMode { get; set; }
    public decimal OriginationFee { get; set; }
    public decimal PrepaidInterest { get; set; }
    public decimal InitialEscrow { get; set; }
    public decimal TitleInsurance { get; set; }
    public decimal OtherFees { get; set; }
    public decimal SingleAdjustment { get; set; }

    /// <summary>
    /// Itemize adds all five cost fields, SingleAdjustment adds only its one figure, and any other
    /// mode adds nothing, so values left in the unused fields are ignored. StatementAdjustment is
    /// added unless IsPriorServicerPayment is true. For example, a 300000 loan itemized with 2000
    /// origination and 1000 title insurance, plus a 500 statement adjustment, gives 303500.
    /// </summary>
    public decimal TotalFinanced => CostMode switch
    {
        ClosingCostMode.Itemize => LoanAmount + OriginationFee + PrepaidInterest + InitialEscrow + TitleInsurance + OtherFees,
        ClosingCostMode.SingleAdjustment => LoanAmount + SingleAdjustment,
        _ => LoanAmount
    } + (IsPriorServicerPayment ? 0m : StatementAdjustment);

    // Statement
    public bool HasStatement { get; set; }
    public byte[]? StatementPdfBytes { get; set; }
    public string? StatementFilename { get; set; }
    public decimal? StatementUPB { get; set; }
    public DateOnly? StatementDate { get; set; }
    public DateOnly? StatementStartDate { get; set; }
    public DateOnly? StatementEndDate { get; set; }
    public bool AdjustToMatchStatement { get; set; }
    public decimal StatementAdjustment { get; set; }

    // Prior Servicer Payment
    public bool IsPriorServicerPayment { get; set; }
    public string? PriorServicerName { get; set; }
    public DateTime? PriorPaymentDate { get; set; }
}
