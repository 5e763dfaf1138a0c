/*
 * Runs the 1099-K reconciliation handler directly over in-memory repositories, with one Amazon
 * settlement whose two sales lines fall on either side of the start of 2025. In sale-date mode a
 * line counts towards the year of its own date, not the settlement's period, so the December 2024
 * sale drops out.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Marketplace.Queries.Get1099KReconciliation;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Marketplace;

public class TaxReconciliationTests
{
    [Fact]
    public async Task Sale_date_mode_leaves_out_sales_made_before_the_tax_year()
    {
        var (accounts, _) = InMemoryStore.Create<IMarketplaceAccountRepository>();
        var (settlements, settlementStore) = InMemoryStore.Create<ISettlementRepository>();
        var account = MarketplaceAccount.Create("Amazon US", MarketplacePlatform.Amazon, AccountId.New(), Currency.USD, isMarketplaceFacilitator: false);
        await accounts.AddAsync(account);
        // The first payout of 2025 carries a sale made on 31 December 2024 and one made in January.
        var settlement = Settlement.Create(account.Id, "S-1", new DateOnly(2025, 1, 1), new DateOnly(2025, 1, 14), Money.USD(140), SettlementImportSource.CsvUpload);
        settlement.AddLine(new DateOnly(2024, 12, 31), "Order", "Principal", Money.USD(100))
            .ApplyMapping(CategoryId.New(), AccountId.New(), SettlementLineCategory.Sales, MappingConfidence.Manual);
        settlement.AddLine(new DateOnly(2025, 1, 5), "Order", "Principal", Money.USD(40))
            .ApplyMapping(CategoryId.New(), AccountId.New(), SettlementLineCategory.Sales, MappingConfidence.Manual);
        // Every date-range lookup returns this settlement whatever range is asked for, so leaving
        // out the 100 is up to the handler's own per-line date check.
        settlementStore.Answers["GetAllByDateRangeAsync"] = _ => new[] { settlement };

        var handler = new Get1099KReconciliationQueryHandler(settlements, accounts, NullLogger<Get1099KReconciliationQueryHandler>.Instance);
        var result = await handler.Handle(new Get1099KReconciliationQuery { TaxYear = 2025, DateMode = MarketplaceDateMode.SaleDate }, CancellationToken.None);

        // Of 100 + 40, only the 40 sold on 5 January 2025 is counted, both in the combined total
        // and in the single platform row.
        Assert.Equal(40m, result.Combined.GrossSales);
        Assert.Equal(40m, Assert.Single(result.PerPlatform).Gross1099K);
    }
}
