/*
 * Defines a parameterless query that returns every marketplace account as a flat DTO, and its
 * handler. The handler loads all accounts from the marketplace account repository in one call and
 * projects each into a MarketplaceAccountDto. Strongly typed ids and the currency value object are
 * reduced to their primitive values.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetMarketplaceAccounts;

public record GetMarketplaceAccountsQuery : Common.IQuery<IReadOnlyList<MarketplaceAccountDto>>;

public class GetMarketplaceAccountsQueryHandler : IRequestHandler<GetMarketplaceAccountsQuery, IReadOnlyList<MarketplaceAccountDto>>
{
    private readonly RenlaRa.Domain.Marketplace.IMarketplaceAccountRepository _repository;

    public GetMarketplaceAccountsQueryHandler(RenlaRa.Domain.Marketplace.IMarketplaceAccountRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<MarketplaceAccountDto>> Handle(GetMarketplaceAccountsQuery request, CancellationToken cancellationToken)
    {
        // The output keeps the order in which the repository returns the accounts; no sorting is
        // applied.
        var accounts = await _repository.GetAllAsync(cancellationToken);
        // DefaultSalesAccountId is optional, so a missing one stays null in the DTO.
        // ClearingAccountId is always unwrapped.
        return accounts.Select(a => new MarketplaceAccountDto
        {
            Id = a.Id.Value,
            Name = a.Name,
            Platform = a.Platform,
            SellerId = a.SellerId,
            StoreUrl = a.StoreUrl,
            ClearingAccountId = a.ClearingAccountId.Value,
            DefaultSalesAccountId = a.DefaultSalesAccountId?.Value,
            CurrencyCode = a.DefaultCurrency.Code,
            IsMarketplaceFacilitator = a.IsMarketplaceFacilitator,
            Status = a.Status,
            SyncStatus = a.SyncStatus,
            LastSyncAt = a.LastSyncAt,
            CreatedAt = a.CreatedAt,
        }).ToList();
    }
}
