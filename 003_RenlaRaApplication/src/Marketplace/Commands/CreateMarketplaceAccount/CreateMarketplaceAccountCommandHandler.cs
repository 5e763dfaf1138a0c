/*
 * Creates a marketplace account together with its own clearing account, and both are committed by
 * one SaveChangesAsync call. The clearing account is an asset named after the marketplace with a "
 * Clearing" suffix, starts at zero in the request's currency, and its id links the new marketplace
 * account to it. An optional default sales account is attached, then the platform's default fee
 * mappings are seeded before the single save.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;

public class CreateMarketplaceAccountCommandHandler : IRequestHandler<CreateMarketplaceAccountCommand, Guid>
{
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IDefaultFeeMappingSeeder _feeMappingSeeder;
    private readonly IUnitOfWork _unitOfWork;

    public CreateMarketplaceAccountCommandHandler(
        IMarketplaceAccountRepository marketplaceAccountRepository,
        IAccountRepository accountRepository,
        IDefaultFeeMappingSeeder feeMappingSeeder,
        IUnitOfWork unitOfWork)
    {
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _accountRepository = accountRepository;
        _feeMappingSeeder = feeMappingSeeder;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateMarketplaceAccountCommand request, CancellationToken cancellationToken)
    {
        // 1. Create clearing account for the marketplace
        var currency = Currency.FromCodeOrThrow(request.CurrencyCode);

        // Example: a request named "Shop A" yields a clearing account called "Shop A Clearing".
        // The opening date comes from local DateTime.Now, so it follows the server's time zone.
        var clearingAccount = new Account(
            AccountId.New(),
            request.Name + " Clearing",
            AccountType.OtherAsset,
            FinancialClass.Asset,
            new Money(0m, currency),
            DateOnly.FromDateTime(DateTime.Now));

        clearingAccount.SetNotes($"Auto-created clearing account for {request.Platform} marketplace: {request.Name}");

        // The clearing account is added first; the marketplace account only records its id.
        await _accountRepository.AddAsync(clearingAccount, cancellationToken);

        // 2. Create marketplace account
        var marketplaceAccount = MarketplaceAccount.Create(
            name: request.Name,
            platform: request.Platform,
            clearingAccountId: clearingAccount.Id,
            defaultCurrency: currency,
            isMarketplaceFacilitator: request.IsMarketplaceFacilitator,
            sellerId: request.SellerId,
            storeUrl: request.StoreUrl);

        // The default sales account id is only wrapped, not looked up, so its existence is not
        // checked here.
        if (request.DefaultSalesAccountId.HasValue)
        {
            marketplaceAccount.SetDefaultSalesAccount(AccountId.From(request.DefaultSalesAccountId.Value));
        }

        await _marketplaceAccountRepository.AddAsync(marketplaceAccount, cancellationToken);

        // 3. Seed default fee mappings for this platform
        await _feeMappingSeeder.SeedAsync(request.Platform, cancellationToken);

        // 4. Save changes
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return marketplaceAccount.Id.Value;
    }
}
