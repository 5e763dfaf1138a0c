/*
 * Looks up a payee by id, stores a default category and business type on it, and saves. No result
 * is returned apart from MediatR's Unit.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.SetPayeeDefaults;

public class SetPayeeDefaultsCommandHandler : IRequestHandler<SetPayeeDefaultsCommand, Unit>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SetPayeeDefaultsCommandHandler(
        IPayeeMasterRepository payeeRepository,
        IUnitOfWork unitOfWork)
    {
        _payeeRepository = payeeRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(SetPayeeDefaultsCommand command, CancellationToken cancellationToken)
    {
        var payeeId = new PayeeId(command.PayeeId);
        // An unknown payee raises NotFoundException, so nothing is saved.
        var payee = await _payeeRepository.GetByIdAsync(payeeId, cancellationToken)
            ?? throw new NotFoundException("PayeeMaster", command.PayeeId);

        // The category id is wrapped as given. This handler does not check that the category
        // exists.
        var categoryId = new CategoryId(command.CategoryId);
        payee.SetDefaults(categoryId, command.BusinessType);

        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Unit.Value;
    }
}
