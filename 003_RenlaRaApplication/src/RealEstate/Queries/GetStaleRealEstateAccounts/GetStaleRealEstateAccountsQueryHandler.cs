/*
 * Finds real-estate accounts whose valuation is missing or old: it loads every account, keeps
 * those of type RealEstate that have an address, then checks each one's latest valuation against a
 * seven-day cutoff. Each remaining account costs one repository call.
 */
using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Queries.GetStaleRealEstateAccounts;

public class GetStaleRealEstateAccountsQueryHandler(IAccountRepository accountRepository, IPropertyValuationRepository valuationRepository)
    : IRequestHandler<GetStaleRealEstateAccountsQuery, IReadOnlyList<Guid>>
{
    public async Task<IReadOnlyList<Guid>> Handle(GetStaleRealEstateAccountsQuery request, CancellationToken ct)
    {
        var accounts = await accountRepository.GetAllAsync(ct);
        var reAccounts = accounts.Where(a => a.AccountType == AccountType.RealEstate).ToList();
        var staleIds = new List<Guid>();
        // The cutoff is the UTC date seven days ago; for example, run on the 15th, the threshold
        // is the 8th.
        var staleThreshold = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-7));

        foreach (var account in reAccounts)
        {
            var reData = account.GetTypeSpecificData<Domain.Accounts.TypeData.RealEstateData>();
            // Accounts without real-estate data or with a blank address are skipped, so they are
            // never reported as stale.
            if (reData is null || string.IsNullOrWhiteSpace(reData.Address)) continue;

            var latest = await valuationRepository.GetLatestByAccountAsync(account.Id, ct);
            // Stale means no valuation at all, or one dated on or before the threshold, so a
            // valuation made exactly seven days ago already counts as stale.
            if (latest is null || latest.ValuationDate <= staleThreshold)
                staleIds.Add(account.Id.Value);
        }

        return staleIds;
    }
}
