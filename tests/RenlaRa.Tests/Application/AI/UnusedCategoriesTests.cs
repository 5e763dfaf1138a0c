/*
 * Checks that GetUnusedCategoriesAfterRunQueryHandler leaves out categories whose path falls under
 * an excluded prefix. Two in-memory repositories feed the handler: the category store answers the
 * hierarchy and transaction checks, and the recategorization store returns the run's snapshots.
 */
using RenlaRa.Application.AI.Queries.GetUnusedCategoriesAfterRun;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.AI;

public class UnusedCategoriesTests
{
    [Fact]
    public async Task A_category_under_an_excluded_prefix_is_not_offered_for_cleanup()
    {
        var (categories, categoryStore) = InMemoryStore.Create<ICategoryRepository>();
        var (recategorizations, recatStore) = InMemoryStore.Create<IRecategorizationRepository>();

        var year = Category.CreateRoot("1999", CategoryType.Expense);
        var food = Category.CreateChild("Food", year.Id, CategoryType.Expense);
        var oldStuff = Category.CreateRoot("Old Stuff", CategoryType.Expense);
        var groceries = Category.CreateRoot("Groceries", CategoryType.Expense);
        foreach (var c in new[] { year, food, oldStuff, groceries })
            await categories.AddAsync(c);

        // The repository's hierarchy carries full paths; a category loaded alone has only its name.
        categoryStore.Answers["GetHierarchyAsync"] = _ =>
        {
            // Only Food gets a full path, computed from its parent's name "1999", and only when
            // the hierarchy is requested.
            food.ComputeFullPath(year.Name);
            return new[] { year, food, oldStuff, groceries };
        };
        // Groceries, the target of both moves, is the only category reported as still having
        // transactions.
        categoryStore.Answers["HasTransactionsAsync"] = args => (CategoryId)args[0]! == groceries.Id;

        var run = RecategorizationRun.Create("Historical", 2, 2);
        RecategorizationSnapshot Moved(Category from) => RecategorizationSnapshot.Create(
            run.Id, TransactionId.New(), from.Id, CategorySource.Manual, null, null, false, null,
            groceries.Id, "Historical", 0.95m, null, false);
        // Food and Old Stuff were both moved away; Food sits under "1999", which the query
        // excludes, so Old Stuff is the only one left.
        var snapshots = new[] { Moved(food), Moved(oldStuff) };
        recatStore.Answers["GetSnapshotsByRunAsync"] = _ => snapshots;

        var handler = new GetUnusedCategoriesAfterRunQueryHandler(recategorizations, categories);
        var unused = await handler.Handle(
            new GetUnusedCategoriesAfterRunQuery(run.Id.Value, new HashSet<string>(["1999"])), CancellationToken.None);

        Assert.Equal(["Old Stuff"], unused.Select(u => u.Name));
    }
}
