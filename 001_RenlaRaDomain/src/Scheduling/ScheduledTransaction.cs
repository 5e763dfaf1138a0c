namespace RenlaRa.Domain.Scheduling;

using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling.Events;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

/// <summary>
/// A scheduled, recurring transaction template. Generates actual transactions
/// on a configurable schedule (daily, weekly, monthly, etc.).
/// </summary>
public class ScheduledTransaction : AggregateRoot<ScheduledTransactionId>
{
    // ── Properties ───────────────────────────────────────────────
    
    /// <summary>The account for generated transactions.</summary>
    public AccountId AccountId { get; private set; }
    
    /// <summary>Payee name.</summary>
    public string Payee { get; private set; }
    
    /// <summary>Transaction amount (negative for expense, positive for income).</summary>
    public Money Amount { get; private set; }
    
    /// <summary>Optional category.</summary>
    public CategoryId? CategoryId { get; private set; }
    
    /// <summary>Optional memo.</summary>
    public string? Memo { get; private set; }
    
    /// <summary>Whether these are business transactions.</summary>
    public bool IsBusiness { get; private set; }
    
    /// <summary>Schedule frequency type.</summary>
    public ScheduleFrequency Frequency { get; private set; }
    
    /// <summary>Interval (e.g., every N days/weeks/months).</summary>
    public int Interval { get; private set; } = 1;
    
    /// <summary>Starting date for the schedule.</summary>
    public DateOnly StartDate { get; private set; }
    
    /// <summary>Optional end date (null = indefinite).</summary>
    public DateOnly? EndDate { get; private set; }
    
    /// <summary>Maximum number of occurrences (null = indefinite).</summary>
    public int? EndAfterOccurrences { get; private set; }
    
    /// <summary>Day of month for monthly schedules (1-31, -1 for last day).</summary>
    public int? DayOfMonth { get; private set; }
    
    /// <summary>Day of week for weekly schedules.</summary>
    public DayOfWeek? DayOfWeek { get; private set; }
    
    /// <summary>Week ordinal for monthly "nth weekday" schedules (1-5, -1 for last).</summary>
    public int? WeekOrdinal { get; private set; }
    
    /// <summary>Next scheduled occurrence date.</summary>
    public DateOnly NextDueDate { get; private set; }
    
    /// <summary>Last date a transaction was generated.</summary>
    public DateOnly? LastGeneratedDate { get; private set; }
    
    /// <summary>Whether this schedule is active (not paused).</summary>
    public bool IsActive { get; private set; } = true;
    
    /// <summary>Whether to automatically post generated transactions.</summary>
    public bool AutoPost { get; private set; }
    
    /// <summary>Days in advance to generate (0 = on due date).</summary>
    public int DaysInAdvance { get; private set; }
    
    /// <summary>Number of times this schedule has generated transactions.</summary>
    public int GeneratedCount { get; private set; }
    
    // ── Constructors ─────────────────────────────────────────────
    
    // For EF Core
    private ScheduledTransaction() { }
    
    private ScheduledTransaction(
        ScheduledTransactionId id,
        AccountId accountId,
        string payee,
        Money amount,
        ScheduleFrequency frequency,
        DateOnly startDate)
        : base(id)
    {
        Guard.NotNull(accountId, nameof(accountId));
        Guard.Require(!accountId.IsEmpty, "Account ID cannot be empty.");
        Guard.NotNullOrWhiteSpace(payee, nameof(payee));
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(!amount.IsZero, "Amount cannot be zero.");

        AccountId = accountId;
        Payee = payee;
        Amount = amount;
        Frequency = frequency;
        StartDate = startDate;
        NextDueDate = startDate;

        AddDomainEvent(new ScheduledTransactionCreatedEvent(Id, AccountId, Payee, Amount, Frequency));
    }
    
    // ── Factory ──────────────────────────────────────────────────
    
    /// <summary>
    /// Creates a new scheduled transaction.
    /// </summary>
    public static ScheduledTransaction Create(
        AccountId accountId,
        string payee,
        Money amount,
        ScheduleFrequency frequency,
        DateOnly startDate,
        CategoryId? categoryId = null,
        string? memo = null,
        bool isBusiness = false)
    {
        // Biweekly gets Interval 2 so the weekly calculation steps 14 days. Other frequencies
        // start at 1.
        return new ScheduledTransaction(
            ScheduledTransactionId.New(),
            accountId,
            payee,
            amount,
            frequency,
            startDate)
        {
            CategoryId = categoryId,
            Memo = memo,
            IsBusiness = isBusiness,
            Interval = frequency == ScheduleFrequency.BiWeekly ? 2 : 1
        };
    }
    
    // ── Schedule Configuration ───────────────────────────────────
    
    /// <summary>
    /// Sets the recurrence interval (e.g., every 2 weeks).
    /// </summary>
    public void SetInterval(int interval)
    {
        Guard.Require(interval > 0, "Interval must be positive.");
        
        if (Interval == interval) return;
        
        Interval = interval;
        
        // Recalculate next due date
        RecalculateNextDueDate();
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "Interval"));
    }
    
    /// <summary>
    /// Sets the day of month for monthly schedules.
    /// </summary>
    public void SetDayOfMonth(int dayOfMonth)
    {
        // -1 is the only allowed value outside 1-31 and means the last day of the month.
        Guard.Require(dayOfMonth is >= 1 and <= 31 or -1, "Day of month must be 1-31 or -1 for last day.");
        
        DayOfMonth = dayOfMonth;
        WeekOrdinal = null;
        DayOfWeek = null;
        
        RecalculateNextDueDate();
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "DayOfMonth"));
    }

    /// <summary>
    /// Sets the day of week for weekly schedules.
    /// </summary>
    public void SetDayOfWeek(DayOfWeek dayOfWeek)
    {
        // Setting a weekday clears both monthly anchors, so a monthly schedule loses its
        // DayOfMonth.
        DayOfWeek = dayOfWeek;
        DayOfMonth = null;
        WeekOrdinal = null;
        
        RecalculateNextDueDate();
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "DayOfWeek"));
    }
    
    /// <summary>
    /// Sets the "nth weekday" for monthly schedules (e.g., 2nd Tuesday, last Friday).
    /// </summary>
    public void SetWeekOrdinalAndDay(int weekOrdinal, DayOfWeek dayOfWeek)
    {
        // -1 means the last occurrence of the weekday in the month. A 5th that does not exist
        // falls back to the last one.
        Guard.Require(weekOrdinal is >= 1 and <= 5 or -1, "Week ordinal must be 1-5 or -1 for last.");
        
        WeekOrdinal = weekOrdinal;
        DayOfWeek = dayOfWeek;
        DayOfMonth = null;
        
        RecalculateNextDueDate();
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "WeekOrdinal"));
    }
    
    /// <summary>
    /// Sets the end date for indefinite schedules.
    /// </summary>
    public void SetEndDate(DateOnly? endDate)
    {
        if (endDate.HasValue)
        {
            Guard.Require(endDate.Value >= StartDate, "End date must be on or after start date.");
        }
        
        EndDate = endDate;
        // EndDate and EndAfterOccurrences are mutually exclusive, so setting one clears the other.
        EndAfterOccurrences = null; // Can't have both
        
        // Check if current schedule should end
        if (EndDate.HasValue && NextDueDate > EndDate.Value)
        {
            Deactivate();
        }
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "EndDate"));
    }
    
    /// <summary>
    /// Sets the maximum number of occurrences.
    /// </summary>
    public void SetEndAfterOccurrences(int? occurrences)
    {
        if (occurrences.HasValue)
        {
            Guard.Require(occurrences.Value > 0, "End after occurrences must be positive.");
        }
        
        EndAfterOccurrences = occurrences;
        EndDate = null; // Can't have both
        
        // Check if current schedule should end
        if (EndAfterOccurrences.HasValue && GeneratedCount >= EndAfterOccurrences.Value)
        {
            Deactivate();
        }
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "EndAfterOccurrences"));
    }
    
    /// <summary>
    /// Sets whether to automatically post generated transactions.
    /// </summary>
    public void SetAutoPost(bool autoPost)
    {
        if (AutoPost == autoPost) return;
        
        AutoPost = autoPost;
        IncrementVersion();
    }
    
    /// <summary>
    /// Sets how many days in advance to generate transactions.
    /// </summary>
    public void SetDaysInAdvance(int daysInAdvance)
    {
        Guard.Require(daysInAdvance >= 0, "Days in advance must be non-negative.");
        
        if (DaysInAdvance == daysInAdvance) return;
        
        DaysInAdvance = daysInAdvance;
        IncrementVersion();
    }
    
    /// <summary>
    /// Updates the payee.
    /// </summary>
    public void UpdatePayee(string payee)
    {
        Guard.NotNullOrWhiteSpace(payee, nameof(payee));
        
        if (Payee == payee) return;
        
        Payee = payee;
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "Payee"));
    }
    
    /// <summary>
    /// Updates the amount.
    /// </summary>
    public void UpdateAmount(Money amount)
    {
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(!amount.IsZero, "Amount cannot be zero.");
        
        if (Amount == amount) return;
        
        Amount = amount;
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "Amount"));
    }
    
    /// <summary>
    /// Updates the category.
    /// </summary>
    public void UpdateCategory(CategoryId? categoryId)
    {
        if (CategoryId == categoryId) return;
        
        CategoryId = categoryId;
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionUpdatedEvent(Id, "Category"));
    }
    
    /// <summary>
    /// Updates the memo.
    /// </summary>
    public void UpdateMemo(string? memo)
    {
        if (Memo == memo) return;
        
        Memo = memo;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the business flag.
    /// </summary>
    public void SetIsBusiness(bool isBusiness)
    {
        if (IsBusiness == isBusiness) return;

        IsBusiness = isBusiness;
        IncrementVersion();
    }

    // ── State Management ─────────────────────────────────────────
    
    /// <summary>
    /// Pauses the schedule.
    /// </summary>
    public void Pause()
    {
        if (!IsActive) return;
        
        IsActive = false;
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionPausedEvent(Id));
    }
    
    /// <summary>
    /// Resumes a paused schedule.
    /// </summary>
    public void Resume()
    {
        if (IsActive) return;
        
        IsActive = true;
        
        // Recalculate next due date from today
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Only a stale due date is moved forward. Missed occurrences before today are skipped
        // rather than generated.
        if (NextDueDate < today)
        {
            RecalculateNextDueDateFrom(today);
        }
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionResumedEvent(Id, NextDueDate));
    }
    
    /// <summary>
    /// Skips the next occurrence and calculates the following.
    /// </summary>
    public void SkipNext()
    {
        Guard.Require(IsActive, "Cannot skip a paused schedule.");
        
        var skippedDate = NextDueDate;
        // Skipping does not increment GeneratedCount, so an occurrence limit is not consumed by
        // the skip.
        AdvanceToNextDueDate();
        
        AddDomainEvent(new ScheduledTransactionSkippedEvent(Id, skippedDate, NextDueDate));
    }
    
    /// <summary>
    /// Records that a transaction was generated for the current due date.
    /// Called by the transaction generation process.
    /// </summary>
    public void RecordGeneration(DateOnly generatedDate)
    {
        LastGeneratedDate = generatedDate;
        // The count is incremented before advancing so that the limit check below sees this
        // generation.
        GeneratedCount++;
        
        // Advancing may itself deactivate the schedule via EndDate. In that case Deactivate
        // returns early, and the Ended event is raised only once.
        AdvanceToNextDueDate();
        
        // Check if we've hit the end condition
        if (EndAfterOccurrences.HasValue && GeneratedCount >= EndAfterOccurrences.Value)
        {
            Deactivate();
        }
        
        IncrementVersion();
        AddDomainEvent(new ScheduledTransactionGeneratedEvent(Id, generatedDate, GeneratedCount));
    }
    
    /// <summary>
    /// Deactivates the schedule (end date reached or occurrence limit hit).
    /// </summary>
    private void Deactivate()
    {
        // Guarding here keeps a single Ended event even when both end conditions trip in one call.
        if (!IsActive) return;
        
        IsActive = false;
        
        AddDomainEvent(new ScheduledTransactionEndedEvent(Id, GeneratedCount));
    }
    
    // ── Date Calculation ─────────────────────────────────────────
    
    /// <summary>
    /// Advances to the next due date.
    /// </summary>
    private void AdvanceToNextDueDate()
    {
        NextDueDate = CalculateNextDueDate(NextDueDate);
        
        // Check end date
        if (EndDate.HasValue && NextDueDate > EndDate.Value)
        {
            Deactivate();
        }
    }
    
    /// <summary>
    /// Recalculates the next due date based on current settings.
    /// </summary>
    private void RecalculateNextDueDate()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var fromDate = LastGeneratedDate?.AddDays(1) ?? StartDate;

        // A past anchor is replayed from StartDate up to today, which keeps the schedule on its
        // original rhythm instead of restarting it from today.
        if (fromDate < today)
        {
            RecalculateNextDueDateFrom(today);
        }
        else if (LastGeneratedDate.HasValue)
        {
            // Find the first occurrence after the last generated date
            RecalculateNextDueDateFrom(fromDate);
        }
        else
        {
            // The first occurrence on or after the start date: the day rule's date in the start
            // date's period, or the next one when that date falls before the start date.
            var first = Frequency switch
            {
                ScheduleFrequency.Weekly or ScheduleFrequency.BiWeekly => CalculateNextDueDate(StartDate.AddDays(-7 * Interval)),
                ScheduleFrequency.Monthly => CalculateNextDueDate(StartDate.AddMonths(-Interval)),
                ScheduleFrequency.Quarterly => CalculateNextDueDate(StartDate.AddMonths(-3 * Interval)),
                _ => StartDate
            };
            NextDueDate = first >= StartDate ? first : CalculateNextDueDate(first);
        }
    }

    /// <summary>
    /// Recalculates the next due date starting from a given date.
    /// </summary>
    private void RecalculateNextDueDateFrom(DateOnly fromDate)
    {
        // Start from start date and advance until we're >= fromDate
        var date = StartDate;
        
        // Steps forward from StartDate one occurrence at a time until reaching fromDate. With
        // daily Interval 1 and a start a year back, this is about 365 iterations.
        while (date < fromDate)
        {
            date = CalculateNextDueDate(date);
            // Stops the loop once the date reaches the largest representable value.
            if (date == DateOnly.MaxValue) break; // Safety guard
        }
        
        NextDueDate = date;
    }
    
    /// <summary>
    /// Calculates the next due date after the given date.
    /// </summary>
    private DateOnly CalculateNextDueDate(DateOnly afterDate)
    {
        return Frequency switch
        {
            ScheduleFrequency.Daily => CalculateNextDaily(afterDate),
            ScheduleFrequency.Weekly => CalculateNextWeekly(afterDate),
            ScheduleFrequency.BiWeekly => CalculateNextBiWeekly(afterDate),
            ScheduleFrequency.Monthly => CalculateNextMonthly(afterDate),
            ScheduleFrequency.Quarterly => CalculateNextQuarterly(afterDate),
            ScheduleFrequency.Annually => CalculateNextAnnually(afterDate),
            _ => afterDate.AddDays(Interval)
        };
    }
    
    private DateOnly CalculateNextDaily(DateOnly afterDate)
    {
        return afterDate.AddDays(Interval);
    }
    
    private DateOnly CalculateNextWeekly(DateOnly afterDate)
    {
        // Interval counts weeks here, so Interval 2 jumps 14 days before any weekday alignment is
        // applied.
        var nextDate = afterDate.AddDays(Interval * 7);
        
        if (DayOfWeek.HasValue)
        {
            // Moves forward to the configured weekday. The +7 keeps the left operand non-negative
            // before the modulo. Example: target Friday (5) from a Tuesday (2) gives (5-2+7)%7 = 3
            // days.
            var daysToAdd = ((int)DayOfWeek.Value - (int)nextDate.DayOfWeek + 7) % 7;
            // nextDate is already at least seven days past afterDate, so this branch never
            // triggers while Interval is positive. A zero offset keeps the date unchanged.
            if (daysToAdd == 0 && nextDate <= afterDate)
                daysToAdd = 7;
            nextDate = nextDate.AddDays(daysToAdd);
        }
        
        return nextDate;
    }
    
    private DateOnly CalculateNextBiWeekly(DateOnly afterDate)
    {
        // The interval already counts the two weeks
        return CalculateNextWeekly(afterDate);
    }
    
    private DateOnly CalculateNextMonthly(DateOnly afterDate)
    {
        // AddMonths clamps to the end of a short month, for example Jan 31 plus one month gives
        // Feb 28 or 29. Only the year and month of the result are used below.
        var nextMonth = afterDate.AddMonths(Interval);
        
        if (WeekOrdinal.HasValue && DayOfWeek.HasValue)
        {
            return GetNthDayOfWeekInMonth(nextMonth.Year, nextMonth.Month, DayOfWeek.Value, WeekOrdinal.Value);
        }
        
        if (DayOfMonth.HasValue)
        {
            return GetDayOfMonth(nextMonth.Year, nextMonth.Month, DayOfMonth.Value);
        }
        
        // Default: same day of month as start date
        return GetDayOfMonth(nextMonth.Year, nextMonth.Month, StartDate.Day);
    }
    
    private DateOnly CalculateNextQuarterly(DateOnly afterDate)
    {
        // Quarterly ignores WeekOrdinal settings and honours only DayOfMonth or StartDate.Day.
        var nextQuarter = afterDate.AddMonths(3 * Interval);
        
        if (DayOfMonth.HasValue)
        {
            return GetDayOfMonth(nextQuarter.Year, nextQuarter.Month, DayOfMonth.Value);
        }
        
        return GetDayOfMonth(nextQuarter.Year, nextQuarter.Month, StartDate.Day);
    }
    
    private DateOnly CalculateNextAnnually(DateOnly afterDate)
    {
        var nextYear = afterDate.AddYears(Interval);
        
        // Handle Feb 29 in non-leap years
        if (StartDate.Month == 2 && StartDate.Day == 29 && !DateTime.IsLeapYear(nextYear.Year))
        {
            return new DateOnly(nextYear.Year, 2, 28);
        }
        
        // Uses StartDate's month and day rather than afterDate's, so the annual date stays
        // anchored to the start date.
        return new DateOnly(nextYear.Year, StartDate.Month, StartDate.Day);
    }
    
    private static DateOnly GetDayOfMonth(int year, int month, int dayOfMonth)
    {
        var daysInMonth = DateTime.DaysInMonth(year, month);
        
        // -1 selects the last day of the month, for example Feb 29 in 2024.
        if (dayOfMonth == -1)
        {
            return new DateOnly(year, month, daysInMonth);
        }
        
        // Days beyond the month's length are clamped, so 31 becomes 30 in April.
        var actualDay = Math.Min(dayOfMonth, daysInMonth);
        return new DateOnly(year, month, actualDay);
    }
    
    private static DateOnly GetNthDayOfWeekInMonth(int year, int month, DayOfWeek dayOfWeek, int weekOrdinal)
    {
        var daysInMonth = DateTime.DaysInMonth(year, month);
        
        if (weekOrdinal == -1)
        {
            // Last occurrence of the day in the month
            var lastDay = new DateOnly(year, month, daysInMonth);
            // Walks back from the last day to the target weekday. Example: if the last day is a
            // Wednesday (3) and Friday (5) is wanted, (3-5+7)%7 = 5, so five days are subtracted.
            var daysToSubtract = ((int)lastDay.DayOfWeek - (int)dayOfWeek + 7) % 7;
            return lastDay.AddDays(-daysToSubtract);
        }
        
        // Find the first occurrence of the day
        var firstDay = new DateOnly(year, month, 1);
        var daysToAdd = ((int)dayOfWeek - (int)firstDay.DayOfWeek + 7) % 7;
        var firstOccurrence = firstDay.AddDays(daysToAdd);
        
        // Advance to the Nth occurrence
        var result = firstOccurrence.AddDays((weekOrdinal - 1) * 7);
        
        // Ensure we're still in the same month (edge case for 5th occurrence)
        if (result.Month != month)
        {
            // No 5th occurrence, use last occurrence
            return GetNthDayOfWeekInMonth(year, month, dayOfWeek, -1);
        }
        
        return result;
    }
    
    // ── Computed Properties ──────────────────────────────────────
    
    /// <summary>
    /// Whether this is a fixed-term schedule (has end condition).
    /// </summary>
    public bool HasEndCondition => EndDate.HasValue || EndAfterOccurrences.HasValue;
    
    /// <summary>
    /// Remaining occurrences (if fixed-term).
    /// </summary>
    public int? RemainingOccurrences => EndAfterOccurrences.HasValue 
        ? Math.Max(0, EndAfterOccurrences.Value - GeneratedCount) 
        : null;
    
    /// <summary>
    /// Whether the schedule has ended.
    /// </summary>
    public bool HasEnded => !IsActive && (
        (EndDate.HasValue && NextDueDate > EndDate.Value) ||
        (EndAfterOccurrences.HasValue && GeneratedCount >= EndAfterOccurrences.Value));
    
    /// <summary>
    /// Whether the schedule is paused.
    /// </summary>
    public bool IsPaused => !IsActive;
    
    /// <summary>
    /// Whether a transaction should be generated on the given date.
    /// </summary>
    public bool ShouldGenerateOn(DateOnly today)
    {
        if (!IsActive) return false;
        
        // With DaysInAdvance 3 on June 1, anything due up to June 4 qualifies.
        var generateDate = today.AddDays(DaysInAdvance);
        return NextDueDate <= generateDate;
    }

    /// <summary>
    /// Gets the absolute amount for display.
    /// </summary>
    public Money AbsoluteAmount => Amount.Abs();
    
    /// <summary>
    /// Gets whether this is an expense (negative amount).
    /// </summary>
    public bool IsExpense => Amount.IsNegative;
    
    /// <summary>
    /// Gets whether this is income (positive amount).
    /// </summary>
    public bool IsIncome => Amount.IsPositive;
}
