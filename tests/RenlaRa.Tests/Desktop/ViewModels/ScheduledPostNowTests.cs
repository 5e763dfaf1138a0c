/*
 * Checks that posting a schedule now, from the Scheduled screen or from the dashboard's upcoming
 * card, posts only that schedule's transaction, dated on its due date. GymAndRentAsync builds a
 * fresh company file with one checking account and two monthly schedules. Each test loads a view
 * model over that file and asks Rent to post now. It polls until the view reflects that Rent has
 * moved on, then checks the stored transactions with AssertOnlyRentPostedAsync.
 */
using MediatR;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.ViewModels.Dashboard.Widgets;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

/// <summary>Post now on the Scheduled screen and on the dashboard's upcoming card, with Gym due today and Rent in five days.</summary>
public class ScheduledPostNowTests
{
    /// <summary>
    /// Captured once when the class is first used, so schedule start dates and expected dates share
    /// one value of today.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// The caller owns the returned file and disposes it with await using.
    /// </summary>
    private static async Task<SqliteCompanyFile> GymAndRentAsync()
    {
        var file = await SqliteCompanyFile.CreateAsync();
        var account = await file.Mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking,
            FinancialClass = AccountType.Checking.GetDefaultFinancialClass(), InstitutionName = "First Bank"
        }));
        // Gym starts today and Rent five days out, both monthly, so Rent is not yet due when it is
        // posted.
        foreach (var (payee, amount, start) in new[] { ("Gym", -40m, Today), ("Rent", -1200m, Today.AddDays(5)) })
            await file.Mediator.Send(new CreateScheduledTransactionCommand(new CreateScheduledTransactionRequest
            {
                AccountId = account, Payee = payee, Amount = amount, Frequency = ScheduleFrequency.Monthly, StartDate = start
            }));
        return file;
    }

    // Rent is posted on its due date; Gym, due today, is left for its own post.
    private static async Task AssertOnlyRentPostedAsync(IMediator mediator)
    {
        // Single fails if Gym was also posted, or if Rent was posted twice.
        var posted = Assert.Single((await mediator.Send(new SearchTransactionsQuery())).Items);
        // The tuple compares payee, amount and date in one assertion. The date must be Rent's due
        // date, today + 5, not the day it was posted.
        Assert.Equal(("Rent", -1200m, Today.AddDays(5)), (posted.PayeeDisplayName, posted.Amount, posted.Date));
    }

    [Fact]
    public async Task Post_now_posts_the_chosen_schedule_even_before_it_is_due_and_no_other()
    {
        await using var file = await GymAndRentAsync();
        var schedules = new ScheduledTransactionsViewModel(file.Mediator);
        await schedules.LoadSchedulesCommand.ExecuteAsync(null);

        schedules.Schedules.Single(s => s.Payee == "Rent").RequestPostNow();

        // Polls up to 100 × 25 ms (about 2.5 s) for Rent's next due date to move off its first
        // date, which signals that the post has been handled.
        for (var i = 0; i < 100 && schedules.Schedules.Single(s => s.Payee == "Rent").NextDueDate == Today.AddDays(5); i++)
            await Task.Delay(25);
        await AssertOnlyRentPostedAsync(file.Mediator);
        // After the post, the next due date is one month after the first: today + 5 days + 1
        // month.
        Assert.Equal(Today.AddDays(5).AddMonths(1), schedules.Schedules.Single(s => s.Payee == "Rent").NextDueDate);
    }

    [Fact]
    public async Task Post_now_on_a_dashboard_row_posts_that_schedule_even_before_it_is_due_and_no_other()
    {
        await using var file = await GymAndRentAsync();
        var widget = new UpcomingScheduledWidgetViewModel(file.Mediator);
        await widget.LoadAsync();

        // Single also requires Rent to be on the card after loading, though it is not yet due.
        widget.UpcomingSchedules.Single(s => s.Payee == "Rent").RequestPostNow();

        // Rent moves on a month, out of the card.
        for (var i = 0; i < 100 && widget.UpcomingSchedules.Any(s => s.Payee == "Rent"); i++)
            await Task.Delay(25);
        await AssertOnlyRentPostedAsync(file.Mediator);
    }
}
