/*
 * Serves a reconciliation session through two kinds of work. Balance figures are computed
 * in-process by the session service from a caller-supplied transaction list. Marking, unmarking
 * and completing are sent as MediatR commands. The command-sending methods never let an exception
 * escape: each logs it and reports failure as false, or as a failed completion result carrying the
 * exception message. Apart from the injected dependencies, no state is shared between calls.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Reconciliation.Commands.CompleteReconciliation;
using RenlaRa.Application.Reconciliation.Commands.MarkTransactionCleared;
using RenlaRa.Application.Reconciliation.Commands.UnmarkTransactionCleared;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Coordinators;

/// <summary>
/// Coordinator for reconciliation session lifecycle.
/// Handles tracking cleared transaction status, balance calculation, and completion.
/// </summary>
public class ReconciliationSessionCoordinator : IReconciliationSessionCoordinator
{
    private readonly IMediator _mediator;
    private readonly IReconciliationSessionService _sessionService;
    private readonly ILogger<ReconciliationSessionCoordinator> _logger;

    public ReconciliationSessionCoordinator(
        IMediator mediator,
        IReconciliationSessionService sessionService,
        ILogger<ReconciliationSessionCoordinator> logger)
    {
        _mediator = mediator;
        _sessionService = sessionService;
        _logger = logger;
    }

    /// <inheritdoc />
    public Task<BalanceCalculationResult> CalculateBalanceAsync(
        IReadOnlyList<ReconciliationTransactionData> transactions,
        decimal openingBalance,
        decimal statementBalance,
        bool isLiabilityAccount = false,
        CancellationToken ct = default)
    {
        // Only transactions flagged as cleared feed both the service calculation and the counts
        // below, so uncleared items never affect the balance.
        var clearedTransactions = transactions.Where(t => t.IsCleared).ToList();

        var balance = _sessionService.CalculateBalance(
            clearedTransactions,
            openingBalance,
            statementBalance,
            isLiabilityAccount,
            "USD");

        // A cleared transaction of exactly zero lands in neither list but still counts in
        // ClearedItemCount; for amounts -20, 50 and 0, that gives ChargeCount 1, PaymentCount 1,
        // ClearedItemCount 3, SumOfCharges 20 and SumOfPayments 50.
        var chargeTransactions = clearedTransactions.Where(t => t.Amount < 0).ToList();
        var paymentTransactions = clearedTransactions.Where(t => t.Amount > 0).ToList();

        var result = new BalanceCalculationResult
        {
            ClearedBalance = balance.ClearedBalance.Amount,
            StatementBalance = balance.StatementEndingBalance.Amount,
            Difference = balance.Difference.Amount,
            IsBalanced = balance.IsBalanced,
            ClearedItemCount = clearedTransactions.Count,
            ChargeCount = chargeTransactions.Count,
            PaymentCount = paymentTransactions.Count,
            SumOfCharges = Math.Abs(chargeTransactions.Sum(t => t.Amount)),
            SumOfPayments = paymentTransactions.Sum(t => t.Amount)
        };

        // The calculation runs synchronously, and the result is returned as an already completed
        // task.
        return Task.FromResult(result);
    }

    /// <inheritdoc />
    public async Task<bool> MarkTransactionClearedAsync(
        Guid transactionId,
        Guid reconciliationId,
        CancellationToken ct = default)
    {
        // Any exception from the mediator or the command handler is caught and logged, and the
        // caller sees only false.
        try
        {
            var command = new MarkTransactionClearedCommand(transactionId, reconciliationId);
            await _mediator.Send(command, ct);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to mark transaction {TransactionId} as cleared", transactionId);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<bool> UnmarkTransactionClearedAsync(
        Guid transactionId,
        Guid reconciliationId,
        CancellationToken ct = default)
    {
        // This mirrors the mark path: a handler failure is logged and turned into false, not
        // rethrown.
        try
        {
            var command = new UnmarkTransactionClearedCommand(transactionId, reconciliationId);
            await _mediator.Send(command, ct);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to unmark transaction {TransactionId} as cleared", transactionId);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<ReconciliationCompletionResult> CompleteReconciliationAsync(
        Guid reconciliationId,
        CancellationToken ct = default)
    {
        try
        {
            _logger.LogInformation("Completing reconciliation {ReconciliationId}", reconciliationId);

            // The command's second argument is passed as null.
            var command = new CompleteReconciliationCommand(reconciliationId, null);
            await _mediator.Send(command, ct);

            return new ReconciliationCompletionResult { Success = true };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to complete reconciliation {ReconciliationId}", reconciliationId);
            // On failure, the exception message is passed back to the caller in ErrorMessage, next
            // to Success false.
            return new ReconciliationCompletionResult { Success = false, ErrorMessage = ex.Message };
        }
    }
}
