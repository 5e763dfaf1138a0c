/*
 * Turns each ScheduleFrequency value into English text: a display label, plus singular and plural
 * unit words. Each method is a standalone switch with no shared state, so they can be called in
 * any order.
 */
namespace RenlaRa.Domain.Scheduling;

/// <summary>
/// Extension methods for ScheduleFrequency
/// </summary>
public static class ScheduleFrequencyExtensions
{
    /// <summary>
    /// Gets user-friendly display name
    /// </summary>
    public static string GetDisplayName(this ScheduleFrequency frequency)
    {
        // A value not listed here falls back to ToString, which gives the member name for a
        // defined enum value or the bare number for an undefined one.
        return frequency switch
        {
            ScheduleFrequency.Daily => "Daily",
            ScheduleFrequency.Weekly => "Weekly",
            ScheduleFrequency.BiWeekly => "Every 2 Weeks",
            ScheduleFrequency.Monthly => "Monthly",
            ScheduleFrequency.Quarterly => "Quarterly",
            ScheduleFrequency.Annually => "Annually",
            ScheduleFrequency.OneTime => "One Time",
            _ => frequency.ToString()
        };
    }

    /// <summary>
    /// Gets the time unit name (singular)
    /// </summary>
    public static string GetUnitName(this ScheduleFrequency frequency)
    {
        // BiWeekly maps to "week" just like Weekly, so the unit word alone does not tell the two
        // apart. Any unlisted value gets "period".
        return frequency switch
        {
            ScheduleFrequency.Daily => "day",
            ScheduleFrequency.Weekly => "week",
            ScheduleFrequency.BiWeekly => "week",
            ScheduleFrequency.Monthly => "month",
            ScheduleFrequency.Quarterly => "quarter",
            ScheduleFrequency.Annually => "year",
            ScheduleFrequency.OneTime => "payment",
            _ => "period"
        };
    }

    /// <summary>
    /// Gets the time unit name (plural)
    /// </summary>
    public static string GetUnitNamePlural(this ScheduleFrequency frequency)
    {
        // These entries mirror GetUnitName case by case, so a frequency added to one method needs
        // a matching plural here, or it falls to "periods".
        return frequency switch
        {
            ScheduleFrequency.Daily => "days",
            ScheduleFrequency.Weekly => "weeks",
            ScheduleFrequency.BiWeekly => "weeks",
            ScheduleFrequency.Monthly => "months",
            ScheduleFrequency.Quarterly => "quarters",
            ScheduleFrequency.Annually => "years",
            ScheduleFrequency.OneTime => "payments",
            _ => "periods"
        };
    }
}
