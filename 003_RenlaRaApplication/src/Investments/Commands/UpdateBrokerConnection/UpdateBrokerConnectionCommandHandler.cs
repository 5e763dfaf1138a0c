/*
 * Handles an update to a broker connection by loading it, applying a sync outcome and an optional
 * status transition through the connection's own methods, then persisting it. A missing connection
 * raises NotFoundException. Otherwise the handler returns true after UpdateAsync and
 * SaveChangesAsync.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateBrokerConnection;

public class UpdateBrokerConnectionCommandHandler : IRequestHandler<UpdateBrokerConnectionCommand, bool>
{
    private readonly IBrokerConnectionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateBrokerConnectionCommandHandler(
        IBrokerConnectionRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(UpdateBrokerConnectionCommand request, CancellationToken cancellationToken)
    {
        var id = BrokerConnectionId.From(request.ConnectionId);
        var connection = await _repository.GetByIdAsync(id, cancellationToken);

        if (connection == null)
        {
            throw new NotFoundException(nameof(BrokerConnection), request.ConnectionId);
        }

        // Update based on request
        if (request.RecordSuccessfulSync)
        {
            connection.RecordSuccessfulSync(DateTime.UtcNow);
        }
        else if (!string.IsNullOrEmpty(request.ErrorMessage))
        {
            connection.RecordFailedSync(DateTime.UtcNow, request.ErrorMessage);
        }

        if (request.Status.HasValue)
        {
            switch (request.Status.Value)
            {
                case BrokerConnectionStatus.Disabled:
                    connection.Disable();
                    break;
                // Active re-enables only a disabled connection; for any other current status,
                // Active matches no case and nothing changes.
                case BrokerConnectionStatus.Active when connection.Status == BrokerConnectionStatus.Disabled:
                    connection.Enable();
                    break;
                case BrokerConnectionStatus.Syncing:
                    connection.StartSync();
                    break;
                case BrokerConnectionStatus.AuthenticationRequired:
                    // Falls back to a default reason when no error message was supplied.
                    connection.RequireReauthentication(request.ErrorMessage ?? "Re-authentication required");
                    break;
            }
        }

        // UpdateAsync runs before SaveChangesAsync, so the unit of work commits the changes
        // applied above.
        await _repository.UpdateAsync(connection, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
