/*
 * Loads five list screens against an empty SQLite company file. Each screen must raise a
 * ShowEmptyState change during loading whose value, read at that moment, is true. The names of
 * screens that never do are gathered, and the list must end up empty.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Bills;
using RenlaRa.Desktop.ViewModels.Customers;
using RenlaRa.Desktop.ViewModels.Mileage;
using RenlaRa.Desktop.ViewModels.Scheduled;
using RenlaRa.Desktop.ViewModels.Vendors;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class EmptyStateTests
{
    [Fact]
    public async Task An_empty_list_announces_its_empty_state_once_loading_ends()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var m = file.Mediator;
        var bills = new BillRemindersViewModel(m);
        var customers = new CustomersViewModel(m);
        var vendors = new VendorsViewModel(m);
        var schedules = new ScheduledTransactionsViewModel(m);
        var vehicles = new VehicleManagementViewModel(m);

        var silent = new List<string>();
        await Check(bills, bills.LoadBillsCommand, () => bills.ShowEmptyState, silent);
        await Check(customers, customers.LoadCustomersCommand, () => customers.ShowEmptyState, silent);
        await Check(vendors, vendors.LoadVendorsCommand, () => vendors.ShowEmptyState, silent);
        await Check(schedules, schedules.LoadSchedulesCommand, () => schedules.ShowEmptyState, silent);
        await Check(vehicles, vehicles.LoadVehiclesCommand, () => vehicles.ShowEmptyState, silent);
        Assert.Empty(silent);
    }

    // A bound view sees only the value at the last ShowEmptyState notification.
    private static async Task Check(ViewModelBase vm, IAsyncRelayCommand load, Func<bool> showEmptyState, List<string> silent)
    {
        bool? announced = null;
        PropertyChangedEventHandler handler = (_, e) =>
        {
            // The value is read when the event fires, and a later notification overwrites an
            // earlier one.
            if (e.PropertyName == "ShowEmptyState") announced = showEmptyState();
        };
        vm.PropertyChanged += handler;
        await load.ExecuteAsync(null);
        // Unsubscribes so that changes after loading do not touch announced.
        vm.PropertyChanged -= handler;
        // No notification at all (null) and a last notification of false both count as silent.
        if (announced != true) silent.Add(vm.GetType().Name);
    }
}
