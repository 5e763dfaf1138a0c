/*
 * Records one use of an existing payee, saves it and answers with MediatR's Unit. A missing ID
 * raises NotFoundException rather than the InvalidOperationException used by the delete handler.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.IncrementPayeeUsage;

/// <summary>
/// Handler for IncrementPayeeUsageCommand
/// </summary>
public class IncrementPayeeUsageCommandHandler : IRequestHandler<IncrementPayeeUsageCommand, Unit>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly IUnitOfWork _unitOfWork;

    public IncrementPayeeUsageCommandHandler(
        IPayeeMasterRepository payeeRepository,
        IUnitOfWork unitOfWork)
    {
        _payeeRepository = payeeRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(IncrementPayeeUsageCommand command, CancellationToken cancellationToken)
    {
        var payeeId = new PayeeId(command.PayeeId);
        var payee = await _payeeRepository.GetByIdAsync(payeeId, cancellationToken);

        if (payee is null)
        {
            throw new NotFoundException("PayeeMaster", command.PayeeId);
        }

        // The usage change itself happens inside RecordUsage. This handler loads, calls it once
        // per command and saves, so sending the command twice records two uses.
        payee.RecordUsage();
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
