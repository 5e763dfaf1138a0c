/*
 * Deletes one wallet connection. It wraps the raw identifier in the domain ID type and loads the
 * connection, throwing NotFoundException when there is none. It then deletes the connection, saves
 * through the unit of work and logs the removal.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.RemoveWalletConnection;

public class RemoveWalletConnectionCommandHandler : IRequestHandler<RemoveWalletConnectionCommand>
{
    private readonly IWalletConnectionRepository _walletConnectionRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional; when no logger is supplied the log call is skipped.
    /// </summary>
    private readonly ILogger<RemoveWalletConnectionCommandHandler>? _logger;

    public RemoveWalletConnectionCommandHandler(
        IWalletConnectionRepository walletConnectionRepository,
        IUnitOfWork unitOfWork,
        ILogger<RemoveWalletConnectionCommandHandler>? logger = null)
    {
        _walletConnectionRepository = walletConnectionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(RemoveWalletConnectionCommand request, CancellationToken cancellationToken)
    {
        var id = new WalletConnectionId(request.WalletConnectionId);
        var connection = await _walletConnectionRepository.GetByIdAsync(id, cancellationToken);

        if (connection is null)
        {
            throw new NotFoundException(nameof(WalletConnection), request.WalletConnectionId);
        }

        // The unit-of-work save follows the delete, and logging comes after both, so a failed save
        // throws before anything is logged. The log's chain and address come from the instance
        // loaded above.
        await _walletConnectionRepository.DeleteAsync(connection, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger?.LogInformation(
            "Removed wallet connection {WalletConnectionId} for {Chain} address {Address}",
            request.WalletConnectionId,
            connection.Chain,
            connection.Address);
    }
}
