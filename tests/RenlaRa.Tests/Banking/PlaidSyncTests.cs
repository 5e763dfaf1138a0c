/*
 * Starts the local bank server, points the Plaid adapter at it through in-memory configuration,
 * exchanges a public token for an access token, and downloads the last 60 days of transactions. It
 * checks which payee a transaction gets when no merchant is given.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Domain.Banking;
using RenlaRa.Infrastructure.Banking;
using RenlaRa.Tests.MarketData;
using Xunit;

namespace RenlaRa.Tests.Banking;

public sealed class PlaidSyncTests
{
    [Fact]
    public async Task Transactions_WithoutAMerchant_KeepTheirOwnNameAsPayee()
    {
        // Plaid pointed at the stand-in with the client id and secret of its README.
        var url = await StandInServer.StartAsync("BankServer");
        var factory = new ServiceCollection()
            .AddLogging()
            .AddBankingInfrastructure(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Banking:Plaid:ClientId"] = "renlara-local",
                ["Banking:Plaid:Secret"] = "renlara-local-secret",
                ["Banking:Plaid:BaseUrl"] = url
            }).Build())
            .BuildServiceProvider()
            .GetRequiredService<IBankConnectionFactory>();
        // The link-flow adapter does the token exchange, and the access token it returns is what
        // the plain adapter needs below.
        var token = await factory.GetLinkFlowAdapter(BankProvider.Plaid)!.ExchangePublicTokenAsync("public-local-demo-1");
        Assert.True(token.Success, token.ErrorMessage);

        var transactions = await factory.GetAdapter(BankProvider.Plaid).GetAllTransactionsAsync(token.AccessToken!, DateTime.Now.AddDays(-60));

        // bank-data.json: a check with no merchant or payee, and a purchase with one.
        Assert.Equal("CHECK 1042", transactions.Single(t => t.ExternalId == "txn-1007").PayeeName);
        // When a merchant is present, the merchant name is used as the payee.
        Assert.Equal("Starbucks", transactions.Single(t => t.ExternalId == "txn-1001").PayeeName);
    }
}
