/*
 * Confirms a proposed or manual match between an outgoing and an incoming transaction, and reports
 * the outcome as a ConfirmTransferResult instead of throwing. The handler gets or builds a
 * TransferLink, marks both transactions as linked to each other, and may hand loan-account
 * transfers to the loan detection service. Otherwise it passes the match to pattern learning and
 * commits through the unit of work. Deleting stale links and adding the new link go through the
 * link repository. Every exception is caught and turned into a failed result carrying its message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Result of confirming a transfer match.
/// </summary>
public record ConfirmTransferResult
{
    /// <summary>
    /// Whether the operation succeeded.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// The created/updated transfer link ID if successful.
    /// </summary>
    public Guid? TransferLinkId { get; init; }

    /// <summary>
    /// Error message if not successful.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Successful result carrying the link id; ErrorMessage stays null.
    /// </summary>
    public static ConfirmTransferResult Ok(Guid linkId) => new()
    {
        Success = true,
        TransferLinkId = linkId
    };

    /// <summary>
    /// Failed result carrying the message; TransferLinkId stays null.
    /// </summary>
    public static ConfirmTransferResult Failed(string error) => new()
    {
        Success = false,
        ErrorMessage = error
    };
}

/// <summary>
/// Handler that confirms a transfer match, updates the TransferLink,
/// marks both transactions as linked, and learns the pattern.
/// </summary>
public class ConfirmTransferMatchCommandHandler : IRequestHandler<ConfirmTransferMatchCommand, ConfirmTransferResult>
{
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly Domain.Transactions.ITransactionRepository _transactionRepository;
    private readonly ITransferPatternLearningService _patternLearningService;
    private readonly IAccountRepository _accountRepository;
    /// <summary>
    /// Optional dependency: when it is null, the loan branch in Handle is skipped entirely and
    /// every confirmation goes to pattern learning.
    /// </summary>
    private readonly ILoanTransferDetectionService? _loanDetection;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ConfirmTransferMatchCommandHandler> _logger;

    public ConfirmTransferMatchCommandHandler(
        ITransferLinkRepository transferLinkRepository,
        Domain.Transactions.ITransactionRepository transactionRepository,
        ITransferPatternLearningService patternLearningService,
        IUnitOfWork unitOfWork,
        ILogger<ConfirmTransferMatchCommandHandler> logger,
        IAccountRepository? accountRepository = null,
        ILoanTransferDetectionService? loanDetection = null)
    {
        _transferLinkRepository = transferLinkRepository;
        _transactionRepository = transactionRepository;
        _patternLearningService = patternLearningService;
        _unitOfWork = unitOfWork;
        _logger = logger;
        // Although the parameter defaults to null, construction throws ArgumentNullException
        // without an account repository, so callers must always supply one.
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _loanDetection = loanDetection;
    }

    public async Task<ConfirmTransferResult> Handle(
        ConfirmTransferMatchCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            TransferLink link;
            Domain.Transactions.Transaction outgoingTransaction;
            Domain.Transactions.Transaction incomingTransaction;

            // A link id wins whenever it is present, even if both transaction ids are also
            // supplied; the transaction ids are read only when it is absent.
            if (request.TransferLinkId.HasValue)
            {
                // Confirm existing suggestion
                var linkId = new TransferLinkId(request.TransferLinkId.Value);
                var existingLink = await _transferLinkRepository.GetByIdAsync(linkId, cancellationToken)
                    ?? throw new InvalidOperationException($"Transfer link {linkId.Value} not found");

                // An already confirmed link is treated as a successful no-op.
                if (existingLink.IsConfirmed)
                {
                    // Returns before the transactions are loaded or relinked and before
                    // SaveChangesAsync, so repeating a confirmation changes nothing.
                    return ConfirmTransferResult.Ok(existingLink.Id.Value);
                }

                // Confirm runs before the transactions are loaded, so a missing transaction still
                // throws afterwards and reaches the catch with the link already confirmed in
                // memory.
                existingLink.Confirm();
                link = existingLink;

                outgoingTransaction = await _transactionRepository.GetByIdAsync(link.OutgoingTransactionId, cancellationToken)
                    ?? throw new InvalidOperationException("Outgoing transaction not found");
                incomingTransaction = await _transactionRepository.GetByIdAsync(link.IncomingTransactionId, cancellationToken)
                    ?? throw new InvalidOperationException("Incoming transaction not found");
            }
            else if (request.OutgoingTransactionId.HasValue && request.IncomingTransactionId.HasValue)
            {
                // Manual match - create new confirmed link
                var outgoingId = new Domain.Transactions.TransactionId(request.OutgoingTransactionId.Value);
                var incomingId = new Domain.Transactions.TransactionId(request.IncomingTransactionId.Value);

                outgoingTransaction = await _transactionRepository.GetByIdAsync(outgoingId, cancellationToken)
                    ?? throw new InvalidOperationException($"Outgoing transaction {outgoingId.Value} not found");
                incomingTransaction = await _transactionRepository.GetByIdAsync(incomingId, cancellationToken)
                    ?? throw new InvalidOperationException($"Incoming transaction {incomingId.Value} not found");

                // Existing links that reference transactions (by id)
                var existingOutgoingLink = await _transferLinkRepository.GetByTransactionIdAsync(outgoingId, cancellationToken);
                // Each transaction is looked up on its own, so each may belong to a different
                // earlier link, to the same link, or to none.
                var existingIncomingLink = await _transferLinkRepository.GetByTransactionIdAsync(incomingId, cancellationToken);

                // If both transactions already have the same link, just confirm it
                if (existingOutgoingLink != null && existingIncomingLink != null && existingOutgoingLink.Id == existingIncomingLink.Id)
                {
                    // Reusing the shared link keeps its id, so the result returns the existing id
                    // rather than a new one.
                    if (!existingOutgoingLink.IsConfirmed)
                    {
                        existingOutgoingLink.Confirm();
                    }
                    link = existingOutgoingLink;
                }
                else
                {
                    // If this outgoing transaction has an existing (different) link, unlink the old pair
                    if (existingOutgoingLink != null)
                    {
                        // Picks the other side of the old link as the partner to unlink. For
                        // example, if the old link's outgoing id equals outgoingId, the partner is
                        // its incoming id. Otherwise outgoingId was stored as the incoming side,
                        // and the partner is the old outgoing id.
                        var oldTxId = existingOutgoingLink.OutgoingTransactionId == outgoingId
                            ? existingOutgoingLink.IncomingTransactionId
                            : existingOutgoingLink.OutgoingTransactionId;

                        var oldTxn = await _transactionRepository.GetByIdAsync(oldTxId, cancellationToken);
                        // A partner that no longer exists is skipped without error. The outgoing
                        // transaction itself is not unlinked here, because it is relinked below.
                        oldTxn?.UnlinkTransfer();

                        // Remove the existing link so new confirmed link can be created
                        await _transferLinkRepository.DeleteAsync(existingOutgoingLink, cancellationToken);
                    }

                    // If this incoming transaction has an existing (different) link, unlink the old pair
                    if (existingIncomingLink != null)
                    {
                        // Same partner rule as for the outgoing side, applied from the incoming
                        // transaction's point of view.
                        var oldTxId = existingIncomingLink.OutgoingTransactionId == incomingId
                            ? existingIncomingLink.IncomingTransactionId
                            : existingIncomingLink.OutgoingTransactionId;

                        var oldTxn = await _transactionRepository.GetByIdAsync(oldTxId, cancellationToken);
                        // A missing partner is skipped silently. When both old links exist they
                        // are different links, so each is deleted exactly once.
                        oldTxn?.UnlinkTransfer();

                        // Remove the existing link so new confirmed link can be created
                        await _transferLinkRepository.DeleteAsync(existingIncomingLink, cancellationToken);
                    }

                    // Create a brand new confirmed link between these two transactions
                    link = TransferLink.CreateConfirmed(
                        outgoingId,
                        incomingId,
                        outgoingTransaction.AccountId,
                        incomingTransaction.AccountId,
                        Math.Abs(outgoingTransaction.Amount.Amount),
                        outgoingTransaction.Date,
                        incomingTransaction.Date);

                    // The amount comes from the outgoing transaction with its sign removed. For
                    // example, an outgoing amount of -250.00 is stored as 250.00, and the incoming
                    // amount is not compared.
                    await _transferLinkRepository.AddAsync(link, cancellationToken);
                }
            }
            else
            {
                // Returns a failure without throwing when neither the link id nor both transaction
                // ids are given, for example when only one transaction id is sent.
                return ConfirmTransferResult.Failed("Either TransferLinkId or both OutgoingTransactionId and IncomingTransactionId are required");
            }

            // Mark both transactions as linked
            outgoingTransaction.LinkAsTransfer(incomingTransaction.Id);
            // Linking is symmetric: each transaction records the other's id, whichever path
            // produced the link.
            incomingTransaction.LinkAsTransfer(outgoingTransaction.Id);

            // Loan transfers: only when neither transaction carries a [Loan:] group tag
            // do we fall back to account-type detection and let the loan service
            // handle transfers into or out of a loan account.
            if (_loanDetection != null
                && !LoanTransferDetectionService.HasLoanGroupTag(outgoingTransaction.Memo)
                && !LoanTransferDetectionService.HasLoanGroupTag(incomingTransaction.Memo))
            {
                // A missing account yields null and makes its side count as a non-loan account,
                // not an error.
                var outgoingAccount = await _accountRepository.GetByIdAsync(outgoingTransaction.AccountId, cancellationToken);
                var incomingAccount = await _accountRepository.GetByIdAsync(incomingTransaction.AccountId, cancellationToken);

                // The incoming side is checked first. When the money goes into a loan account, the
                // outgoing transaction's id, amount, date and payee describe the payment.
                if (incomingAccount != null && incomingAccount.AccountType.IsLoanAccount())
                {
                    var loanResult = await _loanDetection.HandleIfLoanTransferAsync(
                        outgoingTransaction.Id,
                        outgoingTransaction.AccountId,
                        incomingTransaction.AccountId,
                        outgoingTransaction.Amount.Amount,
                        outgoingTransaction.Date,
                        outgoingTransaction.PayeeDisplayName,
                        cancellationToken);
                    // For a recognized loan payment the handler returns immediately with the link
                    // id, so the pattern learning, save and log steps below do not run.
                    if (loanResult.IsLoanPayment)
                        return ConfirmTransferResult.Ok(link.Id.Value);
                }
                else if (outgoingAccount != null && outgoingAccount.AccountType.IsLoanAccount())
                {
                    // Money leaving a loan account is described from the incoming transaction. The
                    // account ids are passed with the incoming account first and the outgoing
                    // account second.
                    var loanResult = await _loanDetection.HandleIfLoanTransferAsync(
                        incomingTransaction.Id,
                        incomingTransaction.AccountId,
                        outgoingTransaction.AccountId,
                        incomingTransaction.Amount.Amount,
                        incomingTransaction.Date,
                        incomingTransaction.PayeeDisplayName,
                        cancellationToken);
                    if (loanResult.IsLoanPayment)
                        return ConfirmTransferResult.Ok(link.Id.Value);
                }
            }

            // Learn from the confirmed match
            await _patternLearningService.LearnFromConfirmedMatchAsync(
                link,
                outgoingTransaction,
                incomingTransaction,
                cancellationToken);

            // Reached only when every earlier step completed without throwing; an exception above
            // goes straight to the catch and skips this call.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "Transfer match confirmed: {OutgoingId} <-> {IncomingId}",
                link.OutgoingTransactionId.Value,
                link.IncomingTransactionId.Value);

            return ConfirmTransferResult.Ok(link.Id.Value);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to confirm transfer match: {Message}", ex.Message);
            // Not-found lookups, domain errors and cancellation all end here as a failed result
            // whose message is the exception's message.
            return ConfirmTransferResult.Failed(ex.Message);
        }
    }
}
