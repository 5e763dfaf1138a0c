/*
 * Checks the pending-transaction transfer flow through MediatR on a SQLite company file. A pending
 * -200 checking row is marked as a transfer to Savings, which gives Savings one pending
 * counterpart. The checking row then reports Savings as its transfer account, and sending that
 * same account back must keep the counterpart with its original Id.
 */
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Banking;

public class TransferPairTests
{
    [Fact]
    public async Task A_transfer_lists_its_other_account_and_saving_it_again_keeps_its_counterpart()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(Account("Checking", AccountType.Checking)));
        var savings = await mediator.Send(new CreateAccountCommand(Account("Savings", AccountType.Savings)));
        // Status is Pending because GetPendingTransactionsQuery is what lists both the row and its
        // counterpart.
        var moved = await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = checking,
            Date = new DateOnly(2025, 3, 3),
            Amount = -200m,
            Payee = "Online transfer",
            AutoCategorize = false,
            Status = TransactionStatus.Pending
        }));

        // The Banking Center marks the row as a transfer to Savings; a counterpart is made there.
        Assert.True(await mediator.Send(new UpdatePendingTransactionCategoryCommand(moved, null, true, savings)));
        // Assert.Single requires exactly one pending row in Savings after the transfer is set.
        var counterpart = Assert.Single(await mediator.Send(new GetPendingTransactionsQuery(savings)));

        // The row lists Savings as its transfer account, and the editor saves it back unchanged.
        var row = Assert.Single(await mediator.Send(new GetPendingTransactionsQuery(checking)));
        Assert.Equal(savings, row.TransferAccountId);
        // The named arguments repeat the row's own values, as an editor would when saving with no
        // changes.
        Assert.True(await mediator.Send(new UpdatePendingTransactionCategoryCommand(
            row.Id, null, IsTransfer: true, TransferAccountId: row.TransferAccountId)));

        var kept = Assert.Single(await mediator.Send(new GetPendingTransactionsQuery(savings)));
        // The same Id shows that the counterpart was kept, and Single above shows that no second
        // one was added.
        Assert.Equal(counterpart.Id, kept.Id);
    }

    /// <summary>
    /// Both accounts share every field except name and type.
    /// </summary>
    private static CreateAccountRequest Account(string name, AccountType type) => new()
    {
        Name = name,
        Type = type,
        FinancialClass = FinancialClass.Asset,
        InstitutionName = "Loopback Community Bank",
        OpeningDate = new DateOnly(2025, 1, 1),
        UsageType = UsageType.Personal
    };
}
