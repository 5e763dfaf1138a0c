/*
 * Init-only values for the payoff projection report, comparing the current schedule with one that
 * adds ExtraPayment each month; LoanPayoffProjectionReportDocument reads these fields directly.
 */
namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class LoanPayoffProjectionReportData
{
    public string Title { get; init; } = "Loan Payoff Projection";
    public string LoanName { get; init; } = string.Empty;
    public decimal CurrentBalance { get; init; }
    public decimal InterestRate { get; init; }
    public decimal CurrentPayment { get; init; }
    public decimal ExtraPayment { get; init; }
    /// <summary>
    /// Both payoff dates arrive already formatted as text and are printed unchanged.
    /// </summary>
    public string CurrentPayoffDate { get; init; } = string.Empty;
    public string AcceleratedPayoffDate { get; init; } = string.Empty;
    public decimal CurrentTotalInterest { get; init; }
    public decimal AcceleratedTotalInterest { get; init; }
    public decimal InterestSaved { get; init; }
    public int MonthsSaved { get; init; }
}
