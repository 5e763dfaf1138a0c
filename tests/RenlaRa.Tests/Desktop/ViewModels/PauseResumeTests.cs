/*
 * Checks that the pause toggle on the bills screen and on the scheduled-transactions screen works
 * both ways on the selected item. Each test stores one item through the mediator of a fresh SQLite
 * company file, loads it into the screen's view model and selects it. It then runs the toggle
 * command twice. After each run, Until polls the stored IsActive flag until it flips. The schedule
 * test loads under the Active filter, so the second toggle acts on an item that was paused while
 * that filter was set.
 */
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Billing.Commands.CreateBillReminder;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Billing.Queries.GetBillReminders;
using RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Scheduling.Queries.GetScheduledTransactions;
using RenlaRa.Desktop.ViewModels.Bills;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class PauseResumeTests
{
    [Fact]
    public async Task A_bill_paused_from_the_detail_panel_can_be_resumed_from_it()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        await mediator.Send(new CreateBillReminderCommand(new CreateBillReminderRequest
        {
            Payee = "Power Co", EstimatedAmount = 80m, Frequency = ScheduleFrequency.Monthly,
            NextDueDate = DateOnly.FromDateTime(DateTime.Today.AddDays(10))
        }));
        var bills = new BillRemindersViewModel(mediator);
        await bills.LoadBillsCommand.ExecuteAsync(null);
        // The toggle command works on the selected bill, so the single loaded row is selected
        // first.
        bills.Bills[0].Select();

        // Reads the stored state rather than the view model's. Inactive reminders are included so
        // the paused one is still returned. Single fails unless exactly one reminder comes back.
        async Task<bool> Active() => (await mediator.Send(new GetBillRemindersQuery(IncludeInactive: true))).Single().IsActive;
        await bills.TogglePauseSelectedBillCommand.ExecuteAsync(null);
        // The flip is polled rather than asserted once, which leaves time for any work the command
        // leaves running after ExecuteAsync returns.
        await Until(async () => !await Active());
        await bills.TogglePauseSelectedBillCommand.ExecuteAsync(null);
        await Until(Active);
    }

    [Fact]
    public async Task A_schedule_paused_under_the_active_filter_can_be_resumed_from_the_detail_panel()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var account = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking,
            FinancialClass = AccountType.Checking.GetDefaultFinancialClass(), InstitutionName = "First Bank"
        }));
        await mediator.Send(new CreateScheduledTransactionCommand(new CreateScheduledTransactionRequest
        {
            AccountId = account, Payee = "Rent", Amount = -1200m, Frequency = ScheduleFrequency.Monthly,
            StartDate = DateOnly.FromDateTime(DateTime.Today.AddDays(5)), DayOfMonth = 1, DaysInAdvance = 3
        }));
        // The Active filter is set in the initializer, before the first load.
        var schedules = new ScheduledTransactionsViewModel(mediator) { Filter = ScheduledTransactionFilter.Active };
        await schedules.LoadSchedulesCommand.ExecuteAsync(null);
        schedules.Schedules[0].Select();

        // This query takes no filter arguments. Single needs it to return the paused schedule too,
        // as the only result.
        async Task<bool> Active() => (await mediator.Send(new GetScheduledTransactionsQuery())).Single().IsActive;
        await schedules.TogglePauseSelectedScheduleCommand.ExecuteAsync(null);
        await Until(async () => !await Active());
        await schedules.TogglePauseSelectedScheduleCommand.ExecuteAsync(null);
        await Until(Active);
    }

    /// <summary>
    /// Evaluates the check up to 100 times, 25 ms apart (about 2.5 s), and stops at the first true.
    /// It then asserts one final evaluation, so a condition that never holds fails the test.
    /// </summary>
    private static async Task Until(Func<Task<bool>> done)
    {
        for (var i = 0; i < 100 && !await done(); i++)
            await Task.Delay(25);
        Assert.True(await done());
    }
}
