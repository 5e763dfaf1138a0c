/*
 * Covers report-screen view models. It checks the spending report's uncategorized row, the stored
 * extra payment used by the loan payoff projection, grouping kept by the grouped grid when field
 * definitions arrive late, and a disposed report ignoring cache invalidation. The data-backed
 * tests build their data through the mediator of a fresh SQLite company file. They call
 * InitializeAsync and then poll the view model's loading flags with Until before asserting. The
 * grid test needs no database and works only through property setters and the ConfigurationChanged
 * event.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetLoanPayoffProjection;
using RenlaRa.Application.Export.Models;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class ReportViewModelTests
{
    [Fact]
    public async Task Uncategorized_spending_row_drills_down_to_its_transactions()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(Account("Checking", AccountType.Checking)));
        // AutoCategorize is off, so the purchase keeps no category and falls into the
        // Uncategorized row.
        await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = checking,
            Date = DateOnly.FromDateTime(DateTime.Today),
            Amount = -42m,
            Payee = "Corner shop",
            AutoCategorize = false,
            Status = TransactionStatus.Cleared
        }));

        var report = new SpendingByCategoryReportViewModel(mediator);
        await report.InitializeAsync();
        // Waits for exactly one row: the single uncategorized purchase.
        await Until(() => !report.IsLoading && report.CategorySpending.Count == 1);
        var row = report.CategorySpending[0];
        Assert.Equal("Uncategorized", row.CategoryName);

        // Both the drill-down and the subcategory breakdown of the row list the shop purchase.
        report.DrillDownToTransactionsCommand.Execute(row);
        // The purchase was stored as −42 but both lists must show it as 42.
        Assert.Equal(42m, Assert.Single(report.DrilldownTransactions).Amount);
        report.SelectCategoryCommand.Execute(row);
        Assert.Equal(42m, Assert.Single(report.SubcategoryBreakdown).Amount);
    }

    [Fact]
    public async Task Loan_projection_is_figured_with_the_stored_extra_payment_it_shows()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        // The loan details, including a stored extra payment of 300, go in as JSON in
        // TypeSpecificDataJson on the create request.
        var loan = await mediator.Send(new CreateAccountCommand(Account("Car loan", AccountType.AutoLoan) with
        {
            TypeSpecificDataJson = JsonSerializer.Serialize(new LoanAccountData
            {
                LoanNumber = "L-1",
                OriginalAmount = 20000m,
                InterestRate = 6m,
                TermMonths = 60,
                ExtraPaymentAmount = 300m
            })
        }));

        var report = new LoanPayoffProjectionReportViewModel(mediator);
        await report.InitializeAsync();
        await Until(() => !report.IsLoading && report.HasData);

        // The expected figures come from running the same projection query directly with an extra
        // payment of 300. The test therefore checks that the report used the stored amount,
        // without fixing any projection numbers.
        var expected = (await mediator.Send(new GetLoanPayoffProjectionQuery(loan, 300m)))!;
        Assert.Equal(300m, report.ExtraPayment);
        Assert.Equal(expected.InterestSaved, report.InterestSaved);
        Assert.Equal(expected.MonthsSaved, report.MonthsSaved);
    }

    [Fact]
    public void Grouped_grid_keeps_its_grouping_when_the_grouping_fields_arrive_after_the_configuration()
    {
        // Only the key matters here: it must match the Payee level of the configuration set below.
        var payee = new ExportFieldDefinition("Payee", "Payee", ExportFieldType.Text, true);
        var grid = new GroupedReportGridViewModel();
        var sent = new List<ExportConfiguration>();
        grid.ConfigurationChanged += (_, configuration) => sent.Add(configuration);

        // The configuration is set before AvailableGroupingFields. At this moment the Payee level
        // has no matching field definition.
        grid.Configuration = new ExportConfiguration
        {
            GroupLevels = [new ExportGroupLevel { FieldKey = "Payee", SortDirection = SortDirection.Descending }]
        };
        // Supplying the fields afterwards must fill the picker's first level with Payee and keep
        // its descending sort.
        grid.AvailableGroupingFields = [payee];

        Assert.Equal(payee, grid.GroupingPicker.GroupLevel1Field);
        Assert.Equal(SortDirection.Descending, grid.GroupingPicker.GroupLevel1Sort);
        // No configuration without the Payee level is handed back to the host.
        Assert.DoesNotContain(sent, c => c.GroupLevels.Count == 0);
    }

    [Fact]
    public async Task A_report_the_navigation_cache_has_dropped_no_longer_reloads_on_invalidation()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        // A real invalidation service with a no-op logger, passed to the report whose reloads it
        // would trigger.
        var cache = new RenlaRa.Desktop.Services.CacheInvalidationService(NullLogger<RenlaRa.Desktop.Services.CacheInvalidationService>.Instance);
        var report = new SpendingByCategoryReportViewModel(file.Mediator, cacheInvalidationService: cache);
        await report.InitializeAsync();
        // Lets the first load finish, so its own IsRefreshing change is not counted below.
        await Until(() => !report.IsRefreshing);
        var reloads = 0;
        // Counts only changes of IsRefreshing to true, each one the start of a reload.
        report.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(report.IsRefreshing) && report.IsRefreshing) reloads++; };

        // Dropping a cached view model disposes it, as its scope does.
        (report as IDisposable)?.Dispose();
        // Invalidating transactions after disposal must start no reload, so the count stays 0.
        cache.InvalidateTransactions("edit");

        Assert.Equal(0, reloads);
    }

    /// <summary>
    /// Shared account request: it uses the type's default financial class, a fixed opening date and
    /// personal usage.
    /// </summary>
    private static CreateAccountRequest Account(string name, AccountType type) => new()
    {
        Name = name,
        Type = type,
        FinancialClass = type.GetDefaultFinancialClass(),
        InstitutionName = "First Bank",
        OpeningDate = new DateOnly(2025, 1, 1),
        UsageType = UsageType.Personal
    };

    /// <summary>
    /// Evaluates the check up to 200 times, 25 ms apart (about 5 s). It then asserts once more, so
    /// a timeout fails with the condition false.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done());
    }
}
