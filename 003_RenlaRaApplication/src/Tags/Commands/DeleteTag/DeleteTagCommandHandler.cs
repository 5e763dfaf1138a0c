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
        var tagId = new TagId(command.Id);
        var tag = await _tagRepository.GetByIdAsync(tagId, cancellationToken)
            ?? throw new NotFoundException(nameof(Tag), command.Id);

        // Voided transactions refuse metadata edits, so they are left as they are.
        var tagged = await _transactionRepository.GetByTagAsync(tagId, cancellationToken);
        foreach (var transaction in tagged.Where(t => t.Status != TransactionStatus.Void))
        {
            transaction.RemoveTag(tagId);
            await _transactionRepository.UpdateAsync(transaction, cancellationToken);
        }

        await _tagRepository.DeleteAsync(tag, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
