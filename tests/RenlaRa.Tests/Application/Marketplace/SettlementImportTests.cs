/*
 * Covers settlement import at two levels. The first test wires AddApplication to InMemoryStore
 * repositories for accounts, settlements and fee mappings, with one exact Commission rule for
 * Amazon that posts to a given account. It checks the stored settlement, its lines, their mapping
 * and the rule's use count. The second test runs on a real SQLite company file, where no line is
 * mapped on import. It checks that the health check reports the unmapped lines until
 * BulkApplyFeeMappingCommand maps them and fills in the settlement's totals.
 */
using System.Text;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Marketplace.Commands.BulkApplyFeeMapping;
using RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;
using RenlaRa.Application.Marketplace.Commands.ImportSettlement;
using RenlaRa.Application.Marketplace.Queries.GetHealthCheck;
using RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Marketplace;

public class SettlementImportTests
{
    [Fact]
    public async Task Settlement_file_is_stored_with_its_lines_and_mapped_by_the_platform_rules()
    {
        var services = new ServiceCollection().AddLogging().AddApplication();
        var (accounts, _) = InMemoryStore.Create<IMarketplaceAccountRepository>();
        var (settlements, settlementStore) = InMemoryStore.Create<ISettlementRepository>();
        var (feeMappings, feeStore) = InMemoryStore.Create<IFeeMappingRepository>();
        // Every external id lookup finds nothing, so S-100 counts as a new settlement.
        settlementStore.Answers["GetByExternalIdAsync"] = _ => null;
        var commissionRule = FeeMapping.CreateUserRule(
            "Commission", CategoryId.New(), SettlementLineCategory.Fee, FeeMappingMatchType.Exact, MarketplacePlatform.Amazon);
        var feeAccountId = AccountId.New();
        // Keeps the rule's category and adds a target account, which the Commission line is
        // expected to carry as its mapped account.
        commissionRule.UpdateTarget(commissionRule.TargetCategoryId, feeAccountId);
        // This rule is the only one the import sees.
        feeStore.Answers["GetOrderedByPriorityAsync"] = _ => new[] { commissionRule };
        services.AddSingleton(accounts).AddSingleton(settlements).AddSingleton(feeMappings);
        // Registered as a singleton so the handlers get a unit of work without the data layer.
        services.AddSingleton<IUnitOfWork, CountingUnitOfWork>();
        using var provider = services.BuildServiceProvider();
        var mediator = provider.GetRequiredService<IMediator>();

        var account = MarketplaceAccount.Create("Amazon US", MarketplacePlatform.Amazon, AccountId.New(), Currency.USD, isMarketplaceFacilitator: false);
        await accounts.AddAsync(account);
        // A V2 flat file: the first row only carries the settlement header, then one order with its commission.
        var file = string.Join("\n",
            "settlement-id\tsettlement-start-date\tsettlement-end-date\tdeposit-date\ttotal-amount\tcurrency\ttransaction-type\torder-id\tamount-description\tamount\tposted-date\tsku",
            "S-100\t2024-03-01\t2024-03-14\t2024-03-16\t85.00\tUSD\t\t\t\t\t\t",
            "S-100\t\t\t\t\t\tOrder\t111-1\tPrincipal\t100.00\t2024-03-05\tSKU-1",
            "S-100\t\t\t\t\t\tOrder\t111-1\tCommission\t-15.00\t2024-03-05\tSKU-1");

        var id = await mediator.Send(new ImportSettlementCommand(account.Id.Value, new MemoryStream(Encoding.UTF8.GetBytes(file)), "report.txt"));

        var settlement = await settlements.GetByIdAsync(SettlementId.From(id));
        Assert.NotNull(settlement);
        Assert.Equal("S-100", settlement.ExternalSettlementId);
        // Net payout is taken from the header row's total-amount, 85.00.
        Assert.Equal(85.00m, settlement.NetPayout.Amount);
        // The header row adds no line; only Principal and Commission are stored.
        Assert.Equal(2, settlement.Lines.Count);
        var commission = Assert.Single(settlement.Lines, l => l.AmountDescription == "Commission");
        Assert.Equal(SettlementLineCategory.Fee, commission.LineCategory);
        Assert.Equal(MappingConfidence.Auto, commission.MappingConfidence);
        // The mapped account is the one set on the rule by UpdateTarget, and the -15.00 commission
        // then counts as 15.00 of total fees.
        Assert.Equal(feeAccountId, commission.MappedAccountId);
        // Totals count the lines the mapping categorised.
        Assert.Equal(15.00m, settlement.TotalFees.Amount);
        // No rule names Principal, so it stays unmapped.
        Assert.Equal(MappingConfidence.Unmapped, settlement.Lines.Single(l => l.AmountDescription == "Principal").MappingConfidence);
        // The rule is counted once, for the single line it matched.
        Assert.Equal(1, commissionRule.TimesApplied);
    }

    [Fact]
    public async Task Health_check_lists_unmapped_lines_and_mapping_them_gives_the_settlement_its_totals()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        // A new company file has none of the categories the default fee rules name, so no line is mapped on import.
        var accountId = await mediator.Send(new CreateMarketplaceAccountCommand("Amazon US", MarketplacePlatform.Amazon, "S1", "", "USD", false));
        // Same shape of file as the first test, under settlement S-200 with 2026 dates.
        var file2 = string.Join("\n",
            "settlement-id\tsettlement-start-date\tsettlement-end-date\tdeposit-date\ttotal-amount\tcurrency\ttransaction-type\torder-id\tamount-description\tamount\tposted-date\tsku",
            "S-200\t2026-03-01\t2026-03-14\t2026-03-16\t85.00\tUSD\t\t\t\t\t\t",
            "S-200\t\t\t\t\t\tOrder\t111-1\tPrincipal\t100.00\t2026-03-05\tSKU-1",
            "S-200\t\t\t\t\t\tOrder\t111-1\tCommission\t-15.00\t2026-03-05\tSKU-1");
        var id = await mediator.Send(new ImportSettlementCommand(accountId, new MemoryStream(Encoding.UTF8.GetBytes(file2)), "report.txt"));

        var health = await mediator.Send(new GetHealthCheckQuery());
        // Both lines count as unmapped, and the Unmapped Fees score's summary must give that
        // count.
        Assert.Equal(2, health.UnmappedFeeCount);
        Assert.Equal("2 unmapped fee(s) awaiting review", health.Result.Scores.Single(s => s.CheckName == "Unmapped Fees").Summary);

        var lines = (await mediator.Send(new GetSettlementDetailQuery(id))).Lines;
        var sales = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Product Sales", Type = CategoryType.Income }));
        var fees = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Selling Fees", Type = CategoryType.Expense }));
        await mediator.Send(new BulkApplyFeeMappingCommand([lines.Single(l => l.AmountDescription == "Principal").Id], sales, SettlementLineCategory.Sales));
        // Principal goes to an income category as sales and Commission to an expense category as a
        // fee, one line per command.
        await mediator.Send(new BulkApplyFeeMappingCommand([lines.Single(l => l.AmountDescription == "Commission").Id], fees, SettlementLineCategory.Fee));

        var settlement = (await mediator.Send(new GetSettlementDetailQuery(id))).Settlement;
        Assert.Equal(100.00m, settlement.GrossSales);
        Assert.Equal(15.00m, settlement.TotalFees);
        // Gross sales of 100.00 less fees of 15.00 match the 85.00 net payout from the header.
        Assert.Equal(85.00m, settlement.NetPayout);
        // With both lines mapped, the health check finds nothing left to review.
        Assert.Equal(0, (await mediator.Send(new GetHealthCheckQuery())).UnmappedFeeCount);
    }
}
