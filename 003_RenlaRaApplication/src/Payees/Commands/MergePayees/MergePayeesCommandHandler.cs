/*
 * Merges loser payees into a winner payee in one pass and reports the counts. Each loser's
 * non-void transactions are relinked to the winner, its match patterns are absorbed, and the loser
 * is hidden with its usage reset. The optional canonical name is applied after the loop, and a
 * single save at the end persists the tracked changes.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.MergePayees;

public class MergePayeesCommandHandler : IRequestHandler<MergePayeesCommand, MergePayeesResultDto>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public MergePayeesCommandHandler(
        IPayeeMasterRepository payeeRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _payeeRepository = payeeRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<MergePayeesResultDto> Handle(MergePayeesCommand command, CancellationToken cancellationToken)
    {
        var winnerPayeeId = new PayeeId(command.WinnerPayeeId);
        // A missing winner stops the whole merge before anything is touched, unlike a missing
        // loser, which is only skipped.
        var winner = await _payeeRepository.GetByIdWithPatternsAsync(winnerPayeeId, cancellationToken)
            ?? throw new NotFoundException("PayeeMaster", command.WinnerPayeeId);

        int totalTransactionsReassigned = 0;
        int totalTransactionsSkipped = 0;
        int totalPatternsTransferred = 0;
        int totalPayeesHidden = 0;

        foreach (var loserId in command.LoserPayeeIds)
        {
            // The winner in its own loser list is skipped here, and so is an unknown loser below;
            // neither affects the counts.
            if (loserId == command.WinnerPayeeId)
                continue;

            var loserPayeeId = new PayeeId(loserId);
            var loser = await _payeeRepository.GetByIdWithPatternsAsync(loserPayeeId, cancellationToken);
            if (loser is null)
                continue;

            // The pattern count is snapshotted per loser so the increase can be credited to this
            // loser alone.
            var patternCountBefore = winner.Patterns.Count;

            // Reassign non-voided transactions from loser to winner.
            var transactions = await _transactionRepository.GetAllByPayeeAsync(loserPayeeId, cancellationToken);

            foreach (var transaction in transactions)
            {
                // Voided transactions stay linked to the loser and are only counted, so they show
                // up in the result message.
                if (transaction.Status == TransactionStatus.Void)
                {
                    totalTransactionsSkipped++;
                    continue;
                }

                // This uses the winner's name as it stands now, before any canonical rename
                // further down.
                transaction.LinkPayee(winnerPayeeId, winner.Name);
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                totalTransactionsReassigned++;
            }

            // Transfer match patterns
            winner.AbsorbFrom(loser);
            // The count is the growth of the winner's pattern list, so three patterns before and
            // five after adds 2.
            totalPatternsTransferred += winner.Patterns.Count - patternCountBefore;

            // Mark loser as hidden and reset its usage counters.
            loser.Hide();
            loser.ResetUsageAfterMerge();
            // The count rises on every pass that reaches this point, so a loser id listed twice is
            // counted twice.
            totalPayeesHidden++;
        }

        if (!string.IsNullOrWhiteSpace(command.CanonicalName))
        {
            winner.UpdateName(command.CanonicalName);
        }

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Success is always true here, because failures surface as exceptions. With 2 hidden, 10
        // reassigned and 1 skipped, the message reads "Merged: 2 payee(s) hidden, 10
        // transaction(s) reassigned, 1 skipped (voided)".
        return new MergePayeesResultDto
        {
            Success = true,
            TransactionsReassigned = totalTransactionsReassigned,
            TransactionsSkipped = totalTransactionsSkipped,
            PatternsTransferred = totalPatternsTransferred,
            PayeesHidden = totalPayeesHidden,
            Message = $"Merged: {totalPayeesHidden} payee(s) hidden, {totalTransactionsReassigned} transaction(s) reassigned" +
                       (totalTransactionsSkipped > 0 ? $", {totalTransactionsSkipped} skipped (voided)" : "")
        };
    }
}
