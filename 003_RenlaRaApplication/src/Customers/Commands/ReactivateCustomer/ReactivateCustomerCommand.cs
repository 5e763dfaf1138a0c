/*
 * Reactivates one customer by ID. The handler loads it through the repository as a CustomerId and
 * throws a DomainException if none exists. It then calls the entity's Reactivate method, hands the
 * changed entity to UpdateAsync and commits through the unit of work.
 */
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Customers;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Customers.Commands.ReactivateCustomer;

/// <summary>
/// Command to reactivate a deactivated customer.
/// </summary>
public record ReactivateCustomerCommand(Guid CustomerId) : ICommand;

/// <summary>
/// Handler for the ReactivateCustomerCommand.
/// </summary>
public class ReactivateCustomerCommandHandler : IRequestHandler<ReactivateCustomerCommand>
{
    private readonly ICustomerRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public ReactivateCustomerCommandHandler(ICustomerRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ReactivateCustomerCommand command, CancellationToken cancellationToken)
    {
        var customer = await _repository.GetByIdAsync(new CustomerId(command.CustomerId), cancellationToken)
            ?? throw new Domain.Exceptions.DomainException($"Customer with ID {command.CustomerId} not found.");

        // Any rule about whether this customer may be reactivated lives inside Reactivate. If that
        // call throws, the update and save below never run.
        customer.Reactivate();

        await _repository.UpdateAsync(customer, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
