/*
 * Creates a broker connection from a user id and encrypted secret and returns its new id, allowing
 * only one connection per provider. Handle asks the repository for connections of the requested
 * provider and throws InvalidOperationException if any exist. SnapTrade connections are built by
 * their own factory; every other provider goes through the constructor with a freshly generated
 * id. The connection is then added and saved through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.CreateBrokerConnection;

public class CreateBrokerConnectionCommandHandler : IRequestHandler<CreateBrokerConnectionCommand, Guid>
{
    private readonly IBrokerConnectionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateBrokerConnectionCommandHandler(
        IBrokerConnectionRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateBrokerConnectionCommand request, CancellationToken cancellationToken)
    {
        var existingConnections = await _repository.GetByProviderAsync(request.Provider, cancellationToken);
        if (existingConnections.Any())
        {
            throw new InvalidOperationException(
                $"A connection for {request.Provider} already exists. Please disconnect it first.");
        }

        BrokerConnection connection;

        if (request.Provider == BrokerProvider.SnapTrade)
        {
            connection = BrokerConnection.CreateSnapTradeConnection(
                request.UserId,
                request.UserSecretEncrypted,
                request.InstitutionName);
        }
        else
        {
            connection = new BrokerConnection(
                BrokerConnectionId.New(),
                request.UserId,
                request.UserSecretEncrypted,
                request.Provider,
                request.InstitutionName);
        }

        await _repository.AddAsync(connection, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The returned id is the one assigned when the connection was built, read after the save
        // completes.
        return connection.Id.Value;
    }
}
