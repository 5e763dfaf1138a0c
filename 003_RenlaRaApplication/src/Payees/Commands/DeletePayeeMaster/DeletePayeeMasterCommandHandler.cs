/*
 * Deletes a payee only when it exists and no transaction references it, and throws
 * InvalidOperationException otherwise. Both checks run before any repository change.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using System.Linq;

namespace RenlaRa.Application.Payees.Commands.DeletePayeeMaster;

public class DeletePayeeMasterCommandHandler : IRequestHandler<DeletePayeeMasterCommand>
{
    private readonly IPayeeMasterRepository _repository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeletePayeeMasterCommandHandler(
        IPayeeMasterRepository repository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeletePayeeMasterCommand command, CancellationToken cancellationToken)
    {
        // The raw Guid is wrapped in PayeeId once and reused for both the payee lookup and the
        // transaction query.
        var payeeId = new PayeeId(command.PayeeId);
        var payee = await _repository.GetByIdAsync(payeeId, cancellationToken);

        if (payee is null)
            throw new InvalidOperationException($"Payee with ID {command.PayeeId} not found.");

        var transactions = await _transactionRepository.GetAllByPayeeAsync(payeeId, cancellationToken);
        // A single referencing transaction is enough to refuse, and the message points callers
        // toward hiding the payee instead.
        if (transactions.Any())
            throw new InvalidOperationException("Cannot delete a payee that has been used in transactions. Hide the payee instead.");

        // Deleting and saving come last, so a payee that fails either check never reaches these
        // calls.
        await _repository.DeleteAsync(payee, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
