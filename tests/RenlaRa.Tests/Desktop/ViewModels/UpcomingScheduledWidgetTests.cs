/*
 * Checks that loading the upcoming-schedules widget over an empty company file ends with
 * ShowEmptyState true, and that the last change notification for it carried true.
 */
using RenlaRa.Desktop.ViewModels.Dashboard.Widgets;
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
        // LastOrDefault gives false when nothing was raised, so the test also fails if the change
        // was never announced.
        Assert.True(announced.LastOrDefault());
    }
}
