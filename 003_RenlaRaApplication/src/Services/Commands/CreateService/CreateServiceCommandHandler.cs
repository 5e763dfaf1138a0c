/*
 * Turns a create request into a new service, stores it through the repository and commits it
 * through the unit of work, returning the new service's Guid. The decimal rate is wrapped by
 * Money.USD, and an optional category Guid becomes a CategoryId or null. The factory builds the
 * entity, and the sort order is applied afterwards. AddAsync runs before SaveChangesAsync, so the
 * save sees the added service.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Services.Commands.CreateService;

/// <summary>
/// Handler for the CreateServiceCommand.
/// </summary>
public class CreateServiceCommandHandler : IRequestHandler<CreateServiceCommand, Guid>
{
    private readonly IServiceRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateServiceCommandHandler(IServiceRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateServiceCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        var rate = Money.USD(request.Rate);

        // Convert the optional category ID to a CategoryId
        CategoryId? categoryId = request.DefaultCategoryId.HasValue
            ? new CategoryId(request.DefaultCategoryId.Value)
            : null;

        var service = Service.Create(
            name: request.Name,
            rate: rate,
            rateType: request.RateType,
            description: request.Description,
            unitLabel: request.UnitLabel,
            defaultCategoryId: categoryId,
            code: request.Code,
            isTaxable: request.IsTaxable);

        // Apply additional properties that can't be set in the factory
        if (request.SortOrder > 0)
        {
            // Only a positive sort order is applied; a request with SortOrder 0 or below keeps
            // whatever value the factory set.
            service.SetSortOrder(request.SortOrder);
        }

        await _repository.AddAsync(service, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return service.Id.Value;
    }
}
