using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.ViewModels.Dashboard.Widgets;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class UpcomingScheduledWidgetTests
{
    [Fact]
    public async Task With_nothing_scheduled_the_empty_state_is_announced_after_loading()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var vm = new UpcomingScheduledWidgetViewModel(file.Mediator);
        var announced = new List<bool>();
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(UpcomingScheduledWidgetViewModel.ShowEmptyState))
                announced.Add(vm.ShowEmptyState);
        };

        await vm.LoadAsync();

        Assert.True(vm.ShowEmptyState);
        Assert.True(announced.LastOrDefault());
    }

    [Fact]
    public async Task Post_now_on_a_row_posts_that_schedule_even_before_it_is_due_and_no_other()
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
        var vm = new UpcomingScheduledWidgetViewModel(mediator);
        await vm.LoadAsync();

        vm.UpcomingSchedules.Single(s => s.Payee == "Rent").RequestPostNow();

        // Rent is posted on its due date and moves on a month, out of the card; Gym, due today, is
        // left for its own post.
        for (var i = 0; i < 100 && vm.UpcomingSchedules.Any(s => s.Payee == "Rent"); i++)
            await Task.Delay(25);
        var posted = Assert.Single((await mediator.Send(new SearchTransactionsQuery())).Items);
        Assert.Equal(("Rent", -1200m, today.AddDays(5)), (posted.PayeeDisplayName, posted.Amount, posted.Date));
    }
}
