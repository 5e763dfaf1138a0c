namespace RenlaRa.Desktop.ViewModels.Bills;

public partial class UpcomingBillsWidgetViewModel
{
    /// <summary>True when at least one bill falls due this week.</summary>
    public bool HasWeekBills => DueThisWeekCount > 0;

    partial void OnDueThisWeekCountChanged(int value) => OnPropertyChanged(nameof(HasWeekBills));
}
