/*
 * Turns a scheduled transaction entity into a flat DTO by copying its stored fields and adding
 * values worked out at mapping time. The entity carries no account or category display text, so
 * callers look these up and pass them in; by default the account name is empty and the category
 * fields are null. The due-state values are measured against the local date at the moment of
 * mapping, so the same entity can map differently from one day to the next.
 */
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Mappings;

/// <summary>
/// Extension methods for mapping scheduled transactions.
/// </summary>
public static class ScheduledTransactionMappings
{
    public static ScheduledTransactionDto ToDto(
        this ScheduledTransaction entity,
        string accountName = "",
        string? accountLastFour = null,
        string? categoryName = null,
        string? categoryFullPath = null)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        // DayNumber gives whole days, so the difference is a day count: a due date one day before
        // today gives -1 and sets IsOverdue, and a due date of today gives 0 and sets IsDueToday,
        // but only for active schedules. Inactive schedules get neither flag but still report
        // DaysUntilDue.
        var daysUntilDue = entity.NextDueDate.DayNumber - today.DayNumber;

        return new ScheduledTransactionDto
        {
            Id = entity.Id.Value,
            AccountId = entity.AccountId.Value,
            AccountName = accountName,
            AccountLastFour = accountLastFour,

            Payee = entity.Payee,
            Amount = entity.Amount.Amount,
            CurrencyCode = entity.Amount.Currency.Code,
            CategoryId = entity.CategoryId?.Value,
            CategoryName = categoryName,
            CategoryFullPath = categoryFullPath,
            Memo = entity.Memo,
            IsBusiness = entity.IsBusiness,

            Frequency = entity.Frequency,
            FrequencyDisplayName = GetFrequencyDisplayName(entity.Frequency, entity.Interval),
            Interval = entity.Interval,
            StartDate = entity.StartDate,
            EndDate = entity.EndDate,
            EndAfterOccurrences = entity.EndAfterOccurrences,
            DayOfMonth = entity.DayOfMonth,
            DayOfWeek = entity.DayOfWeek,
            WeekOrdinal = entity.WeekOrdinal,

            NextDueDate = entity.NextDueDate,
            LastGeneratedDate = entity.LastGeneratedDate,
            IsActive = entity.IsActive,
            AutoPost = entity.AutoPost,
            DaysInAdvance = entity.DaysInAdvance,
            GeneratedCount = entity.GeneratedCount,
            RemainingOccurrences = entity.RemainingOccurrences,

            IsExpense = entity.IsExpense,
            IsOverdue = entity.IsActive && daysUntilDue < 0,
            IsDueToday = entity.IsActive && daysUntilDue == 0,
            DaysUntilDue = daysUntilDue,

            CreatedAt = entity.CreatedAt,
            ModifiedAt = entity.ModifiedAt
        };
    }

    private static string GetFrequencyDisplayName(ScheduleFrequency frequency, int interval)
    {
        // An interval of 1 uses the frequency's own name unchanged.
        if (interval == 1)
        {
            return frequency.GetDisplayName();
        }

        // For intervals > 1, create a custom display
        if (frequency == ScheduleFrequency.BiWeekly)
        {
            // This text does not depend on the interval, so a BiWeekly schedule with interval 3
            // also shows "Every 2 Weeks".
            return "Every 2 Weeks";
        }

        var unitName = frequency.GetUnitNamePlural();
        // For example, interval 3 gives "Every 3 " followed by whatever plural unit name the
        // frequency supplies.
        return $"Every {interval} {unitName}";
    }

}
