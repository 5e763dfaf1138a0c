/*
 * Holds the figures of a finished reconciliation and renders them as a fixed-width text report.
 * Difference, IsBalanced and TotalClearedCount are computed from other properties when read, never
 * stored. The deposit and withdrawal totals and counts are set by the caller, and
 * GenerateTextReport prints them as given without recomputing them from ClearedTransactions.
 * GenerateTextReport only reads the object, so it can be called repeatedly. Each call stamps a new
 * generation time.
 */
using System.Text;

namespace RenlaRa.Application.Reconciliation.Models;

/// <summary>
/// Represents a completed reconciliation report for documentation.
/// </summary>
public class ReconciliationReport
{
    public string Title { get; set; } = "Reconciliation Report";
    public string AccountName { get; set; } = string.Empty;
    public DateOnly StatementDate { get; set; }
    public DateTime CompletedAt { get; set; }
    public decimal StatementBalance { get; set; }
    public decimal BeginningBalance { get; set; }
    public decimal ClearedBalance { get; set; }
    /// <summary>
    /// Positive when the statement shows more than the cleared items: 1000.00 - 999.50 gives 0.50.
    /// </summary>
    public decimal Difference => StatementBalance - ClearedBalance;
    /// <summary>
    /// Ignores the sign and allows less than one cent. A difference of 0.005 or -0.009 counts as
    /// balanced, while 0.01 does not.
    /// </summary>
    public bool IsBalanced => Math.Abs(Difference) < 0.01m;

    public decimal TotalDeposits { get; set; }
    public int DepositCount { get; set; }
    public decimal TotalWithdrawals { get; set; }
    public int WithdrawalCount { get; set; }

    public List<ReportTransaction> ClearedTransactions { get; set; } = [];
    public List<ReportTransaction> OutstandingTransactions { get; set; } = [];

    /// <summary>
    /// Comes from the two count properties, not from ClearedTransactions.Count, so the two totals
    /// differ if the caller sets them inconsistently.
    /// </summary>
    public int TotalClearedCount => DepositCount + WithdrawalCount;

    public string GenerateTextReport()
    {
        var sb = new StringBuilder();

        sb.AppendLine("═══════════════════════════════════════════════════════════════════════════");
        sb.AppendLine("                         RECONCILIATION REPORT");
        sb.AppendLine("═══════════════════════════════════════════════════════════════════════════");
        sb.AppendLine();

        sb.AppendLine($"Account:              {AccountName}");
        // Month names here and the C2 currency amounts below follow the current culture, so the
        // text changes with the machine's locale.
        sb.AppendLine($"Statement Date:       {StatementDate:MMMM d, yyyy}");
        sb.AppendLine($"Completed:            {CompletedAt:MMMM d, yyyy h:mm tt}");
        sb.AppendLine();

        sb.AppendLine("───────────────────────────────────────────────────────────────────────────");
        sb.AppendLine("                             SUMMARY");
        sb.AppendLine("───────────────────────────────────────────────────────────────────────────");
        sb.AppendLine();
        // The ",15" right-aligns each amount in 15 characters so the summary figures line up under
        // the rule lines.
        sb.AppendLine($"Beginning Balance:                              {BeginningBalance,15:C2}");
        sb.AppendLine();
        sb.AppendLine($"  Deposits/Credits ({DepositCount} items):               {TotalDeposits,15:C2}");
        sb.AppendLine($"  Withdrawals/Debits ({WithdrawalCount} items):           {TotalWithdrawals,15:C2}");
        sb.AppendLine($"                                                ───────────────");
        sb.AppendLine($"Cleared Balance:                                {ClearedBalance,15:C2}");
        sb.AppendLine();
        sb.AppendLine($"Statement Balance:                              {StatementBalance,15:C2}");
        sb.AppendLine($"                                                ═══════════════");
        sb.AppendLine($"Difference:                                     {Difference,15:C2}");
        sb.AppendLine();

        // The banner depends only on IsBalanced, so a 0.004 difference still prints as balanced.
        if (IsBalanced)
            sb.AppendLine("✓ RECONCILIATION BALANCED SUCCESSFULLY");
        else
            sb.AppendLine("✗ RECONCILIATION HAS UNRESOLVED DIFFERENCE");

        sb.AppendLine();

        // The whole section, header included, is left out when the list is empty.
        if (ClearedTransactions.Count > 0)
        {
            sb.AppendLine("───────────────────────────────────────────────────────────────────────────");
            sb.AppendLine("                        CLEARED TRANSACTIONS");
            sb.AppendLine("───────────────────────────────────────────────────────────────────────────");
            sb.AppendLine();
            sb.AppendLine("Date        Payee/Description                              Amount");
            sb.AppendLine("──────────  ─────────────────────────────────────────  ───────────────");

            // Sorts oldest first. OrderBy is stable, so transactions on the same date keep their
            // list order.
            foreach (var txn in ClearedTransactions.OrderBy(t => t.Date))
            {
                // Keeps the column at 43 characters. A 50-character payee becomes its first 40
                // characters plus "...", which is 43. A payee of exactly 43 characters is printed
                // whole.
                var payee = txn.Payee.Length > 43 ? txn.Payee.Substring(0, 40) + "..." : txn.Payee;
                // The amount column here is 13 wide, narrower than the 15 used in the summary.
                sb.AppendLine($"{txn.Date,-10:MM/dd/yyyy}  {payee,-43}  {txn.Amount,13:C2}");
            }
            sb.AppendLine();
        }

        if (OutstandingTransactions.Count > 0)
        {
            sb.AppendLine("───────────────────────────────────────────────────────────────────────────");
            sb.AppendLine("                      OUTSTANDING TRANSACTIONS");
            sb.AppendLine("───────────────────────────────────────────────────────────────────────────");
            sb.AppendLine();
            sb.AppendLine("Date        Payee/Description                              Amount");
            sb.AppendLine("──────────  ─────────────────────────────────────────  ───────────────");

            foreach (var txn in OutstandingTransactions.OrderBy(t => t.Date))
            {
                var payee = txn.Payee.Length > 43 ? txn.Payee.Substring(0, 40) + "..." : txn.Payee;
                sb.AppendLine($"{txn.Date,-10:MM/dd/yyyy}  {payee,-43}  {txn.Amount,13:C2}");
            }

            sb.AppendLine();
            // Unlike the deposit and withdrawal totals, this sum is computed from the list itself.
            // It plays no part in Difference.
            sb.AppendLine($"Outstanding Total:                              {OutstandingTransactions.Sum(t => t.Amount),15:C2}");
            sb.AppendLine();
        }

        sb.AppendLine("═══════════════════════════════════════════════════════════════════════════");
        // Uses the local clock at the moment of the call, not CompletedAt.
        sb.AppendLine($"Report Generated: {DateTime.Now:MMMM d, yyyy h:mm:ss tt}");
        sb.AppendLine("═══════════════════════════════════════════════════════════════════════════");

        return sb.ToString();
    }
}

/// <summary>
/// A transaction included in the report.
/// </summary>
public class ReportTransaction
{
    /// <summary>
    /// GenerateTextReport never reads IsCleared. The list a transaction is placed in decides which
    /// section it appears in.
    /// </summary>
    public Guid Id { get; set; }
    public DateOnly Date { get; set; }
    public string Payee { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string? CheckNumber { get; set; }
    public string? Category { get; set; }
    public bool IsCleared { get; set; }

    /// <summary>
    /// Splits are not printed by GenerateTextReport.
    /// </summary>
    public List<ReportSplitLine> Splits { get; set; } = [];
}

/// <summary>
/// One category, memo and amount share of a ReportTransaction's Splits.
/// </summary>
public class ReportSplitLine
{
    public string? Category { get; set; }
    public string? Memo { get; set; }
    public decimal Amount { get; set; }
}
