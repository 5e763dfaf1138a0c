/*
 * Deletes one customer by ID. The handler wraps the raw Guid in a CustomerId and loads the
 * customer through the repository. It throws a DomainException when no customer is found, and
 * otherwise passes the entity to DeleteAsync and commits through the unit of work.
 */
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Customers;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Customers.Commands.DeleteCustomer;

/// <summary>
/// Command to delete a customer.
/// </summary>
public record DeleteCustomerCommand(Guid CustomerId) : ICommand;

/// <summary>
/// Handler for the DeleteCustomerCommand.
/// </summary>
public class DeleteCustomerCommandHandler : IRequestHandler<DeleteCustomerCommand>
{
    private readonly ICustomerRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteCustomerCommandHandler(ICustomerRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteCustomerCommand command, CancellationToken cancellationToken)
    {
        // A missing customer throws instead of returning quietly, so deleting the same ID a second
        // time fails rather than silently succeeding.
        var customer = await _repository.GetByIdAsync(new CustomerId(command.CustomerId), cancellationToken)
            ?? throw new Domain.Exceptions.DomainException($"Customer with ID {command.CustomerId} not found.");

        await _repository.DeleteAsync(customer, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
