/*
 * Disconnects a marketplace account without deleting it. The handler loads the account by id,
 * calls ClearApiCredentials on it, then saves it back through the repository and unit of work,
 * logging before and after. The account, its settlements and its fee mappings stay in place.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.DisconnectMarketplaceAccount;

public class DisconnectMarketplaceAccountCommandHandler : IRequestHandler<DisconnectMarketplaceAccountCommand>
{
    private readonly IMarketplaceAccountRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DisconnectMarketplaceAccountCommandHandler> _logger;

    public DisconnectMarketplaceAccountCommandHandler(
        IMarketplaceAccountRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<DisconnectMarketplaceAccountCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(DisconnectMarketplaceAccountCommand request, CancellationToken cancellationToken)
    {
        var accountId = MarketplaceAccountId.From(request.MarketplaceAccountId);
        // An unknown id throws before anything is logged or changed.
        var account = await _repository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new InvalidOperationException($"Marketplace account {request.MarketplaceAccountId} not found.");

        _logger.LogInformation("Disconnecting {Platform} account {AccountName}",
            account.Platform, account.Name);

        account.ClearApiCredentials();

        // The repository update is followed by the unit-of-work save, and the success message is
        // logged only if the save returns without throwing.
        await _repository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Successfully disconnected {Platform} account {AccountName}",
            account.Platform, account.Name);
    }
}
