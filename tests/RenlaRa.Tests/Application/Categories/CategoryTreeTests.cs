/*
 * Checks on a real SQLite file that the category handlers keep the tree whole. Deleting a
 * category, or merging it into one of its own descendants, is refused with a ConflictException and
 * leaves every full path as it was. Renaming rebuilds the paths below, and a category's
 * transaction count covers each transaction posted to it. Each test builds the same three-level
 * Expense tree Home, Repairs, Roof and compares colon-joined full paths.
 */
using MediatR;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.Commands.DeleteCategory;
using RenlaRa.Application.Categories.Commands.MergeCategories;
using RenlaRa.Application.Categories.Commands.RenameCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Categories.Queries.GetCategoryById;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Categories;

public class CategoryTreeTests
{
    /// <summary>
    /// Each category is created with the previous one as its parent, so Roof's full path is
    /// Home:Repairs:Roof. Only the top and bottom ids are returned because the tests act on Home
    /// and target or check Roof.
    /// </summary>
    private static async Task<(Guid Home, Guid Roof)> CreateHomeRepairsRoofAsync(IMediator mediator)
    {
        var home = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Home", Type = CategoryType.Expense }));
        var repairs = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Repairs", Type = CategoryType.Expense, ParentId = home }));
        var roof = await mediator.Send(new CreateCategoryCommand(new CreateCategoryRequest { Name = "Roof", Type = CategoryType.Expense, ParentId = repairs }));
        return (home, roof);
    }

    /// <summary>
    /// Full paths in the order the query returns them, so comparing two snapshots also catches a
    /// change of order.
    /// </summary>
    private static async Task<IEnumerable<string>> PathsAsync(IMediator mediator) =>
        (await mediator.Send(new GetAllCategoriesQuery())).Select(c => c.FullPath);

    [Fact]
    public async Task Deleting_a_category_with_its_grandchild_as_replacement_is_refused_and_keeps_the_tree()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var (home, roof) = await CreateHomeRepairsRoofAsync(mediator);
        // Snapshot taken before the refused command so the tree can be compared with it
        // afterwards.
        var before = (await PathsAsync(mediator)).ToList();

        // Roof is a grandchild of Home, so it cannot take Home's place; the handler must throw
        // before it changes anything.
        await Assert.ThrowsAsync<ConflictException>(() => mediator.Send(new DeleteCategoryCommand(home, roof)));

        Assert.Equal(before, await PathsAsync(mediator));
        // Confirms the snapshot really held the three-level tree, so the equality above is not
        // comparing two lists that both lack it.
        Assert.Contains("Home:Repairs:Roof", before);
    }

    // Without the check the merge walks the cycle it makes and never returns.
    [Fact(Timeout = 60000)]
    public async Task Merging_a_category_into_its_grandchild_is_refused_and_keeps_the_tree()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var (home, roof) = await CreateHomeRepairsRoofAsync(mediator);
        var before = (await PathsAsync(mediator)).ToList();

        // Home into its own grandchild Roof; the refusal has to come before any reparenting, or
        // the paths compared below would differ.
        await Assert.ThrowsAsync<ConflictException>(() => mediator.Send(new MergeCategoriesCommand(home, roof)));

        Assert.Equal(before, await PathsAsync(mediator));
        Assert.Contains("Home:Repairs:Roof", before);
    }

    [Fact]
    public async Task Renaming_a_category_keeps_the_grandchild_under_its_own_parent()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var (home, roof) = await CreateHomeRepairsRoofAsync(mediator);

        // Only Home's name changes; Roof's path is derived through Repairs, so it must read
        // House:Repairs:Roof.
        await mediator.Send(new RenameCategoryCommand(home, "House"));

        Assert.Equal("House:Repairs:Roof", (await mediator.Send(new GetCategoryByIdQuery(roof)))!.FullPath);
    }

    [Fact]
    public async Task A_category_by_id_counts_each_of_its_transactions()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var (_, roof) = await CreateHomeRepairsRoofAsync(mediator);
        var checking = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking",
            Type = AccountType.Checking,
            FinancialClass = AccountType.Checking.GetDefaultFinancialClass(),
            InstitutionName = "First Bank",
            OpeningDate = new DateOnly(2025, 1, 1),
            UsageType = UsageType.Personal
        }));
        // Three withdrawals of 400, 250 and 90, all categorised to Roof with auto-categorisation
        // off, so the count must be 3.
        foreach (var amount in new[] { -400m, -250m, -90m })
        {
            await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
            {
                AccountId = checking,
                Date = new DateOnly(2025, 3, 1),
                Amount = amount,
                Payee = "Roofer",
                CategoryId = roof,
                AutoCategorize = false,
                Status = TransactionStatus.Cleared
            }));
        }

        Assert.Equal(3, (await mediator.Send(new GetCategoryByIdQuery(roof)))!.TransactionCount);
    }
}
