using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Finds unmatched transactions in a target account that could be the second leg of a transfer.
/// Used by the transfer suggestion workflow to propose matches.
///
/// INVARIANTS enforced:
/// - Uses ITransactionRepository (never DbContext directly)
/// - Returns candidates within ±5 day tolerance
/// - Excludes transactions linked to invoice payments
/// </summary>
public record FindTransferMatchCandidatesQuery(
    Guid SourceTransactionId,
    Guid TargetAccountId,
    decimal SourceAbsoluteAmount,
    DateOnly SourceDate)
    : IRequest<IReadOnlyList<TransferMatchCandidateDto>>;

/// <summary>
/// Handler for FindTransferMatchCandidatesQuery.
/// </summary>
public class FindTransferMatchCandidatesQueryHandler
    : IRequestHandler<FindTransferMatchCandidatesQuery, IReadOnlyList<TransferMatchCandidateDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly ILogger<FindTransferMatchCandidatesQueryHandler> _logger;

    public FindTransferMatchCandidatesQueryHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IInvoicePaymentRepository invoicePaymentRepository,
        ILogger<FindTransferMatchCandidatesQueryHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _logger = logger;
    }

    /// <summary>
    /// An empty list is returned when nothing matches, or when every match is linked to an invoice
    /// payment.
    /// </summary>
    public async Task<IReadOnlyList<TransferMatchCandidateDto>> Handle(
        FindTransferMatchCandidatesQuery request,
        CancellationToken cancellationToken)
    {
        var targetAccountId = new AccountId(request.TargetAccountId);
        var excludeId = new TransactionId(request.SourceTransactionId);

        // Find candidate transactions in the target account
        var candidates = await _transactionRepository.FindTransferMatchCandidatesAsync(
            targetAccountId,
            request.SourceAbsoluteAmount,
            request.SourceDate,
            excludeId,
            dateToleranceDays: 5,
            cancellationToken);

        if (candidates.Count == 0)
        {
            return Array.Empty<TransferMatchCandidateDto>();
        }

        // Filter out candidates already linked to invoice payments.
        // These transactions face a reconciliation dilemma: unreconciling the invoice
        // payment to complete a transfer match breaks invoice payment tracking;
        // keeping them reconciled blocks the transfer-sync path (status mismatch + reconciled guard).
        // Users can resolve this manually by unlinking the invoice payment first.
        var candidateIds = candidates.Select(c => c.Id).ToList();
        var invoicePayments = await _invoicePaymentRepository
            .GetByLinkedTransactionIdsAsync(candidateIds, cancellationToken);

        // Payments with no linked transaction are skipped. Making it a set means a transaction
        // linked to several payments is counted once, and each candidate check is a constant-time
        // lookup.
        var invoiceLinkedIds = invoicePayments
            .Where(p => p.LinkedTransactionId is not null)
            .Select(p => p.LinkedTransactionId!.Value)
            .ToHashSet();

        // When no candidate is linked to a payment, the candidate list is passed on unchanged
        // without building a new one.
        if (invoiceLinkedIds.Count > 0)
        {
            candidates = candidates
                .Where(c => !invoiceLinkedIds.Contains(c.Id.Value))
                .ToList();

            if (candidates.Count == 0)
            {
                return Array.Empty<TransferMatchCandidateDto>();
            }
        }

        // Load target account name for display
        var targetAccount = await _accountRepository.GetByIdAsync(targetAccountId, cancellationToken);
        // A missing target account still returns candidates, labelled "Unknown" rather than
        // failing.
        var accountName = targetAccount?.Name ?? "Unknown";

        var results = candidates.Select(t => new TransferMatchCandidateDto
        {
            TransactionId = t.Id.Value,
            AccountId = t.AccountId.Value,
            AccountName = accountName,
            Date = t.Date,
            Amount = t.Amount.Amount,
            PayeeName = t.PayeeDisplayName ?? t.PayeeOriginalName ?? string.Empty,
            IsReconciled = t.IsReconciled
        }).ToList();

        _logger.LogDebug(
            "Found {Count} transfer match candidates in account {AccountId} for amount {Amount}",
            results.Count, request.TargetAccountId, request.SourceAbsoluteAmount);

        return results;
    }
}
