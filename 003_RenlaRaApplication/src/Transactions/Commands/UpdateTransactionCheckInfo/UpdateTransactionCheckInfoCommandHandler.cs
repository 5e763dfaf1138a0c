/*
 * Fills in check details on an existing transaction from a check number and a payee supplied by
 * the caller. Two independent updates may apply in one call. The check number is set only if the
 * transaction has none and the request supplies one. The payee display name is replaced only when
 * the current one looks generic. The transaction is updated and saved only if at least one field
 * changed. The handler returns whether anything changed, or false after a logged warning when the
 * transaction does not exist.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.UpdateTransactionCheckInfo;

/// <summary>
/// A null or empty CheckNumber or OcrPayee means that field is left unchanged.
/// </summary>
public record UpdateTransactionCheckInfoCommand(
    Guid TransactionId,
    string? CheckNumber,
    string? OcrPayee) : ICommand<bool>;

public class UpdateTransactionCheckInfoCommandHandler
    : IRequestHandler<UpdateTransactionCheckInfoCommand, bool>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<UpdateTransactionCheckInfoCommandHandler> _logger;

    public UpdateTransactionCheckInfoCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<UpdateTransactionCheckInfoCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<bool> Handle(UpdateTransactionCheckInfoCommand request, CancellationToken ct)
    {
        var txId = new TransactionId(request.TransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(txId, ct);

        if (transaction is null)
        {
            _logger.LogWarning("Transaction {Id} not found for check info update", request.TransactionId);
            return false;
        }

        var updated = false;

        // Update check number if the transaction doesn't have one yet
        if (string.IsNullOrEmpty(transaction.CheckNumber) && !string.IsNullOrEmpty(request.CheckNumber))
        {
            // An existing check number is never overwritten, even when the request carries a
            // different one.
            transaction.SetCheckNumber(request.CheckNumber);
            updated = true;
            _logger.LogInformation("Updated check number to {CheckNum} for transaction {Id}",
                request.CheckNumber, request.TransactionId);
        }

        // Update payee if the transaction payee is generic ("Check")
        if (!string.IsNullOrEmpty(request.OcrPayee) && IsGenericCheckPayee(transaction.PayeeDisplayName))
        {
            // This step runs regardless of the check-number step, so a single call can set both
            // fields.
            transaction.UpdatePayeeDisplayName(request.OcrPayee);
            updated = true;
            _logger.LogInformation("Updated payee to '{NewPayee}' for transaction {Id}",
                request.OcrPayee, request.TransactionId);
        }

        if (updated)
        {
            // UpdateAsync comes before SaveChangesAsync, and both are skipped entirely when
            // neither field changed.
            await _transactionRepository.UpdateAsync(transaction, ct);
            await _unitOfWork.SaveChangesAsync(ct);
        }

        return updated;
    }

    /// <summary>
    /// Treats a null or empty payee as generic. Otherwise it trims surrounding whitespace and
    /// compares case-insensitively. For example, "  check #123" is generic because it starts with
    /// "check ", and "Check#55" is generic too. "Checkers" is not, because it matches neither
    /// "Check " nor "Check#". "Paper Bill Payment" counts as generic only as an exact match.
    /// </summary>
    private static bool IsGenericCheckPayee(string? payee)
    {
        if (string.IsNullOrEmpty(payee))
        {
            return true;
        }

        var trimmed = payee.Trim();
        return trimmed.Equals("Check", StringComparison.OrdinalIgnoreCase)
               || trimmed.StartsWith("Check ", StringComparison.OrdinalIgnoreCase)
               || trimmed.StartsWith("Check#", StringComparison.OrdinalIgnoreCase)
               || trimmed.Equals("Paper Bill Payment", StringComparison.OrdinalIgnoreCase);
    }
}
