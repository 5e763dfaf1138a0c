/*
 * Exercises the SimpleFIN adapter against the local bank server and feeds what it returns into the
 * Application's staging and sync commands over in-memory repositories. Two helpers are shared: one
 * builds the access URL with the login embedded, and the other gives a transaction repository that
 * only collects what is added. The tests cover staging one account's downloaded rows as pending,
 * the full sync command run from a saved connection, and the behaviour when the login is wrong.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Banking;
using RenlaRa.Infrastructure.Banking.SimpleFin;
using RenlaRa.Tests.Application.Business;
using RenlaRa.Tests.MarketData;
using Xunit;

namespace RenlaRa.Tests.Banking;

public sealed class SimpleFinSyncTests
{
    /// <summary>
    /// The Lazy starts the server once, on first use, and every test in the class shares its
    /// address.
    /// </summary>
    private static readonly Lazy<Task<string>> Server = new(() => StandInServer.StartAsync("BankServer"));

    /// <summary>The first institution of the stand-in's bank-data.json logs in as demo / demo-pass-1.</summary>
    private static async Task<string> AccessUrlAsync(string password) =>
        (await Server.Value).Replace("://", $"://demo:{password}@") + "/simplefin";

    /// <summary>An in-memory transaction repository that keeps what is staged (nothing exists yet).</summary>
    private static (ITransactionRepository Repository, List<Transaction> Staged) StagingTransactions()
    {
        var (transactions, store) = InMemoryStore.Create<ITransactionRepository>();
        var staged = new List<Transaction>();
        // Every external id reads as new, so no downloaded row is skipped as already imported.
        store.Answers["ExistsWithExternalIdByAccountAsync"] = _ => false;
        // Lookups by account return a copy of what has been added so far, so the command sees its
        // own earlier adds without holding the live list.
        store.Answers["GetByAccountAsync"] = _ => staged.ToList();
        // Each add goes to the staged list, which the tests inspect afterwards.
        store.Answers["AddAsync"] = args => { staged.Add((Transaction)args[0]!); return null; };
        return (transactions, staged);
    }

    /// <summary>
    /// SimpleFIN is resolved from an empty configuration, because the login travels inside the
    /// access URL.
    /// </summary>
    private static ISetupTokenAdapter SimpleFin() =>
        new ServiceCollection()
            .AddLogging()
            .AddBankingInfrastructure(new ConfigurationBuilder().Build())
            .BuildServiceProvider()
            .GetRequiredService<IBankConnectionFactory>()
            .GetSetupTokenAdapter(BankProvider.SimpleFIN);

    [Fact]
    public async Task Sync_StagesTheCheckingTransactions_AsPendingBankTransactions()
    {
        var accessUrl = await AccessUrlAsync("demo-pass-1");
        var adapter = SimpleFin();

        // The Desktop's SimpleFinSyncService: the accounts, then one call for every transaction of
        // the last 90 days, split per account and staged through MediatR.
        var bankChecking = (await adapter.GetAccountsAsync(accessUrl)).Single(a => a.AccountType == "Checking");
        // Rows of other accounts are dropped, and a blank or missing payee becomes "Unknown"
        // before staging.
        var downloaded = (await adapter.GetAllTransactionsAsync(accessUrl, DateTime.UtcNow.AddDays(-90)))
            .Where(t => t.AccountId == bankChecking.ExternalId)
            .Select(t => new StagedTransactionDto(t.ExternalId, t.Date, t.Amount,
                string.IsNullOrWhiteSpace(t.PayeeName) ? "Unknown" : t.PayeeName, t.MerchantName, null, false, t.Memo))
            .ToList();

        // The Data part does not build yet: the repositories are in-memory stand-ins.
        var checking = Account.CreateChecking("Everyday Checking", Money.USD(0), new DateOnly(2025, 1, 1));
        // The local checking account is stored so the staging command can find it by the id passed
        // below.
        var (accounts, _) = InMemoryStore.Create<IAccountRepository>();
        await accounts.AddAsync(checking);
        var (transactions, staged) = StagingTransactions();
        var services = new ServiceCollection().AddLogging().AddApplication();
        services.AddSingleton(accounts);
        services.AddSingleton(transactions);
        services.AddSingleton(InMemoryStore.Create<ILinkedBankAccountRepository>().Repository);
        services.AddSingleton(InMemoryStore.Create<IInvoicePaymentRepository>().Repository);
        services.AddSingleton<IUnitOfWork, CountingUnitOfWork>();
        var mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();

        // The first argument is a fresh connection id, and the bank's reported balance is sent
        // along with the rows.
        var result = await mediator.Send(new StagePendingTransactionsCommand(
            Guid.NewGuid(), checking.Id.Value, downloaded, BankReportedBalance: bankChecking.Balance));

        Assert.True(result.Success, result.ErrorMessage);
        // The eight rows txn-1001 to txn-1008 are compared in sorted order.
        Assert.Equal(8, result.StagedCount);
        Assert.Equal(Enumerable.Range(1001, 8).Select(n => $"txn-{n}"), staged.Select(t => t.ExternalTransactionId).Order());
        Assert.All(staged, t => Assert.Equal(TransactionStatus.Pending, t.Status));
        Assert.All(staged, t => Assert.Equal("BankSync", t.ImportSource));
        var payroll = staged.Single(t => t.ExternalTransactionId == "txn-1004");
        Assert.Equal(2150.00m, payroll.Amount.Amount);
        Assert.Equal("Acme Corp", payroll.PayeeOriginalName);
        Assert.Equal(DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-5)), payroll.Date);
    }

    [Fact]
    public async Task SyncCommand_StagesARowWithNoPayee_AsUnknown()
    {
        // A connection as the bank setup wizard saves it: the access URL and the linked checking
        // account. The stand-in's "CHECK 1042" row (txn-1007) carries no payee.
        var accessUrl = await AccessUrlAsync("demo-pass-1");
        var checking = Account.CreateChecking("Everyday Checking", Money.USD(0), new DateOnly(2025, 1, 1));
        // The connection stores the access URL itself, and since Decrypt passes it through, the
        // sync uses it as given.
        var connection = BankConnection.CreateSimpleFinConnection("Loopback Community Bank", "ins_loopback_1", accessUrl);
        var linked = LinkedBankAccount.CreateFromSimpleFin(connection.Id, "acc-chk-00011234", "Everyday Checking", "Checking");
        // Linking the external account to the local checking account tells the sync where to stage
        // that account's rows.
        linked.LinkToAccount(checking.Id);
        connection.AddLinkedAccount(linked);

        var (accounts, _) = InMemoryStore.Create<IAccountRepository>();
        await accounts.AddAsync(checking);
        var (transactions, staged) = StagingTransactions();
        var (connections, connectionStore) = InMemoryStore.Create<IBankConnectionRepository>();
        // Every connection lookup returns this one connection together with its linked account.
        connectionStore.Answers["GetWithLinkedAccountsAsync"] = _ => connection;
        var (tokens, tokenStore) = InMemoryStore.Create<ITokenEncryptionService>();
        tokenStore.Answers["Decrypt"] = args => args[0];
        // Here the banking infrastructure is registered as well, because the sync command fetches
        // the rows itself.
        var services = new ServiceCollection().AddLogging().AddApplication()
            .AddBankingInfrastructure(new ConfigurationBuilder().Build());
        services.AddSingleton(accounts);
        services.AddSingleton(transactions);
        services.AddSingleton(connections);
        services.AddSingleton(tokens);
        services.AddSingleton(InMemoryStore.Create<ILinkedBankAccountRepository>().Repository);
        services.AddSingleton(InMemoryStore.Create<IInvoicePaymentRepository>().Repository);
        services.AddSingleton<IUnitOfWork, CountingUnitOfWork>();
        var mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();

        var result = await mediator.Send(new SyncBankTransactionsCommand(connection.Id.Value));

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(8, staged.Count);
        // txn-1007 has no payee, and the sync command puts "Unknown" in its place, as the staging
        // test does by hand.
        Assert.Equal("Unknown", staged.Single(t => t.ExternalTransactionId == "txn-1007").PayeeOriginalName);
    }

    [Fact]
    public async Task RevokedAccessUrl_AccountsAskForReconnect_TransactionsComeBackEmpty()
    {
        // The password is wrong, so the server refuses the login.
        var accessUrl = await AccessUrlAsync("wrong-password");
        var adapter = SimpleFin();

        // Fetching accounts throws the authentication exception, which is what asks for a
        // reconnect, while fetching transactions gives back an empty list instead of throwing.
        await Assert.ThrowsAsync<SimpleFinAuthenticationException>(() => adapter.GetAccountsAsync(accessUrl));
        Assert.Empty(await adapter.GetAllTransactionsAsync(accessUrl));
    }
}
