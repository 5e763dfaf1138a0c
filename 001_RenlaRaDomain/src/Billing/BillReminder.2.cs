using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Billing.Events;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Billing;

/// <summary>
/// Recurring bill reminder with due date calculations.
/// Simple standalone component - no double-entry linkage.
/// </summary>
public class BillReminder : AggregateRoot<BillReminderId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private BillReminder() : base() { } // EF Core

    public BillReminder(
        BillReminderId id,
        string name,
        Money amount,
        DueDateType dueDateType,
        int? fixedDueDay,
        DateOnly? specificDueDate,
        byte[] iconData,
        AccountId? debitAccountId = null,
        AccountId? creditAccountId = null)
        : base(id)
    {
        // Nothing is validated: the name, amount, icon and day range are stored as given, and a
        // missing due value fails only in CalculateNextDueDate.
        Name = name;
        Amount = amount;
        DueDateType = dueDateType;
        FixedDueDay = fixedDueDay;
        SpecificDueDate = specificDueDate;
        IconData = iconData;
        DebitAccountId = debitAccountId;
        CreditAccountId = creditAccountId;
        // UpdatedAt stays 0 until the first change is recorded.
        IsActive = true;
    }

    /// <summary>
    /// Account to debit when this bill is paid (what we're paying for).
    /// E.g., Utilities Expense, Internet Expense.
    /// </summary>
    public AccountId? DebitAccountId { get; set; }

    /// <summary>
    /// Account to credit when this bill is paid (payment source).
    /// E.g., Checking Account, Credit Card.
    /// </summary>
    public AccountId? CreditAccountId { get; set; }

    /// <summary>Name/description of the bill</summary>
    public string Name { get; private set; } = null!;

    /// <summary>Amount to pay</summary>
    public Money Amount { get; private set; } = null!;

    /// <summary>How the due date is calculated</summary>
    public DueDateType DueDateType { get; private set; }

    /// <summary>Day of month when bill is due (1-31) - used with DueDateType.MonthlyFixed</summary>
    public int? FixedDueDay { get; private set; }

    /// <summary>Specific one-time due date - used with DueDateType.SpecificDate</summary>
    public DateOnly? SpecificDueDate { get; private set; }

    /// <summary>Category/type icon (binary JPEG data, 64x64 max)</summary>
    public byte[] IconData { get; private set; } = null!;

    /// <summary>Whether this bill reminder is active</summary>
    public bool IsActive { get; set; } = true;

    /// <summary>Last update timestamp</summary>
    public long UpdatedAt { get; set; }

    /// <summary>Updates the debit and credit GL accounts for this bill reminder.</summary>
    public void UpdateAccounts(AccountId? debitAccountId, AccountId? creditAccountId)
    {
        // Unlike Update, passing null here clears an account.
        DebitAccountId = debitAccountId;
        CreditAccountId = creditAccountId;
        // UpdatedAt is stored as Unix seconds, not as a DateTime.
        UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// Calculates the next due date from an effective reference date.
    /// For MonthlyFixed bills, this returns the due date that falls within
    /// the current effective month (based on lead-in days).
    ///
    /// The effective month is: EffectiveDate = Today + LeadInDays.
    /// If FixedDueDay falls in the current effective month, that's the due date.
    /// The bill stays visible in report until payment is recorded.
    /// </summary>
    public DateOnly CalculateNextDueDate(DateOnly effectiveReferenceDate)
    {
        switch (DueDateType)
        {
            case DueDateType.MonthlyFixed:
                // The check happens here rather than in the constructor, so an invalid bill fails
                // only when a date is asked for.
                if (FixedDueDay == null)
                    throw new InvalidOperationException("FixedDueDay required for MonthlyFixed due date type");

                // Find the FixedDueDay in the effective reference date's month
                var year = effectiveReferenceDate.Year;
                var month = effectiveReferenceDate.Month;
                // The day is clamped to the month length, so day 31 in February 2024 gives the
                // 29th and in 2025 the 28th. A day of 0 or less would make the DateOnly
                // constructor throw.
                var dueDay = Math.Min(FixedDueDay.Value, DateTime.DaysInMonth(year, month));

                // The due date is in the reference date's month unless a recorded payment has moved
                // it later, so a day already passed in this month stays overdue until paid.
                var monthlyDueDate = new DateOnly(year, month, dueDay);
                return SpecificDueDate is { } paidUntil && paidUntil > monthlyDueDate ? paidUntil : monthlyDueDate;

            case DueDateType.SpecificDate:
                if (SpecificDueDate == null)
                    throw new InvalidOperationException("SpecificDueDate required for SpecificDate due date type");

                // For SpecificDate the reference date is ignored.
                return SpecificDueDate.Value;

            default:
                // Reached only for an undefined enum value.
                throw new ArgumentOutOfRangeException(nameof(DueDateType));
        }
    }

    /// <summary>
    /// Determines the bill's status for display/sorting.
    /// </summary>
    public BillStatus GetStatus(DateOnly today)
    {
        // An inactive bill returns before any due date is computed, so a misconfigured inactive
        // bill never throws here.
        if (!IsActive)
            return BillStatus.Inactive;

        var dueDate = CalculateNextDueDate(today);
        // Example: due on the 15th and today the 10th gives 5, which is DueSoon; today the 20th
        // gives -5, which is Overdue.
        var daysUntil = (dueDate.ToDateTime(TimeOnly.MinValue) - today.ToDateTime(TimeOnly.MinValue)).Days;

        // Within 1 to 7 days inclusive counts as DueSoon.
        return daysUntil switch
        {
            < 0 => BillStatus.Overdue,
            0 => BillStatus.DueToday,
            <= 7 => BillStatus.DueSoon,
            _ => BillStatus.Upcoming
        };
    }

    /// <summary>Updates the bill reminder details</summary>
    public void Update(
        string? name,
        Money? amount,
        DueDateType? dueDateType,
        int? fixedDueDay,
        DateOnly? specificDueDate,
        byte[]? iconData,
        AccountId? debitAccountId = null,
        AccountId? creditAccountId = null)
    {
        // Null means keep the current value, so this method cannot clear fixedDueDay,
        // specificDueDate or either account.
        if (name != null)
            Name = name;

        if (amount != null)
            Amount = amount;

        if (dueDateType != null)
            DueDateType = dueDateType.Value;

        if (fixedDueDay != null)
            FixedDueDay = fixedDueDay;

        if (specificDueDate != null)
            SpecificDueDate = specificDueDate;

        if (iconData != null)
            IconData = iconData;

        if (debitAccountId != null)
            DebitAccountId = debitAccountId;

        if (creditAccountId != null)
            CreditAccountId = creditAccountId;

        UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>Archives the bill reminder (soft delete)</summary>
    public void Archive()
    {
        IsActive = false;
        UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>Unarchives the bill reminder</summary>
    public void Unarchive()
    {
        IsActive = true;
        UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// Records a payment for this bill and updates its due date to the next occurrence.
    /// Feature flag controls whether payment auto-creates the payment transaction.
    ///
    /// Bill reminders are ALWAYS recurring. The due date is calculated as:
    /// - MonthlyFixed: The FixedDueDay in the month BEFORE the current due date's month
    ///   (due dates are typically in May for April bills)
    /// - SpecificDate: The next annual occurrence (same month/day next year)
    ///
    /// Lead-in days only affect visibility in the "Essential Expenses Report",
    /// not the due date itself.
    /// </summary>
    /// <param name="referenceDate">Date used to calculate the next due date</param>
    /// <returns>The calculated next due date</returns>
    public DateOnly RecordPayment(DateOnly referenceDate)
    {
        // Calculate next due date - bills are always recurring
        DateOnly nextDueDate = DueDateType switch
        {
            DueDateType.SpecificDate when SpecificDueDate != null => SpecificDueDate.Value.AddYears(1),
            DueDateType.MonthlyFixed when FixedDueDay != null => CalculateNextMonthlyDueDate(),
            _ => CalculateNextDueDate(referenceDate)
        };

        // Store the next due date so the bill reminder now points to next month/year
        SpecificDueDate = nextDueDate;
        // For every type the next date is written into SpecificDueDate; MonthlyFixed bills read
        // it as the date a recorded payment has moved them to.
        UpdatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // For SpecificDate the year is added to the stored date, not to referenceDate, so two
        // payments move the date two years ahead.
        return nextDueDate;
    }

    /// <summary>
    /// Calculates the next due date for MonthlyFixed bills.
    /// Returns the next occurrence of FixedDueDay after the bill is paid.
    /// Since bills are paid when they're due, the payment happens in the current due date's month.
    /// Next payment will be when TODAY hits FixedDueDay again (next month, after lead-in days have passed).
    /// </summary>
    private DateOnly CalculateNextMonthlyDueDate()
    {
        // This uses the local clock rather than a passed-in date, so results depend on the
        // machine's time zone and the current day.
        var today = DateOnly.FromDateTime(DateTime.Now);

        if (FixedDueDay == null)
            throw new InvalidOperationException("FixedDueDay required for MonthlyFixed bills");

        // Example: today 2024-01-31 with FixedDueDay 31 gives next month February, clamped to
        // 2024-02-29.
        var year = today.Year;
        var month = today.Month;

        // Calculate next month
        if (month == 12)
        {
            year++;
            month = 1;
        }
        else
        {
            month++;
        }

        // The target is always next month, so daysUntil is always positive and this retry is not
        // reached from today.
        var dueDay = Math.Min(FixedDueDay.Value, DateTime.DaysInMonth(year, month));
        var nextDueDate = new DateOnly(year, month, dueDay);
        var daysUntil = (nextDueDate.ToDateTime(TimeOnly.MinValue) - today.ToDateTime(TimeOnly.MinValue)).Days;

        // If next month's adjusted date is in the past, try the month after
        if (daysUntil < 0)
        {
            // Example of the retry: December moves to January of the next year, with the day
            // clamped to that month's length.
            if (month == 12) { year++; month = 1; } else month++;
            dueDay = Math.Min(FixedDueDay.Value, DateTime.DaysInMonth(year, month));
            nextDueDate = new DateOnly(year, month, dueDay);
        }

        return nextDueDate;
    }
}

/// <summary>
/// How a bill's due date is calculated
/// </summary>
public enum DueDateType
{
    /// <summary>Monthly on a fixed day (e.g., always 15th)</summary>
    MonthlyFixed,

    /// <summary>One-time payment on a specific date</summary>
    SpecificDate
}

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
