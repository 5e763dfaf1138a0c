/*
 * Imports an Amazon settlement report through the mediator into a fresh SQLite company file, maps
 * its lines as sales to a Product Sales income category, and saves a per-unit cost for the SKU. It
 * then asks for SKU profitability over March 2026. What is checked is that each order line counts
 * as one unit, even when two lines share one order id.
 */
using System.Text;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Marketplace.Commands.BulkApplyFeeMapping;
using RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;
using RenlaRa.Application.Marketplace.Commands.ImportSettlement;
using RenlaRa.Application.Marketplace.Commands.SaveProductCosts;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;
using RenlaRa.Application.Marketplace.Queries.GetSkuProfitability;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Marketplace;

public class SkuUnitsTests
{
    [Fact]
    public async Task Two_units_of_a_sku_in_one_order_count_twice_towards_its_cost()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var accountId = await mediator.Send(new CreateMarketplaceAccountCommand("Amazon US", MarketplacePlatform.Amazon, "S1", "", "USD", false));
        // One order whose two units of SKU-1 were shipped and paid separately.
        var report = string.Join("\n",
            "settlement-id\tsettlement-start-date\tsettlement-end-date\tdeposit-date\ttotal-amount\tcurrency\ttransaction-type\torder-id\tamount-description\tamount\tposted-date\tsku",
            "S-400\t2026-03-01\t2026-03-14\t2026-03-16\t100.00\tUSD\t\t\t\t\t\t",
            "S-400\t\t\t\t\t\tOrder\t111-2\tPrincipal\t50.00\t03/05/26\tSKU-1",
            "S-400\t\t\t\t\t\tOrder\t111-2\tPrincipal\t50.00\t03/06/26\tSKU-1");
        // The report is tab-separated. The first data row carries the settlement header with its
        // 100.00 total, and the two Order rows each carry 50.00 of Principal for SKU-1 under the
        // same order 111-2.
        var id = await mediator.Send(new ImportSettlementCommand(accountId, new MemoryStream(Encoding.UTF8.GetBytes(report)), "report.txt"));
        var lines = (await mediator.Send(new GetSettlementDetailQuery(id))).Lines;
        var sales = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Product Sales", Type = CategoryType.Income }));
        await mediator.Send(new BulkApplyFeeMappingCommand(lines.Select(l => l.Id).ToList(), sales, SettlementLineCategory.Sales));
        // At 20 per unit, two units give 40 of cost of goods.
        await mediator.Send(new SaveProductCostsCommand { Costs = [new ProductCostUpdateDto { Sku = "SKU-1", Platform = MarketplacePlatform.Amazon, CostPerUnit = 20m }] });

        var sku = Assert.Single((await mediator.Send(new GetSkuProfitabilityQuery { PeriodStart = new DateOnly(2026, 3, 1), PeriodEnd = new DateOnly(2026, 3, 31) })).Products);

        // Revenue is 50 + 50 = 100 and cost is 2 × 20 = 40, so the profit of 60 spread over 2
        // units gives 30 per unit. A count of one unit would give only 20 of cost.
        Assert.Equal((2, 40m, 30m), (sku.UnitsSold, sku.TotalCogs, sku.ProfitPerUnit));
    }
}
