/*
 * Replaces all splits on a transaction with a client-supplied list, but only after three checks
 * pass. First, no existing split may be linked to an invoice payment. Second, the split amounts
 * must sum to the absolute transaction amount within 0.01. Third, there must be at least two
 * items. Incoming amounts are treated as magnitudes and take on the transaction's sign. Every
 * outcome is reported through the result record; an exception raised anywhere in the checks, the
 * rewrite or the save is turned into a failed result carrying its message.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Command to replace all splits on a transaction with new splits
/// </summary>
public record UpdateTransactionSplitsCommand : IRequest<UpdateTransactionSplitsResult>
{
    public Guid TransactionId { get; init; }
    /// <summary>
    /// An empty list always fails: against a nonzero transaction it fails the sum check, and
    /// against a zero one it fails the count check.
    /// </summary>
    public IReadOnlyList<SplitItem> Splits { get; init; } = Array.Empty<SplitItem>();
}

/// <summary>
/// Represents a single split item
/// </summary>
public record SplitItem
{
    public Guid CategoryId { get; init; }
    /// <summary>
    /// This is compared against the absolute transaction amount and negated when the transaction is
    /// a withdrawal.
    /// </summary>
    public decimal Amount { get; init; }
    public string? Memo { get; init; }
    public bool IsBusiness { get; init; }
}

/// <summary>
/// Result of updating transaction splits
/// </summary>
public record UpdateTransactionSplitsResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    /// <summary>
    /// This is set to the number of request items on success and stays 0 on any failure.
    /// </summary>
    public int SplitsCreated { get; init; }
}

/// <summary>
/// Handler for UpdateTransactionSplitsCommand
/// </summary>
public class UpdateTransactionSplitsCommandHandler : IRequestHandler<UpdateTransactionSplitsCommand, UpdateTransactionSplitsResult>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateTransactionSplitsCommandHandler(
        ITransactionRepository transactionRepository,
        IInvoicePaymentRepository invoicePaymentRepository,
        IInvoiceRepository invoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<UpdateTransactionSplitsResult> Handle(UpdateTransactionSplitsCommand request, CancellationToken cancellationToken)
    {
        var transactionId = new TransactionId(request.TransactionId);
        var transaction = await _transactionRepository.GetByIdWithSplitsAsync(transactionId, cancellationToken);

        if (transaction == null)
        {
            return new UpdateTransactionSplitsResult
            {
                Success = false,
                Error = "Transaction not found"
            };
        }

        try
        {
            // The invoice check applies only to a transaction that is already split. A single
            // linked split blocks replacing any of the splits.
            if (transaction.IsSplit && transaction.Splits.Any())
            {
                var splitIds = transaction.Splits.Select(s => s.Id).ToList();
                var protectedLinks = await _invoicePaymentRepository.GetByLinkedSplitIdsAsync(splitIds, cancellationToken);
                if (protectedLinks.Count > 0)
                {
                    var invoiceIds = protectedLinks.Select(p => p.InvoiceId).Distinct().ToList();
                    var invoices = await _invoiceRepository.GetByIdsAsync(invoiceIds, cancellationToken);
                    // Null or empty invoice numbers are dropped. If none remain, the message falls
                    // back to a count, for example "2 invoice payment(s)".
                    var invoiceLabels = invoices.Select(i => i.InvoiceNumber).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
                    var suffix = invoiceLabels.Count > 0
                        ? string.Join(", ", invoiceLabels)
                        : $"{protectedLinks.Count} invoice payment(s)";
                    return new UpdateTransactionSplitsResult
                    {
                        Success = false,
                        Error = "This deposit pays " + suffix + ". Open the linked invoice (or its payment) to change amounts or categories on those lines."
                    };
                }
            }

            var splitTotal = request.Splits.Sum(s => s.Amount);
            // Tolerance example for a -100.00 withdrawal: splits 60 and 40.005 differ by 0.005 and
            // pass, while 60 and 40.02 differ by 0.02 and are rejected.
            var txnAmount = Math.Abs(transaction.Amount.Amount);

            // The sum check runs before the count check, so a single split with the wrong total
            // reports the amount error rather than the count error.
            if (Math.Abs(splitTotal - txnAmount) > 0.01m)
            {
                return new UpdateTransactionSplitsResult
                {
                    Success = false,
                    Error = $"Split amounts ({splitTotal:C}) must equal transaction amount ({txnAmount:C})"
                };
            }

            if (request.Splits.Count < 2)
            {
                return new UpdateTransactionSplitsResult
                {
                    Success = false,
                    Error = "A split transaction requires at least 2 splits"
                };
            }

            // The existing splits are cleared only after all validation has passed. If a later
            // step throws, this call never reaches the save.
            transaction.ClearSplits();

            // Restores the transaction's sign on each split, e.g. splits 60 and 40 on a -100
            // withdrawal become -60 and -40. A split marked business is stored as Business, any
            // other as Personal.
            var isNegative = transaction.Amount.Amount < 0;
            foreach (var splitItem in request.Splits)
            {
                // Each split uses the transaction's currency, whatever the request contains.
                var splitAmount = new Money(isNegative ? -splitItem.Amount : splitItem.Amount, transaction.Amount.Currency);
                var categoryId = new CategoryId(splitItem.CategoryId);
                transaction.AddSplit(splitAmount, categoryId, splitItem.Memo)
                    .SetBusinessType(splitItem.IsBusiness ? BusinessType.Business : BusinessType.Personal);
            }

            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return new UpdateTransactionSplitsResult
            {
                Success = true,
                SplitsCreated = request.Splits.Count
            };
        }
        catch (Exception ex)
        {
            // This also catches failures from the repository lookups and from the save, so callers
            // receive the raw exception message as the Error.
            return new UpdateTransactionSplitsResult
            {
                Success = false,
                Error = ex.Message
            };
        }
    }
}
