/*
 * Checks that AnnualBudgetViewModel keeps the plan the user picks, and that SelectedYear and the
 * annual view follow the plan shown. It uses three budgets, two for this year and one for last
 * year.
 */
using RenlaRa.Application.Budgets.Commands.CreateBudget;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Desktop.ViewModels.Budgets;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class AnnualBudgetYearTests
{
    [Fact]
    public async Task The_picked_plan_is_kept_and_the_year_follows_the_plan_shown()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var year = DateTime.Today.Year;
        await mediator.Send(new CreateBudgetCommand(new CreateBudgetRequest { Name = "Home", Year = year }));
        var travel = await mediator.Send(new CreateBudgetCommand(new CreateBudgetRequest { Name = "Travel", Year = year }));
        var old = await mediator.Send(new CreateBudgetCommand(new CreateBudgetRequest { Name = "Old", Year = year - 1 }));

        var vm = new AnnualBudgetViewModel(mediator, null!, null!, null!, null!);
        await vm.LoadCommand.ExecuteAsync(null);

        // Last year's plan, then this year's second plan: the second plan stays picked and shown.
        vm.SelectedBudget = vm.Budgets.Single(b => b.Id == old);
        // The annual view loads after the selection changes, so the test waits for it.
        await Until(() => vm.AnnualView?.BudgetId == old);
        vm.SelectedBudget = vm.Budgets.Single(b => b.Id == travel);
        await Until(() => vm.AnnualView?.BudgetId != old);
        Assert.Equal(travel, vm.SelectedBudget?.Id);
        Assert.Equal(travel, vm.AnnualView?.BudgetId);

        // A year with no plan, then a reload: the plan falls back to this year's, and so does the year.
        vm.SelectedYear = year + 1;
        await vm.LoadCommand.ExecuteAsync(null);
        Assert.Equal(year, vm.SelectedBudget?.Year);
        Assert.Equal(year, vm.SelectedYear);
        Assert.Equal(year, vm.AnnualView?.Year);
    }

    /// <summary>
    /// Polls up to 200 times at 25 ms, about five seconds, then asserts once more so that a timeout
    /// fails the test.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done());
    }
}
