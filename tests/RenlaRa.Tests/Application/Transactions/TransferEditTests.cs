/*
 * Drives transfer edits through the mediator on a fresh SQLite company file and reads balances and
 * links back afterwards. One test gives a manual transfer a category and checks that the other
 * account's leg stops counting. The other links two separate transactions as a transfer pair and
 * checks that an unknown pair id is refused.
 */
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Transactions;

public class TransferEditTests
{
    [Fact]
    public async Task Giving_a_manual_transfer_a_category_takes_its_other_leg_out_of_the_other_accounts_balance()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningBalance = 1000m, OpeningDate = new DateOnly(2025, 1, 1),
        }));
        var savings = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Savings", Type = AccountType.Savings, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningBalance = 0m, OpeningDate = new DateOnly(2025, 1, 1),
        }));
        // Because TransferAccountId is given, the command creates the matching leg in savings:
        // -250 here becomes +250 there, as the next assertion shows.
        var transfer = await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = checking, Date = new DateOnly(2025, 3, 5), Amount = -250m, Payee = "Savings", TransferAccountId = savings,
        }));
        Assert.Equal(250m, (await mediator.Send(new GetAccountByIdQuery(savings)))!.CurrentBalance);
        var groceries = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Groceries", Type = CategoryType.Expense }));

        // Only the category is set in this update request.
        await mediator.Send(new UpdateTransactionCommand(transfer, new UpdateTransactionRequest { CategoryId = groceries }));

        // Checking stays at 1000 - 250 = 750 because its own row remains, while savings falls from
        // 250 back to its opening 0 because its leg no longer counts.
        Assert.Equal(750m, (await mediator.Send(new GetAccountByIdQuery(checking)))!.CurrentBalance);
        Assert.Equal(0m, (await mediator.Send(new GetAccountByIdQuery(savings)))!.CurrentBalance);
    }

    [Fact]
    public async Task Linking_a_transaction_to_a_given_pair_links_both_legs_and_refuses_a_missing_pair()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningDate = new DateOnly(2025, 1, 1),
        }));
        var savings = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Savings", Type = AccountType.Savings, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningDate = new DateOnly(2025, 1, 1),
        }));
        // AutoCategorize is off, so both rows stay uncategorized.
        var withdrawal = await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = checking, Date = new DateOnly(2025, 3, 5), Amount = -250m, Payee = "Online transfer", AutoCategorize = false,
        }));
        var deposit = await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = savings, Date = new DateOnly(2025, 3, 5), Amount = 250m, Payee = "Online transfer", AutoCategorize = false,
        }));

        // A pair id that matches no transaction raises NotFoundException.
        await Assert.ThrowsAsync<NotFoundException>(() => mediator.Send(
            new UpdateTransactionCommand(withdrawal, new UpdateTransactionRequest { TransferPairId = Guid.NewGuid() })));
        // Linking is requested on the withdrawal only.
        await mediator.Send(new UpdateTransactionCommand(withdrawal, new UpdateTransactionRequest { TransferPairId = deposit }));

        // The repository is read in a new scope, so the pair ids come from the saved rows, and
        // each leg must point at the other.
        using var scope = file.Services.CreateScope();
        var transactions = scope.ServiceProvider.GetRequiredService<ITransactionRepository>();
        Assert.Equal((deposit, withdrawal), (
            (await transactions.GetByIdAsync(new TransactionId(withdrawal)))!.TransferPairId?.Value,
            (await transactions.GetByIdAsync(new TransactionId(deposit)))!.TransferPairId?.Value));
    }
}
