using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.DeleteMarketplaceAccount;

/// <summary>
/// Deletes an account, all its settlements and, when it is the platform's last account, the
/// non-default fee mappings for its platform, committing everything in one save.
/// </summary>
public class DeleteMarketplaceAccountCommandHandler : IRequestHandler<DeleteMarketplaceAccountCommand>
{
    private readonly IMarketplaceAccountRepository _accountRepo;
    private readonly ISettlementRepository _settlementRepo;
    private readonly IFeeMappingRepository _feeMappingRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DeleteMarketplaceAccountCommandHandler> _logger;

    public DeleteMarketplaceAccountCommandHandler(
        IMarketplaceAccountRepository accountRepo,
        ISettlementRepository settlementRepo,
        IFeeMappingRepository feeMappingRepo,
        IUnitOfWork unitOfWork,
        ILogger<DeleteMarketplaceAccountCommandHandler> logger)
    {
        _accountRepo = accountRepo;
        _settlementRepo = settlementRepo;
        _feeMappingRepo = feeMappingRepo;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(DeleteMarketplaceAccountCommand request, CancellationToken cancellationToken)
    {
        var accountId = MarketplaceAccountId.From(request.MarketplaceAccountId);
        var account = await _accountRepo.GetByIdAsync(accountId, cancellationToken)
            ?? throw new InvalidOperationException($"Marketplace account {request.MarketplaceAccountId} not found.");

        _logger.LogInformation("Deleting {Platform} marketplace account {AccountName}",
            account.Platform, account.Name);

        // 1. Delete associated non-system fee mappings (platform-specific rules)
        var mappings = await _feeMappingRepo.GetByPlatformAsync(account.Platform, cancellationToken);
        var platformStillUsed = (await _accountRepo.GetByPlatformAsync(account.Platform, cancellationToken)).Any(a => a.Id != accountId);
        // Mappings are keyed by platform, not account, so the platform's custom rules go only with
        // its last account. Rules for every platform (null platform) and system defaults are kept.
        foreach (var m in mappings.Where(m => !m.IsSystemDefault && m.Platform == account.Platform && !platformStillUsed))
        {
            await _feeMappingRepo.DeleteAsync(m, cancellationToken);
        }

        // 2. Delete associated settlements (and their lines)
        var settlements = await _settlementRepo.GetByMarketplaceAccountAsync(accountId, cancellationToken);
        // Settlements are deleted before the account so no settlement is left pointing at a
        // removed account.
        foreach (var s in settlements)
        {
            await _settlementRepo.DeleteAsync(s, cancellationToken);
        }

        // 3. Delete the account itself
        await _accountRepo.DeleteAsync(account, cancellationToken);

        // Nothing is committed until this call; a failure here leaves mappings, settlements and
        // account all in place.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Successfully deleted {Platform} marketplace account {AccountName}",
            account.Platform, account.Name);
    }
}
