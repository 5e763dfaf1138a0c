namespace RenlaRa.Desktop.ViewModels.Bills;

/// <summary>
/// Which bills the reminders list shows; Active (the default) keeps every active bill.
/// </summary>
public enum BillReminderFilter
{
    Active,
    Overdue,
    DueThisWeek,
    DueThisMonth,
    Inactive
}

/// <summary>
/// Order of the reminders list, in the order of BillRemindersViewModel.SortOptions.
/// </summary>
public enum BillReminderSort
{
    DueDate,
    Payee,
    Amount
}
