/*
 * Deactivates one customer: it loads the customer by id, marks it inactive through the domain
 * method and persists the change.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Commands.DeactivateCustomer;

/// <summary>
/// Command to deactivate a customer.
/// </summary>
public record DeactivateCustomerCommand(Guid CustomerId) : ICommand;

/// <summary>
/// Handler for the DeactivateCustomerCommand.
/// </summary>
public class DeactivateCustomerCommandHandler : IRequestHandler<DeactivateCustomerCommand>
{
    private readonly ICustomerRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeactivateCustomerCommandHandler(ICustomerRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeactivateCustomerCommand command, CancellationToken cancellationToken)
    {
        // A missing customer raises a DomainException naming the id, so nothing is changed or
        // saved.
        var customer = await _repository.GetByIdAsync(new CustomerId(command.CustomerId), cancellationToken)
            ?? throw new Domain.Exceptions.DomainException($"Customer with ID {command.CustomerId} not found.");

        customer.Deactivate();

        // Both UpdateAsync and SaveChangesAsync run. The handler returns nothing, so the caller
        // learns of a failure only through an exception.
        await _repository.UpdateAsync(customer, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
