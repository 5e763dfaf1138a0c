using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class ScheduledPostNowTests
{
    [Fact]
    public async Task Post_now_posts_the_chosen_schedule_even_before_it_is_due_and_no_other()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var account = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking,
            FinancialClass = AccountType.Checking.GetDefaultFinancialClass(), InstitutionName = "First Bank"
        }));
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var (payee, amount, start) in new[] { ("Gym", -40m, today), ("Rent", -1200m, today.AddDays(5)) })
            await mediator.Send(new CreateScheduledTransactionCommand(new CreateScheduledTransactionRequest
            {
                AccountId = account, Payee = payee, Amount = amount, Frequency = ScheduleFrequency.Monthly, StartDate = start
            }));
        var schedules = new ScheduledTransactionsViewModel(mediator);
        await schedules.LoadSchedulesCommand.ExecuteAsync(null);

        schedules.Schedules.Single(s => s.Payee == "Rent").RequestPostNow();

        // Rent is posted on its due date and moves on a month; Gym, due today, is left for its own post.
        for (var i = 0; i < 100 && schedules.Schedules.Single(s => s.Payee == "Rent").NextDueDate == today.AddDays(5); i++)
            await Task.Delay(25);
        var posted = Assert.Single((await mediator.Send(new SearchTransactionsQuery())).Items);
        Assert.Equal(("Rent", -1200m, today.AddDays(5)), (posted.PayeeDisplayName, posted.Amount, posted.Date));
        Assert.Equal(today.AddDays(5).AddMonths(1), schedules.Schedules.Single(s => s.Payee == "Rent").NextDueDate);
    }
}
