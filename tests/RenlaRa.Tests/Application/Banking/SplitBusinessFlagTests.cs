/*
 * Checks that splits saved through UpdateTransactionSplitsCommand keep each line's business flag.
 * A SQLite company file provides the MediatR pipeline and the repositories. An account, two
 * expense categories and a -100 purchase are created through commands, the purchase is split
 * 60/40, and it is then reloaded with its splits from ITransactionRepository.
 */
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Banking;

public class SplitBusinessFlagTests
{
    [Fact]
    public async Task Splits_saved_from_the_split_editor_keep_their_business_mark()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningDate = new DateOnly(2025, 1, 1),
        }));
        var supplies = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Office Supplies", Type = CategoryType.Expense }));
        var groceries = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Groceries", Type = CategoryType.Expense }));
        // AutoCategorize is false, so no categorization runs on the purchase before it is split.
        var purchase = await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = checking, Date = new DateOnly(2025, 3, 5), Amount = -100m, Payee = "Warehouse Club", AutoCategorize = false,
        }));

        // The split amounts are given as positive 60 and 40, which add up to the purchase's 100.
        var result = await mediator.Send(new UpdateTransactionSplitsCommand
        {
            TransactionId = purchase,
            Splits = [
                new SplitItem { CategoryId = supplies, Amount = 60m, IsBusiness = true },
                new SplitItem { CategoryId = groceries, Amount = 40m, IsBusiness = false }
            ]
        });

        Assert.True(result.Success, result.Error);
        using var scope = file.Services.CreateScope();
        var saved = await scope.ServiceProvider.GetRequiredService<ITransactionRepository>().GetByIdWithSplitsAsync(new TransactionId(purchase));
        // Stored splits carry the purchase's sign, -60 and -40. IsBusiness true and false become
        // BusinessType.Business and BusinessType.Personal, and ordering by DisplayOrder matches
        // the order the splits were sent.
        Assert.Equal([(-60m, BusinessType.Business), (-40m, BusinessType.Personal)],
            saved!.Splits.OrderBy(s => s.DisplayOrder).Select(s => (s.Amount.Amount, s.BusinessType)));
    }
}
