/*
 * Plain result holders for reconciliation: one reports whether completion succeeded with optional
 * error text, the other carries cleared and statement balances, their difference, and charge and
 * payment counts and sums.
 */
namespace RenlaRa.Application.Reconciliation.Coordinators;

public class ReconciliationCompletionResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
}

public class BalanceCalculationResult
{
    public decimal ClearedBalance { get; set; }
    public decimal StatementBalance { get; set; }
    public decimal Difference { get; set; }
    /// <summary>
    /// Set independently of Difference; nothing here derives one from the other.
    /// </summary>
    public bool IsBalanced { get; set; }
    public int ClearedItemCount { get; set; }
    public int ChargeCount { get; set; }
    public int PaymentCount { get; set; }
    public decimal SumOfCharges { get; set; }
    public decimal SumOfPayments { get; set; }
}
