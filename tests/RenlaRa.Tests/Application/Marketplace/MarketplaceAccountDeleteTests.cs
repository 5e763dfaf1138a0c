/*
 * Checks on a real SQLite company file that deleting one of two Amazon marketplace accounts leaves
 * the user's fee mapping rules in place. This covers both a rule tied to the Amazon platform and a
 * rule with no platform.
 */
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Marketplace.Commands.CreateFeeMapping;
using RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;
using RenlaRa.Application.Marketplace.Commands.DeleteMarketplaceAccount;
using RenlaRa.Application.Marketplace.Queries.GetFeeMappings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Marketplace;

public class MarketplaceAccountDeleteTests
{
    [Fact]
    public async Task Deleting_one_of_two_accounts_on_a_platform_keeps_the_custom_fee_rules()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var us = await mediator.Send(new CreateMarketplaceAccountCommand("Amazon US", MarketplacePlatform.Amazon, "S1", "", "USD", false));
        await mediator.Send(new CreateMarketplaceAccountCommand("Amazon CA", MarketplacePlatform.Amazon, "S2", "", "USD", false));
        var fees = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Selling Fees", Type = CategoryType.Expense }));
        // Exact match on Commission, limited to Amazon.
        await mediator.Send(new CreateFeeMappingCommand("Commission", fees, SettlementLineCategory.Fee, FeeMappingMatchType.Exact, MarketplacePlatform.Amazon));
        // Matches any description containing Storage and names no platform.
        await mediator.Send(new CreateFeeMappingCommand("Storage", fees, SettlementLineCategory.Fee, FeeMappingMatchType.Contains));

        await mediator.Send(new DeleteMarketplaceAccountCommand(us));

        // Asked for Amazon's rules, the query must still return both, including the one with no
        // platform.
        var rules = await mediator.Send(new GetFeeMappingsQuery(MarketplacePlatform.Amazon));
        Assert.Contains(rules, r => r.MarketplaceKey == "Commission");
        Assert.Contains(rules, r => r.MarketplaceKey == "Storage");
    }
}
