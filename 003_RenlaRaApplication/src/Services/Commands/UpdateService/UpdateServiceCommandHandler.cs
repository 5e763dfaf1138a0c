/*
 * Applies a full update request to an existing service, and a missing ID throws
 * InvalidOperationException. Every editable field is overwritten from the request, the active
 * status is adjusted, and then the handler calls UpdateAsync and commits. Because every field is
 * written, a caller must also send the current values of the fields it does not mean to change.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Services.Commands.UpdateService;

/// <summary>
/// Handler for the UpdateServiceCommand.
/// </summary>
public class UpdateServiceCommandHandler : IRequestHandler<UpdateServiceCommand, Unit>
{
    private readonly IServiceRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateServiceCommandHandler(IServiceRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(UpdateServiceCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var serviceId = new ServiceId(request.Id);

        var service = await _repository.GetByIdAsync(serviceId, cancellationToken)
            ?? throw new InvalidOperationException($"Service with ID {request.Id} not found.");

        // Update properties
        service.UpdateName(request.Name);
        service.UpdateDescription(request.Description);
        service.UpdateRate(Money.USD(request.Rate));
        service.UpdateRateType(request.RateType);
        service.UpdateUnitLabel(request.UnitLabel);
        service.UpdateCode(request.Code);
        service.SetTaxable(request.IsTaxable);
        // Unlike creation, the sort order is set even when it is zero.
        service.SetSortOrder(request.SortOrder);

        // Convert the optional category ID to a CategoryId
        CategoryId? categoryId = request.DefaultCategoryId.HasValue
            ? new CategoryId(request.DefaultCategoryId.Value)
            : null;
        // A request with no DefaultCategoryId passes null here rather than keeping the stored
        // category.
        service.SetDefaultCategory(categoryId);

        // Handle active status
        if (request.IsActive && !service.IsActive)
        {
            // Reactivate or Deactivate is called only when the requested status and the current
            // status differ. A request that matches the current status leaves it untouched.
            service.Reactivate();
        }
        else if (!request.IsActive && service.IsActive)
        {
            service.Deactivate();
        }

        await _repository.UpdateAsync(service, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
