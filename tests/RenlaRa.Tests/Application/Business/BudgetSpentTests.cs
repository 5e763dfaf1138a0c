/*
 * Checks budget spending and the annual view through the Application's MediatR handlers.
 * BudgetServicesAsync opens one SQLite in-memory connection and creates the schema. It registers
 * in-memory budget and category repositories next to a RenlaRaDbContext over that connection, so
 * the transactions a test saves through its own context are what BudgetCalculationService reads.
 * GroceriesBudgetAsync adds one categorized expense on top, and the tests then create a budget,
 * add a category amount, and query the status or the annual view.
 */
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Budgets.Commands.AddBudgetCategory;
using RenlaRa.Application.Budgets.Commands.CreateBudget;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Budgets.Queries.GetAnnualBudgetView;
using RenlaRa.Application.Budgets.Queries.GetBudgetStatus;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Budgeting;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Services;
using Xunit;

namespace RenlaRa.Tests.Application.Business;

public class BudgetSpentTests
{
    [Fact]
    public async Task Budget_spent_sums_the_months_live_expenses_of_its_category()
    {
        var (provider, options, categories) = await BudgetServicesAsync();
        // The discard keeps the provider alive until the test ends and then disposes it.
        await using var _ = provider;
        var mediator = provider.GetRequiredService<IMediator>();

        var groceries = Category.CreateRoot("Groceries", CategoryType.Expense);
        var dining = Category.CreateRoot("Dining", CategoryType.Expense);
        await categories.AddAsync(groceries);
        await categories.AddAsync(dining);
        var account = Account.CreateChecking("Checking", Money.USD(0), new DateOnly(2025, 1, 1));

        // Each spend is created for the same account and categorized at once, but it still has to
        // be saved through a context.
        Transaction Spend(CategoryId category, DateOnly date, decimal amount)
        {
            var transaction = Transaction.Create(account.Id, date, Money.USD(amount), "Store");
            transaction.Categorize(category);
            return transaction;
        }

        var cleared = Spend(groceries.Id, new DateOnly(2025, 3, 12), -60.25m);
        // One March expense is cleared and a larger one voided, so both the cleared and the voided
        // status are present in the data.
        cleared.Clear();
        var voided = Spend(groceries.Id, new DateOnly(2025, 3, 20), -500m);
        voided.Void();
        // The seed context writes to the shared open connection and is disposed before any handler
        // runs, so the handlers read committed rows.
        await using (var db = new RenlaRaDbContext(options))
        {
            db.Accounts.Add(account);
            db.Categories.AddRange(groceries, dining);
            // March groceries are -40 pending, -60.25 cleared, -500 voided and a +15 refund; an
            // April grocery and a March dining expense lie outside the query.
            db.Transactions.AddRange(
                Spend(groceries.Id, new DateOnly(2025, 3, 3), -40m),
                cleared,
                voided,
                Spend(groceries.Id, new DateOnly(2025, 3, 15), 15m),
                Spend(groceries.Id, new DateOnly(2025, 4, 1), -70m),
                Spend(dining.Id, new DateOnly(2025, 3, 5), -25m));
            await db.SaveChangesAsync();
        }

        var budgetId = await mediator.Send(new CreateBudgetCommand(new CreateBudgetRequest { Name = "Household", Year = 2025 }));
        await mediator.Send(new AddBudgetCategoryCommand(new AddBudgetCategoryRequest
        {
            BudgetId = budgetId,
            CategoryId = groceries.Id.Value,
            CategoryName = "Groceries",
            Amount = 400m
        }));
        // Year 2025, month 3 selects March only.
        var status = await mediator.Send(new GetBudgetStatusQuery(budgetId, 2025, 3));

        // March's pending 40 and cleared 60.25 count; the void, the refund, April and Dining do not.
        Assert.NotNull(status);
        Assert.Equal(100.25m, status.TotalSpent);
        Assert.Equal(400m, status.TotalBudget);
    }

    [Fact]
    public async Task A_category_with_its_own_alert_threshold_is_approaching_only_past_that_threshold()
    {
        // A single -340 grocery expense on March 10.
        var (mediator, groceries, provider) = await GroceriesBudgetAsync(new DateOnly(2025, 3, 10), -340m);
        await using var _ = provider;

        var budgetId = await mediator.Send(new CreateBudgetCommand(new CreateBudgetRequest { Name = "Household", Year = 2025 }));
        await mediator.Send(new AddBudgetCategoryCommand(new AddBudgetCategoryRequest
        {
            BudgetId = budgetId,
            CategoryId = groceries.Id.Value,
            CategoryName = "Groceries",
            Amount = 400m,
            AlertThresholdPercent = 90
        }));
        var status = await mediator.Send(new GetBudgetStatusQuery(budgetId, 2025, 3));

        // 85% spent is under the category's own 90% threshold; the default 80% does not apply.
        Assert.NotNull(status);
        Assert.Equal(340m, status.TotalSpent);
        Assert.Empty(status.ApproachingLimit);
    }

    [Fact]
    public async Task Every_month_of_next_years_budget_is_future_and_shows_no_actuals()
    {
        // Taken from the current date, so every month of the budget year is after today whenever
        // the test runs.
        var nextYear = DateTime.Today.Year + 1;
        // The -50 expense on January 20 of that year is saved, yet it must not appear as an
        // actual.
        var (mediator, groceries, provider) = await GroceriesBudgetAsync(new DateOnly(nextYear, 1, 20), -50m);
        await using var _ = provider;

        var budgetId = await mediator.Send(new CreateBudgetCommand(new CreateBudgetRequest { Name = "Household", Year = nextYear }));
        await mediator.Send(new AddBudgetCategoryCommand(new AddBudgetCategoryRequest
        {
            BudgetId = budgetId,
            CategoryId = groceries.Id.Value,
            CategoryName = "Groceries",
            Amount = 400m
        }));
        var view = await mediator.Send(new GetAnnualBudgetViewQuery(budgetId, nextYear));

        Assert.NotNull(view);
        var months = Assert.Single(view.Categories).Months;
        // Checks every month the view returns, whatever their count.
        Assert.All(months, m => Assert.False(m.IsPastMonth));
        Assert.All(months, m => Assert.Equal(BudgetCellStatus.NoData, m.Status));
        // The saved expense is not counted in the grand total either.
        Assert.Equal(0m, view.GrandTotalActual);
    }

    /// <summary>
    /// The Application's budget handlers over in-memory budgets and categories, with one Groceries
    /// expense of <paramref name="amount"/> on <paramref name="date"/> in a SQLite ledger.
    /// </summary>
    private static async Task<(IMediator Mediator, Category Groceries, ServiceProvider Provider)> GroceriesBudgetAsync(
        DateOnly date, decimal amount)
    {
        var (provider, options, categories) = await BudgetServicesAsync();

        var groceries = Category.CreateRoot("Groceries", CategoryType.Expense);
        await categories.AddAsync(groceries);
        var account = Account.CreateChecking("Checking", Money.USD(0), new DateOnly(2025, 1, 1));
        var spend = Transaction.Create(account.Id, date, Money.USD(amount), "Store");
        spend.Categorize(groceries.Id);
        await using (var db = new RenlaRaDbContext(options))
        {
            db.Accounts.Add(account);
            db.Categories.Add(groceries);
            db.Transactions.Add(spend);
            await db.SaveChangesAsync();
        }

        // The provider is returned so that the caller owns its disposal; the mediator is resolved
        // from it.
        return (provider.GetRequiredService<IMediator>(), groceries, provider);
    }

    /// <summary>
    /// The Application's budget handlers over in-memory budgets and categories and a SQLite ledger.
    /// </summary>
    private static async Task<(ServiceProvider Provider, DbContextOptions<RenlaRaDbContext> Options, ICategoryRepository Categories)> BudgetServicesAsync()
    {
        // An in-memory SQLite database lives only while its connection is open, so the connection
        // is opened here and passed to every context, and all of them share one database.
        var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var options = new DbContextOptionsBuilder<RenlaRaDbContext>().UseSqlite(connection).Options;
        await using (var seed = new RenlaRaDbContext(options))
        {
            // EnsureCreated builds the tables from the model once, before any context reads or
            // writes.
            seed.Database.EnsureCreated();
        }

        var services = new ServiceCollection().AddLogging().AddApplication();
        var (budgets, budgetStore) = InMemoryStore.Create<IBudgetRepository>();
        // Name-and-year uniqueness always reports no clash, so CreateBudgetCommand can add
        // "Household" in each test.
        budgetStore.Answers["ExistsByNameAndYearAsync"] = _ => false;
        var (categories, _) = InMemoryStore.Create<ICategoryRepository>();
        services.AddSingleton(budgets);
        services.AddSingleton(categories);
        // Saves are only counted; budgets live in the in-memory store, so there is nothing to
        // flush.
        services.AddSingleton<IUnitOfWork, CountingUnitOfWork>();
        // Each scope gets its own context, all on the same open connection.
        services.AddScoped(_ => new RenlaRaDbContext(options));
        services.AddScoped<IBudgetCalculationService, BudgetCalculationService>();
        return (services.BuildServiceProvider(), options, categories);
    }
}
