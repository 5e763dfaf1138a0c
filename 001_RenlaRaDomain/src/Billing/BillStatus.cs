namespace RenlaRa.Domain.Billing;

// Taken out of BillReminder.2.cs, which is not built (it holds another BillReminder; BillReminder.cs is built).
/// <summary>
/// Display/sorting status for bills
/// </summary>
public enum BillStatus
{
    /// <summary>Past due date</summary>
    Overdue = 0,

    /// <summary>Due today</summary>
    DueToday = 1,

    /// <summary>Due within 7 days</summary>
    DueSoon = 2,

    /// <summary>Due later</summary>
    Upcoming = 3,

    /// <summary>Bill is archived/inactive</summary>
    Inactive = 4
}
