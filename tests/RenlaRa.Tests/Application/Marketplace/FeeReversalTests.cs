/*
 * Imports a tab-separated settlement in which an order charged a commission and a refund returned
 * part of it. It maps the lines to sales and fee categories, then checks that both profitability
 * reports count the refunded part against the same SKU's fees. Runs on a real SQLite company file.
 */
using System.Text;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Marketplace.Commands.BulkApplyFeeMapping;
using RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;
using RenlaRa.Application.Marketplace.Commands.ImportSettlement;
using RenlaRa.Application.Marketplace.Queries.GetProductProfitabilityReport;
using RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;
using RenlaRa.Application.Marketplace.Queries.GetSkuProfitability;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Marketplace;

public class FeeReversalTests
{
    [Fact]
    public async Task A_refunded_commission_lowers_the_fees_of_its_sku_in_the_profitability_reports()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var accountId = await mediator.Send(new CreateMarketplaceAccountCommand("Amazon US", MarketplacePlatform.Amazon, "S1", "", "USD", false));
        // One order charged 15.00 commission; its refund gave 12.00 of it back.
        var report = string.Join("\n",
            "settlement-id\tsettlement-start-date\tsettlement-end-date\tdeposit-date\ttotal-amount\tcurrency\ttransaction-type\torder-id\tamount-description\tamount\tposted-date\tsku",
            "S-300\t2026-03-01\t2026-03-14\t2026-03-16\t97.00\tUSD\t\t\t\t\t\t",
            "S-300\t\t\t\t\t\tOrder\t111-1\tPrincipal\t100.00\t03/05/26\tSKU-1",
            "S-300\t\t\t\t\t\tOrder\t111-1\tCommission\t-15.00\t03/05/26\tSKU-1",
            "S-300\t\t\t\t\t\tRefund\t111-1\tCommission\t12.00\t03/09/26\tSKU-1");
        // The header-only row's total of 97.00 is 100.00 of principal, less 15.00 commission, plus
        // the 12.00 returned. Posted dates are month first with a two-digit year.
        var id = await mediator.Send(new ImportSettlementCommand(accountId, new MemoryStream(Encoding.UTF8.GetBytes(report)), "report.txt"));
        var lines = (await mediator.Send(new GetSettlementDetailQuery(id))).Lines;
        var sales = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Product Sales", Type = CategoryType.Income }));
        var fees = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Selling Fees", Type = CategoryType.Expense }));
        await mediator.Send(new BulkApplyFeeMappingCommand([lines.Single(l => l.AmountDescription == "Principal").Id], sales, SettlementLineCategory.Sales));
        // Both commission lines, the charge and the refund, are mapped to the same fee category,
        // so their amounts are netted together.
        await mediator.Send(new BulkApplyFeeMappingCommand(lines.Where(l => l.AmountDescription == "Commission").Select(l => l.Id).ToList(), fees, SettlementLineCategory.Fee));

        var sku = Assert.Single((await mediator.Send(new GetSkuProfitabilityQuery { PeriodStart = new DateOnly(2026, 3, 1), PeriodEnd = new DateOnly(2026, 3, 31) })).Products);
        var product = Assert.Single((await mediator.Send(new GetProductProfitabilityReportQuery(new DateOnly(2026, 3, 1), new DateOnly(2026, 3, 31)))).Products);

        // Fees are 15.00 less 12.00, so 3.00, and net profit is 100.00 of sales less those 3.00,
        // so 97.00.
        Assert.Equal((3.00m, 97.00m), (sku.Fees, sku.NetProfit));
        // The product report must file the whole 3.00 as referral fees, which are also all of its
        // fees.
        Assert.Equal((3.00m, 3.00m), (product.ReferralFees, product.TotalFees));
    }
}
