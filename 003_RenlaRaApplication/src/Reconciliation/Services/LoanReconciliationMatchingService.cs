/*
 * Reconciles loan payments between bank statement data and register transactions that carry a
 * LoanGroup tag in their memo. Both public operations first bucket register transactions by that
 * tag with GroupByLoanTag. They then walk the statement breakdowns in order, and each breakdown
 * claims at most one unclaimed group through FindGroupByAmount, which matches on payment amount
 * within two cents and breaks ties by the nearest date. AdjustInterestAsync rewrites the group's
 * interest and escrow amounts through MediatR UpdateTransactionCommand when they differ from the
 * breakdown, while MatchLoanPayments only pairs register transactions with statement line indices
 * and changes nothing. Per-call sets of consumed group ids, and in matching also statement
 * indices, stop a group or statement line from being used twice within one call.
 */
using System.Text.RegularExpressions;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for loan-specific reconciliation operations, including payment matching and interest adjustments.
/// </summary>
public class LoanReconciliationMatchingService(
    ISender sender,
    ILogger<LoanReconciliationMatchingService>? logger = null) : ILoanReconciliationMatchingService
{
    /// <summary>
    /// The sender is required and a null one throws at construction, because adjustments cannot be
    /// written without it.
    /// </summary>
    private readonly ISender _sender = sender ?? throw new ArgumentNullException(nameof(sender));
    /// <summary>
    /// Optional; every log call goes through the null-conditional operator, so a null logger simply
    /// turns logging off.
    /// </summary>
    private readonly ILogger<LoanReconciliationMatchingService>? _logger = logger;

    // ====================================================================
    // Loan Payment Breakdown Adjustments (FINANCECHARGE/ESCROW)
    // ====================================================================

    /// <inheritdoc />
    public async Task<LoanInterestAdjustmentResult> AdjustInterestAsync(
        LoanInterestAdjustmentRequest request,
        CancellationToken ct = default)
    {
        // Holds only adjustments that actually sent an update, so breakdowns whose amounts already
        // agree add nothing here.
        var adjustments = new List<LoanAdjustmentDetail>();

        // Build a dictionary of loan groups from register transactions: groupId → [transactions]
        var loanGroups = GroupByLoanTag(request.RegisterTransactions);
        // Shared across loop iterations and filled in by AdjustSinglePaymentAsync, so earlier
        // breakdowns win contested groups. With two 1,250.00 breakdowns and two groups paying
        // 1,250.00, the first breakdown takes the closer-dated group and the second gets the other
        // one.
        var consumedGroupIds = new HashSet<string>();

        // For each statement breakdown, find matching register group and adjust
        foreach (LoanPaymentBreakdownDto breakdown in request.Breakdowns)
        {
            (LoanAdjustmentDetail? detail, string? matchedGroupId) = await AdjustSinglePaymentAsync(breakdown, loanGroups, consumedGroupIds, ct);
            // Detail is null when no group matched, when the group lacks an interest transaction,
            // or when interest is already within a cent. In the last two cases matchedGroupId is
            // still set.
            if (detail != null)
            {
                adjustments.Add(detail);
            }

            // If breakdown has escrow, also adjust escrow in the same matched group
            if (breakdown.EscrowPortion > 0 && matchedGroupId != null)
            {
                // Escrow is adjusted in the group the payment step claimed, even when interest
                // needed no change, and is skipped when no group was matched at all.
                LoanAdjustmentDetail? escrowAdjustment = await AdjustSingleEscrowAsync(breakdown, loanGroups, matchedGroupId, ct);
                if (escrowAdjustment != null)
                {
                    adjustments.Add(escrowAdjustment);
                }
            }
        }

        // AnyAdjusted is true as soon as at least one interest or escrow update was sent.
        return new LoanInterestAdjustmentResult
        {
            AnyAdjusted = adjustments.Count > 0,
            Adjustments = adjustments
        };
    }

    // ====================================================================
    // Loan Payment Matching
    // ====================================================================

    /// <inheritdoc />
    public LoanMatchingResult MatchLoanPayments(LoanPaymentMatchRequest request)
    {
        List<LoanMatchPair> matchPairs = new List<LoanMatchPair>();

        // Group register transactions by their loan group tag
        var loanGroups = GroupByLoanTag(request.RegisterTransactions);
        // Returns early when no register memo carries a LoanGroup tag, since every later step
        // needs a group.
        if (loanGroups.Count == 0)
        {
            _logger?.LogDebug("[LoanMatching] No loan group transactions found for matching");
            return new LoanMatchingResult { MatchPairs = matchPairs };
        }

        _logger?.LogInformation(
            "[LoanMatching] Found {GroupCount} loan groups, {BreakdownCount} breakdowns to match",
            loanGroups.Count, request.Breakdowns.Count);

        // Track consumed groups to avoid double-matching
        var consumedGroups = new HashSet<string>();
        // Statement lines are identified by Index. Once a line is paired, later breakdowns and the
        // other match types of the same breakdown cannot take it.
        var consumedStatementIndices = new HashSet<int>();

        // Match each breakdown by finding register group with matching total payment amount.
        // Amount is the PRIMARY matching criterion; date serves as a tiebreaker.
        // NOTE: The register transaction amount may differ slightly from the statement amount
        // because the statement total also includes fees, which aren't broken out into
        // a separate register transaction.
        foreach (LoanPaymentBreakdownDto breakdown in request.Breakdowns)
        {
            // Find the loan group whose payment transaction amount matches this breakdown
            string? matchedGroupId = FindGroupByAmount(loanGroups, breakdown, consumedGroups);
            // An unmatched breakdown records no pair and leaves every group available for later
            // breakdowns.
            if (matchedGroupId == null)
            {
                _logger?.LogWarning(
                    "[LoanMatching] No matching loan group found for breakdown: date={Date}, total={Total:C2}",
                    breakdown.PaymentDate, breakdown.TotalPayment);
                continue;
            }

            // The group is claimed before any statement line is looked up, so it stays consumed
            // even if none of its transactions finds a statement line.
            consumedGroups.Add(matchedGroupId);
            var groupTxs = loanGroups[matchedGroupId];

            // Match the payment transaction to a statement line that is neither FINANCECHARGE nor ESCROW
            LoanRegisterTransaction? paymentTx = groupTxs.FirstOrDefault(t => t.Amount > 0);
            if (paymentTx != null)
            {
                // Group ids come from the 36-character regex capture, so the first 8 characters
                // used in the log are always present.
                _logger?.LogInformation(
                    "[LoanMatching] Matched group {GroupId}: register payment {RegDate} ${RegAmt:F2} ↔ breakdown {BkDate} ${BkAmt:F2}",
                    matchedGroupId.Substring(0, 8), paymentTx.Date, paymentTx.Amount,
                    breakdown.PaymentDate, breakdown.TotalPayment);

                // Picks the first unconsumed line, in list order, that mentions neither
                // FINANCECHARGE nor ESCROW and whose absolute amount is less than 2 cents from the
                // register payment, ignoring sign. A register payment of 1,250.00 pairs with
                // -1,250.01 (difference 0.01) but not with 1,250.02 (difference 0.02).
                LoanStatementTransaction? paymentStmt = request.StatementTransactions
                    .FirstOrDefault(s => !consumedStatementIndices.Contains(s.Index)
                        && !s.Description.Contains("FINANCECHARGE", StringComparison.OrdinalIgnoreCase)
                        && !s.Description.Contains("ESCROW", StringComparison.OrdinalIgnoreCase)
                        && Math.Abs(Math.Abs(s.Amount) - Math.Abs(paymentTx.Amount)) < 0.02m);

                if (paymentStmt != null)
                {
                    consumedStatementIndices.Add(paymentStmt.Index);
                    matchPairs.Add(new LoanMatchPair
                    {
                        StatementIndex = paymentStmt.Index,
                        RegisterTransactionId = paymentTx.Id,
                        Confidence = 95,
                        Reasons = new List<string> { "Loan payment matched by amount", $"Amount: {Math.Abs(paymentTx.Amount):C2}" },
                        MatchType = LoanMatchType.Payment
                    });

                    _logger?.LogInformation(
                        "[LoanMatching] Matched payment: register {RegId} ({RegAmt:C2}) → statement #{StmtIdx} ({StmtAmt:C2})",
                        paymentTx.Id, paymentTx.Amount, paymentStmt.Index, paymentStmt.Amount);
                }

                // Match interest transaction to FINANCECHARGE
                LoanRegisterTransaction? interestTx = groupTxs.FirstOrDefault(t =>
                    t.Amount < 0 && (t.Payee?.Contains("Interest", StringComparison.OrdinalIgnoreCase) ?? false));
                // Interest uses a looser tolerance of under 1.00. A register interest of -412.37
                // pairs with a FINANCECHARGE line of 412.90 (difference 0.53).
                if (interestTx != null)
                {
                    LoanStatementTransaction? interestStmt = request.StatementTransactions
                        .FirstOrDefault(s => !consumedStatementIndices.Contains(s.Index)
                            && s.Description.Contains("FINANCECHARGE", StringComparison.OrdinalIgnoreCase)
                            && Math.Abs(Math.Abs(s.Amount) - Math.Abs(interestTx.Amount)) < 1.00m);
                    if (interestStmt != null)
                    {
                        consumedStatementIndices.Add(interestStmt.Index);
                        matchPairs.Add(new LoanMatchPair
                        {
                            StatementIndex = interestStmt.Index,
                            RegisterTransactionId = interestTx.Id,
                            Confidence = 95,
                            Reasons = new List<string> { "Loan interest matched to FINANCECHARGE", $"Interest: {Math.Abs(interestTx.Amount):C2}" },
                            MatchType = LoanMatchType.InterestCharge
                        });

                        _logger?.LogInformation(
                            "[LoanMatching] Matched interest: register {RegId} ({RegAmt:C2}) → statement #{StmtIdx} ({StmtAmt:C2})",
                            interestTx.Id, interestTx.Amount, interestStmt.Index, interestStmt.Amount);
                    }
                }

                // Match escrow transaction to ESCROW
                if (breakdown.EscrowPortion > 0)
                {
                    // Escrow pairing is attempted only when the breakdown reports a positive
                    // escrow portion, and it uses the same under-1.00 tolerance as interest.
                    LoanRegisterTransaction? escrowTx = groupTxs.FirstOrDefault(t =>
                        t.Amount < 0 && (t.Payee?.Contains("Escrow", StringComparison.OrdinalIgnoreCase) ?? false));
                    if (escrowTx != null)
                    {
                        LoanStatementTransaction? escrowStmt = request.StatementTransactions
                            .FirstOrDefault(s => !consumedStatementIndices.Contains(s.Index)
                                && s.Description.Contains("ESCROW", StringComparison.OrdinalIgnoreCase)
                                && Math.Abs(Math.Abs(s.Amount) - Math.Abs(escrowTx.Amount)) < 1.00m);
                        if (escrowStmt != null)
                        {
                            consumedStatementIndices.Add(escrowStmt.Index);
                            matchPairs.Add(new LoanMatchPair
                            {
                                StatementIndex = escrowStmt.Index,
                                RegisterTransactionId = escrowTx.Id,
                                Confidence = 95,
                                Reasons = new List<string> { "Loan escrow matched to ESCROW", $"Escrow: {Math.Abs(escrowTx.Amount):C2}" },
                                MatchType = LoanMatchType.EscrowCharge
                            });

                            _logger?.LogInformation(
                                "[LoanMatching] Matched escrow: register {RegId} ({RegAmt:C2}) → statement #{StmtIdx} ({StmtAmt:C2})",
                                escrowTx.Id, escrowTx.Amount, escrowStmt.Index, escrowStmt.Amount);
                        }
                    }
                }
            }
        }

        // Each matched breakdown adds up to three pairs (payment, interest, escrow), and all of
        // them carry confidence 95.
        _logger?.LogInformation("[LoanMatching] Total loan matches: {Count}", matchPairs.Count);
        return new LoanMatchingResult { MatchPairs = matchPairs };
    }

    // ====================================================================
    // Helpers
    // ====================================================================

    private static readonly Regex LoanGroupRegex = new(@"\[LoanGroup:([0-9a-fA-F\-]{36})\]", RegexOptions.Compiled);

    /// <summary>
    /// Returns the claimed group id whenever a group was found, even with no adjustment, so the
    /// caller can still adjust escrow in that group.
    /// </summary>
    private async Task<(LoanAdjustmentDetail? adjustment, string? matchedGroupId)> AdjustSinglePaymentAsync(
        LoanPaymentBreakdownDto breakdown,
        Dictionary<string, List<LoanRegisterTransaction>> loanGroups,
        HashSet<string> consumedGroupIds,
        CancellationToken ct)
    {
        // Find loan groups with payment amounts matching the statement breakdown total
        if (loanGroups.Count == 0)
        {
            _logger?.LogWarning("[LoanAdjustment] No loan group transactions found");
            return (null, null);
        }

        // Find best matching group by amount (closest date among amount matches)
        string? bestGroupId = FindGroupByAmount(loanGroups, breakdown, consumedGroupIds);
        if (bestGroupId == null)
        {
            _logger?.LogWarning(
                "[LoanAdjustment] No loan group found matching payment amount ${Amount:F2} for date {Date}",
                breakdown.TotalPayment, breakdown.PaymentDate);
            return (null, null);
        }

        // Mark this group as consumed
        consumedGroupIds.Add(bestGroupId);
        // The group is already marked consumed at this point, so later breakdowns cannot claim it
        // even if the checks below fail.
        List<LoanRegisterTransaction> groupTxs = loanGroups[bestGroupId];

        // Find interest transaction in this group (negative amount, payee contains "Interest")
        LoanRegisterTransaction? interestTx = groupTxs.FirstOrDefault(t =>
            t.Amount < 0 && (t.Payee?.Contains("Interest", StringComparison.OrdinalIgnoreCase) ?? false));
        LoanRegisterTransaction? paymentTx = groupTxs.FirstOrDefault(t => t.Amount > 0);

        // FindGroupByAmount only returns groups that have a positive-amount transaction, so in
        // practice this branch is reached when the interest transaction is missing.
        if (interestTx == null || paymentTx == null)
        {
            _logger?.LogWarning(
                "[LoanAdjustment] Could not identify interest/payment transactions in group {GroupId}", bestGroupId);
            // The group id is still returned so that the caller's escrow step runs for this group.
            return (null, bestGroupId);
        }

        // The comparison uses magnitudes because register interest is negative. For example,
        // -412.37 becomes 412.37; against a statement value of 412.90 the difference is 0.53,
        // which is at least 0.01, so the register entry is rewritten to -412.90.
        decimal currentInterest = Math.Abs(interestTx.Amount);
        decimal statementInterest = breakdown.InterestPortion;

        // Check if interest needs adjustment (allow $0.01 tolerance)
        if (Math.Abs(currentInterest - statementInterest) < 0.01m)
        {
            _logger?.LogInformation("[LoanAdjustment] Interest already matches statement ({Interest:F2})", currentInterest);
            return (null, bestGroupId);
        }

        _logger?.LogInformation(
            "[LoanAdjustment] Interest mismatch: current={Current:F2}, statement={Statement:F2}, diff={Diff:F2}",
            currentInterest, statementInterest, currentInterest - statementInterest);

        // Update the interest transaction amount to match the statement
        await _sender.Send(new UpdateTransactionCommand(interestTx.Id, new UpdateTransactionRequest
        {
            Amount = -statementInterest // Interest is stored as negative
        }), ct);

        _logger?.LogInformation(
            "[LoanAdjustment] Adjusted interest: {Old:F2} -> {New:F2}", currentInterest, statementInterest);

        // OldAmount and NewAmount are both positive magnitudes, not the signed values stored in
        // the register.
        return (new LoanAdjustmentDetail
        {
            OldAmount = currentInterest,
            NewAmount = statementInterest,
            AdjustmentType = LoanAdjustmentType.Interest,
            Summary = $"Interest adjusted: ${currentInterest:N2} → ${statementInterest:N2} (from statement)"
        }, bestGroupId);
    }

    /// <summary>
    /// Reuses the group claimed by the payment step; it neither searches nor consumes groups
    /// itself.
    /// </summary>
    private async Task<LoanAdjustmentDetail?> AdjustSingleEscrowAsync(
        LoanPaymentBreakdownDto breakdown,
        Dictionary<string, List<LoanRegisterTransaction>> loanGroups,
        string knownGroupId,
        CancellationToken ct)
    {
        // Find the same group that was matched by AdjustSinglePaymentAsync
        if (!loanGroups.TryGetValue(knownGroupId, out List<LoanRegisterTransaction>? groupTxs))
        {
            // Not reached from AdjustInterestAsync, which passes only ids that FindGroupByAmount
            // took from this same dictionary.
            _logger?.LogWarning("[LoanAdjustment] Known group {GroupId} not found for escrow adjustment", knownGroupId);
            return null;
        }

        // Find escrow transaction in the group (negative amount, payee contains "Escrow")
        LoanRegisterTransaction? escrowTx = groupTxs.FirstOrDefault(t =>
            t.Amount < 0 && (t.Payee?.Contains("Escrow", StringComparison.OrdinalIgnoreCase) ?? false));

        if (escrowTx == null)
        {
            _logger?.LogWarning("[LoanAdjustment] Could not identify escrow transaction in group {GroupId}", knownGroupId);
            return null;
        }

        // Applies the same one-cent rule as interest. A register escrow of -250.00 against a
        // statement escrow of 262.15 differs by 12.15, so -262.15 is sent.
        decimal currentEscrow = Math.Abs(escrowTx.Amount);
        decimal statementEscrow = breakdown.EscrowPortion;

        if (Math.Abs(currentEscrow - statementEscrow) < 0.01m)
        {
            _logger?.LogInformation("[LoanAdjustment] Escrow already matches statement ({Escrow:F2})", currentEscrow);
            return null;
        }

        _logger?.LogInformation(
            "[LoanAdjustment] Escrow mismatch: current={Current:F2}, statement={Statement:F2}, diff={Diff:F2}",
            currentEscrow, statementEscrow, currentEscrow - statementEscrow);

        // The new amount is negated to keep the register's convention of storing escrow as a
        // negative amount.
        await _sender.Send(new UpdateTransactionCommand(escrowTx.Id, new UpdateTransactionRequest
        {
            Amount = -statementEscrow
        }), ct);

        _logger?.LogInformation(
            "[LoanAdjustment] Adjusted escrow: {Old:F2} -> {New:F2}", currentEscrow, statementEscrow);

        return new LoanAdjustmentDetail
        {
            OldAmount = currentEscrow,
            NewAmount = statementEscrow,
            AdjustmentType = LoanAdjustmentType.Escrow,
            Summary = $"Escrow adjusted: ${currentEscrow:N2} → ${statementEscrow:N2} (from statement)"
        };
    }

    /// <summary>
    /// Groups loan register transactions by their LoanGroup tag in the memo field.
    /// </summary>
    private static Dictionary<string, List<LoanRegisterTransaction>> GroupByLoanTag(
        List<LoanRegisterTransaction> transactions)
    {
        // Transactions with a null memo or no tag are dropped. Only the first tag in a memo
        // counts, and ids are kept with their letter case, so ids differing only in case form
        // separate groups.
        Dictionary<string, List<LoanRegisterTransaction>> result = new Dictionary<string, List<LoanRegisterTransaction>>();
        foreach (LoanRegisterTransaction tx in transactions)
        {
            Match match = LoanGroupRegex.Match(tx.Memo ?? string.Empty);
            if (match.Success)
            {
                string groupId = match.Groups[1].Value;
                if (!result.ContainsKey(groupId))
                    result[groupId] = new List<LoanRegisterTransaction>();
                // Input order is kept within each group. This matters because later lookups take
                // the first positive transaction and the first matching Interest or Escrow payee.
                result[groupId].Add(tx);
            }
        }
        return result;
    }

    /// <summary>
    /// Finds a loan group whose total payment amount closely matches the statement breakdown.
    /// </summary>
    private string? FindGroupByAmount(
        Dictionary<string, List<LoanRegisterTransaction>> loanGroups,
        LoanPaymentBreakdownDto breakdown,
        HashSet<string> consumedGroupIds)
    {
        string? bestGroupId = null;
        // Starting at int.MaxValue lets the first amount match win outright. The strict comparison
        // below keeps the earlier-enumerated group when two date differences are equal.
        int bestDateDiff = int.MaxValue;

        foreach (KeyValuePair<string, List<LoanRegisterTransaction>> kvp in loanGroups)
        {
            if (consumedGroupIds.Contains(kvp.Key)) continue;

            // Find payment transaction (positive amount) in this group
            LoanRegisterTransaction? paymentTx = kvp.Value.FirstOrDefault(t => t.Amount > 0);
            // Only the first positive transaction of a group stands for its payment; groups
            // without one can never be matched.
            if (paymentTx == null) continue;

            // Check if payment amount matches breakdown total (within 2 cents tolerance)
            // Amount is the PRIMARY matching criterion — date is only a tiebreaker
            decimal paymentAmount = Math.Abs(paymentTx.Amount);
            // For a breakdown of 1,250.00, payments of 1,249.99 and 1,250.01 pass, while 1,250.02
            // is rejected because the check is greater-than-or-equal.
            if (Math.Abs(paymentAmount - breakdown.TotalPayment) >= 0.02m)
                continue;

            // Among amount matches, pick by closest date (tiebreaker)
            int dateDiff = Math.Abs(paymentTx.Date.DayNumber - breakdown.PaymentDate.DayNumber);

            if (dateDiff < bestDateDiff)
            {
                bestDateDiff = dateDiff;
                bestGroupId = kvp.Key;
            }
        }

        if (bestGroupId != null)
        {
            _logger?.LogInformation(
                "[LoanMatching] Found group {GroupId} by amount match (${Amount:F2}), date diff={Days} days",
                bestGroupId.Substring(0, 8), breakdown.TotalPayment, bestDateDiff);
        }

        // Null when every group is consumed, lacks a positive transaction, or misses the amount
        // tolerance.
        return bestGroupId;
    }
}
