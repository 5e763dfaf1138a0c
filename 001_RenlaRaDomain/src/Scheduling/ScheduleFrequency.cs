namespace RenlaRa.Domain.Scheduling;

/// <summary>
/// How often a scheduled transaction occurs
/// </summary>
public enum ScheduleFrequency
{
    /// <summary>
    /// Once per day
    /// </summary>
    Daily = 0,

    /// <summary>
    /// Once per week
    /// </summary>
    Weekly = 1,

    /// <summary>
    /// Every two weeks
    /// </summary>
    BiWeekly = 2,

    /// <summary>
    /// Once per month (on specific day)
    /// </summary>
    Monthly = 3,

    /// <summary>
    /// Once per quarter (every 3 months)
    /// </summary>
    Quarterly = 4,

    /// <summary>
    /// Once per year
    /// </summary>
    Annually = 5,

    /// <summary>
    /// Single occurrence at a specific date
    /// </summary>
    OneTime = 6
}
