/*
 * Sends a create-bank-connection command through the Application's own MediatR setup, with
 * in-memory repositories and a token encryptor that passes tokens through unchanged. It records
 * every account the command creates and checks how the wizard's type labels map onto account
 * types.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Banking;

public sealed class BankConnectionSetupTests
{
    [Fact]
    public async Task CreateConnection_NewAccountsTakeTheTypeOfTheWizardsLabels()
    {
        // The bank setup wizard sends the adapters' display labels as the account type.
        var (accounts, accountStore) = InMemoryStore.Create<IAccountRepository>();
        var created = new Dictionary<string, AccountType>();
        // Each account passed to AddAsync is recorded under its name together with its type.
        accountStore.Answers["AddAsync"] = args => { var a = (Account)args[0]!; created[a.Name] = a.AccountType; return null; };
        var (tokens, tokenStore) = InMemoryStore.Create<ITokenEncryptionService>();
        // Encrypt returns its argument unchanged.
        tokenStore.Answers["Encrypt"] = args => args[0];
        var services = new ServiceCollection().AddLogging().AddApplication();
        services.AddSingleton(accounts);
        services.AddSingleton(tokens);
        services.AddSingleton(InMemoryStore.Create<IBankConnectionRepository>().Repository);
        services.AddSingleton(InMemoryStore.Create<ILinkedBankAccountRepository>().Repository);
        services.AddSingleton<IUnitOfWork, CountingUnitOfWork>();
        var mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();

        var result = await mediator.Send(new CreateBankConnectionCommand(
            AccessToken: "access-local-demo-2",
            InstitutionName: "Loopback Brokerage",
            InstitutionId: "ins_loopback_2",
            AccountMappings:
            [
                new BankAccountMappingDto("acc-cc-1", "Rewards Credit Card", "Credit Card", "credit card", CreateNewAccount: true),
                new BankAccountMappingDto("acc-ira-1", "Roth IRA", "IRA", CreateNewAccount: true)
            ],
            Provider: BankProvider.Plaid));

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(AccountType.CreditCard, created["Rewards Credit Card"]);
        // The label "IRA" maps to TraditionalIRA even though the account's name says Roth, so the
        // type follows the label, not the name.
        Assert.Equal(AccountType.TraditionalIRA, created["Roth IRA"]);
    }
}
