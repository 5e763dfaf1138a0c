namespace RenlaRa.Desktop.ViewModels.Scheduled;

/// <summary>
/// Which schedules the list shows: all of them, only active ones or only paused ones.
/// </summary>
public enum ScheduledTransactionFilter
{
    All,
    Active,
    Paused
}

/// <summary>
/// Order of the schedule list, in the order of ScheduledTransactionsViewModel.SortOptions.
/// </summary>
public enum ScheduledTransactionSort
{
    NextDueDate,
    Payee,
    Amount
}
