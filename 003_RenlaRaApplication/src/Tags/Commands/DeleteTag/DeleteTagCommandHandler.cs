/*
 * Deletes a tag by id. The handler loads the tag and throws NotFoundException for an unknown id,
 * so nothing is removed in that case. It then strips the tag from all transactions and commits.
 * Only after that does it delete the tag itself and commit a second time.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Commands.DeleteTag;

public class DeleteTagCommandHandler : IRequestHandler<DeleteTagCommand>
{
    private readonly ITagRepository _tagRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteTagCommandHandler(
        ITagRepository tagRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _tagRepository = tagRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteTagCommand command, CancellationToken cancellationToken)
    {
        // The typed id is built once and used for the lookup, the join removal and nothing else.
        var tagId = new TagId(command.Id);
        var tag = await _tagRepository.GetByIdAsync(tagId, cancellationToken)
            ?? throw new NotFoundException(nameof(Tag), command.Id);

        // The join rows go first and are saved before the tag row itself is deleted.
        await _transactionRepository.RemoveTagFromAllTransactionsAsync(tagId, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        await _tagRepository.DeleteAsync(tag, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
