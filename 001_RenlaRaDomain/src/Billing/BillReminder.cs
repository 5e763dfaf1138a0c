/*
 * Models a recurring or one-time bill that tracks its next due date, the payments recorded against
 * it and a reminder window before each due date. MarkAsPaid stamps each payment with the current
 * NextDueDate and sums the absolute amounts paid for that date. Once the sum reaches the estimate,
 * it deactivates a one-time bill or moves a recurring one forward one period via
 * CalculateNextDueDate; RemovePayment reverses that step when a removal leaves a cycle short. Most
 * mutators return early on an unchanged value, call IncrementVersion and often add a domain event.
 * The status and date properties read DateTime.Today on each access.
 */
namespace RenlaRa.Domain.Billing;

using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Transactions;

public class BillReminder : AggregateRoot<BillReminderId>
{
    public string Payee { get; private set; }
    public Money EstimatedAmount { get; private set; }
    public bool AmountVaries { get; private set; }

    public ScheduleFrequency Frequency { get; private set; }
    /// <summary>
    /// Number of frequency periods between due dates; Create sets 2 for BiWeekly and 1 otherwise,
    /// and ChangeFrequency keeps it unless switching to OneTime.
    /// </summary>
    public int Interval { get; private set; } = 1;
    public DateOnly NextDueDate { get; private set; }
    /// <summary>
    /// Day used by monthly and quarterly schedules, 1-31 or -1 for the month's last day;
    /// SetDayOfMonth and SetDayOfWeek each clear the other, so at most one anchor is set.
    /// </summary>
    public int? DayOfMonth { get; private set; }
    public DayOfWeek? DayOfWeek { get; private set; }

    public int ReminderDaysBefore { get; private set; }
    /// <summary>
    /// Start of the reminder window: a bill due on the 20th with ReminderDaysBefore 5 gives the
    /// 15th.
    /// </summary>
    public DateOnly ReminderDate => NextDueDate.AddDays(-ReminderDaysBefore);

    public AccountId? SuggestedAccountId { get; private set; }
    public CategoryId? SuggestedCategoryId { get; private set; }
    public bool IsAutoPay { get; private set; }
    public string? PaymentUrl { get; private set; }
    public string? Notes { get; private set; }
    public bool IsBusiness { get; private set; }
    public bool IsActive { get; private set; } = true;

    public DateOnly? LastPaidDate { get; private set; }

    /// <summary>
    /// Holds payments from every cycle; each payment's DueDate records which cycle it paid, and the
    /// per-cycle sums filter on it.
    /// </summary>
    private readonly List<BillPayment> _payments = [];
    public IReadOnlyList<BillPayment> Payments => _payments.AsReadOnly();
    public int PaymentCount => _payments.Count;
    public int OnTimePayments => _payments.Count(p => p.IsOnTime);
    public int LatePayments => _payments.Count(p => !p.IsOnTime);

    private BillReminder() { }

    /// <summary>
    /// Rejects a blank payee and a zero estimate before raising the created event; Create applies
    /// the other options afterwards in its object initializer, so the event carries only payee,
    /// amount and due date.
    /// </summary>
    private BillReminder(BillReminderId id, string payee, Money estimatedAmount, ScheduleFrequency frequency, DateOnly nextDueDate)
        : base(id)
    {
        Guard.NotNullOrWhiteSpace(payee);
        Guard.NotNull(estimatedAmount);
        Guard.Require(!estimatedAmount.IsZero, "Estimated amount cannot be zero.");

        Payee = payee;
        EstimatedAmount = estimatedAmount;
        Frequency = frequency;
        NextDueDate = nextDueDate;

        AddDomainEvent(new Billing.Events.BillReminderCreatedEvent(Id, Payee, EstimatedAmount, NextDueDate));
    }

    /// <summary>
    /// A negative reminderDaysBefore is clamped, so -3 becomes 0.
    /// </summary>
    public static BillReminder Create(
        string payee,
        Money estimatedAmount,
        ScheduleFrequency frequency,
        DateOnly nextDueDate,
        bool amountVaries = false,
        int reminderDaysBefore = 5,
        bool isBusiness = false)
    {
        return new BillReminder(BillReminderId.New(), payee, estimatedAmount, frequency, nextDueDate)
        {
            AmountVaries = amountVaries,
            ReminderDaysBefore = Math.Max(0, reminderDaysBefore),
            IsBusiness = isBusiness,
            Interval = frequency == ScheduleFrequency.BiWeekly ? 2 : 1,
        };
    }

    /// <summary>
    /// Switching to OneTime resets Interval, DayOfMonth and DayOfWeek, whose setters reject
    /// one-time bills; other switches keep the current Interval, so a BiWeekly bill (Interval 2)
    /// changed to Monthly falls due every two months.
    /// </summary>
    public void ChangeFrequency(ScheduleFrequency frequency)
    {
        if (Frequency == frequency)
            return;

        Frequency = frequency;

        if (frequency == ScheduleFrequency.OneTime)
        {
            Interval = 1;
            DayOfMonth = null;
            DayOfWeek = null;
        }

        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "Frequency"));
    }

    public void SetInterval(int interval)
    {
        Guard.Require(Frequency != ScheduleFrequency.OneTime, "Cannot set interval on a one-time bill reminder.");
        Guard.Require(interval > 0, "Interval must be positive.");

        if (Interval == interval)
            return;

        Interval = interval;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "Interval"));
    }

    /// <summary>
    /// Has no unchanged-value check, so passing the current day still increments the version and
    /// raises an event.
    /// </summary>
    public void SetDayOfMonth(int dayOfMonth)
    {
        Guard.Require(Frequency != ScheduleFrequency.OneTime, "Cannot set day of month on a one-time bill reminder.");
        Guard.Require((dayOfMonth >= 1 && dayOfMonth <= 31) || dayOfMonth == -1, "Day of month must be 1-31 or -1 for last day.");

        DayOfMonth = dayOfMonth;
        DayOfWeek = null;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "DayOfMonth"));
    }

    public void SetDayOfWeek(DayOfWeek dayOfWeek)
    {
        Guard.Require(Frequency != ScheduleFrequency.OneTime, "Cannot set day of week on a one-time bill reminder.");

        DayOfWeek = dayOfWeek;
        DayOfMonth = null;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "DayOfWeek"));
    }

    /// <summary>
    /// Like SetAmountVaries, the suggestion setters, SetAutoPay, SetPaymentUrl, SetNotes and
    /// SetIsBusiness, this only increments the version and adds no domain event.
    /// </summary>
    public void SetReminderDaysBefore(int days)
    {
        Guard.Require(days >= 0, "Reminder days must be non-negative.");

        if (ReminderDaysBefore == days)
            return;

        ReminderDaysBefore = days;
        IncrementVersion();
    }

    public void UpdatePayee(string payee)
    {
        Guard.NotNullOrWhiteSpace(payee);

        if (Payee == payee)
            return;

        Payee = payee;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "Payee"));
    }

    public void UpdateEstimatedAmount(Money amount)
    {
        Guard.NotNull(amount);
        Guard.Require(!amount.IsZero, "Estimated amount cannot be zero.");

        if (EstimatedAmount == amount)
            return;

        EstimatedAmount = amount;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "EstimatedAmount"));
    }

    public void SetAmountVaries(bool varies)
    {
        if (AmountVaries == varies)
            return;

        AmountVaries = varies;
        IncrementVersion();
    }

    public void SetSuggestedAccount(AccountId? accountId)
    {
        if (SuggestedAccountId == accountId)
            return;

        SuggestedAccountId = accountId;
        IncrementVersion();
    }

    public void SetSuggestedCategory(CategoryId? categoryId)
    {
        if (SuggestedCategoryId == categoryId)
            return;

        SuggestedCategoryId = categoryId;
        IncrementVersion();
    }

    public void SetAutoPay(bool isAutoPay)
    {
        if (IsAutoPay == isAutoPay)
            return;

        IsAutoPay = isAutoPay;
        IncrementVersion();
    }

    public void SetPaymentUrl(string? url)
    {
        if (PaymentUrl == url)
            return;

        PaymentUrl = url;
        IncrementVersion();
    }

    public void SetNotes(string? notes)
    {
        if (Notes == notes)
            return;

        Notes = notes;
        IncrementVersion();
    }

    public void SetIsBusiness(bool isBusiness)
    {
        if (IsBusiness == isBusiness)
            return;

        IsBusiness = isBusiness;
        IncrementVersion();
    }

    public void Pause()
    {
        if (!IsActive)
            return;

        IsActive = false;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderPausedEvent(Id));
    }

    /// <summary>
    /// A recurring bill whose due date has passed is advanced by exactly one period, so a weekly
    /// bill three weeks past due ends up two weeks past; one-time bills keep their date.
    /// </summary>
    public void Resume()
    {
        if (IsActive)
            return;

        IsActive = true;

        if (Frequency != ScheduleFrequency.OneTime)
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            if (NextDueDate < today)
            {
                AdvanceToNextDueDate();
            }
        }

        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderResumedEvent(Id, NextDueDate));
    }

    /// <summary>
    /// The payment is added before the cycle sum is taken, so it counts toward its own cycle, and
    /// Math.Abs makes signs irrelevant. With an estimate of 100, paying 40 leaves the due date
    /// alone, and a later 60 reaches 100 and advances it. An overpayment does not carry into the
    /// next cycle, because the sum filters on DueDate.
    /// </summary>
    public BillPayment MarkAsPaid(Money actualAmount, DateOnly paidDate, PaymentMethod method, TransactionId? linkedTransactionId = null, string? notes = null)
    {
        Guard.NotNull(actualAmount);
        Guard.Require(!actualAmount.IsZero, "Payment amount cannot be zero.");

        // Stamping the payment with the current NextDueDate is what lets the cycle sums and
        // RemovePayment find its cycle later.
        var payment = BillPayment.Create(Id, NextDueDate, paidDate, actualAmount, method, linkedTransactionId, notes);
        _payments.Add(payment);

        LastPaidDate = paidDate;

        decimal paidThisCycle = _payments.Where(p => p.DueDate == NextDueDate).Sum(p => Math.Abs(p.Amount.Amount));
        bool isPaidInFull = paidThisCycle >= Math.Abs(EstimatedAmount.Amount);

        if (isPaidInFull)
        {
            // CalculateNextDueDate throws for OneTime, so a fully paid one-time bill is
            // deactivated instead and raises the paused event.
            if (Frequency == ScheduleFrequency.OneTime)
            {
                IsActive = false;
                AddDomainEvent(new Billing.Events.BillReminderPausedEvent(Id));
            }
            else
            {
                AdvanceToNextDueDate();
            }
        }

        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillPaymentRecordedEvent(Id, payment.Id, actualAmount, paidDate));
        
        return payment;
    }

    /// <summary>
    /// Computed the same way as in MarkAsPaid and expressed in the estimate's currency.
    /// </summary>
    public Money AmountPaidThisCycle
    {
        get
        {
            decimal paidThisCycle = _payments.Where(p => p.DueDate == NextDueDate).Sum(p => Math.Abs(p.Amount.Amount));
            return new Money(paidThisCycle, EstimatedAmount.Currency);
        }
    }

    public Money AmountRemainingThisCycle
    {
        get
        {
            // Clamped at zero: an estimate of 100 with 120 paid gives 0, not -20.
            decimal remaining = Math.Abs(EstimatedAmount.Amount) - AmountPaidThisCycle.Amount;
            return new Money(Math.Max(0, remaining), EstimatedAmount.Currency);
        }
    }

    /// <summary>
    /// True only strictly between nothing paid and the full estimate, so 0 or 100 paid of 100 both
    /// give false.
    /// </summary>
    public bool IsPartiallyPaid => AmountPaidThisCycle.Amount > 0 && AmountPaidThisCycle.Amount < Math.Abs(EstimatedAmount.Amount);

    /// <summary>
    /// Returns false, with no version change and no event, when no payment has the given id.
    /// </summary>
    public bool RemovePayment(BillPaymentId paymentId)
    {
        var payment = _payments.FirstOrDefault(p => p.Id == paymentId);
        if (payment == null)
            return false;

        var removedDueDate = payment.DueDate;
        _payments.Remove(payment);

        // Rebuilt from the latest remaining PaidDate, and null once no payments remain.
        LastPaidDate = _payments.MaxBy(p => p.PaidDate)?.PaidDate;

        decimal estimatedAmount = Math.Abs(EstimatedAmount.Amount);
        bool stateRevertedBecauseRemove = false;

        // A one-time bill never changes NextDueDate, so the only thing to reverse is deactivation,
        // which happens when the payments left for that date fall below the estimate.
        if (Frequency == ScheduleFrequency.OneTime)
        {
            if (!IsActive)
            {
                var paidForRemovedCycle = _payments.Where(p => p.DueDate == NextDueDate).Sum(p => Math.Abs(p.Amount.Amount));
                if (paidForRemovedCycle < estimatedAmount)
                {
                    IsActive = true;
                    stateRevertedBecauseRemove = true;
                }
            }
        }
        else
        {
            // Only a payment from an earlier, already-advanced cycle can have moved the due date.
            // Example: with an estimate of 100, the cycle due on the 1st was paid 100 and the date
            // moved a month on; removing that payment leaves 0 for the 1st, so NextDueDate returns
            // to it.
            if (removedDueDate < NextDueDate)
            {
                var paidForRemovedCycle = _payments.Where(p => p.DueDate == removedDueDate).Sum(p => Math.Abs(p.Amount.Amount));
                if (paidForRemovedCycle < estimatedAmount)
                {
                    NextDueDate = removedDueDate;
                    stateRevertedBecauseRemove = true;
                }
            }
        }

        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillPaymentRemovedEvent(Id, paymentId, removedDueDate, stateRevertedBecauseRemove));
        
        return true;
    }

    /// <summary>
    /// Sets the date as given without aligning it to DayOfMonth or DayOfWeek; the next advance
    /// starts from this date.
    /// </summary>
    public void SetNextDueDate(DateOnly nextDueDate)
    {
        if (NextDueDate == nextDueDate)
            return;

        NextDueDate = nextDueDate;
        IncrementVersion();
        AddDomainEvent(new Billing.Events.BillReminderUpdatedEvent(Id, "NextDueDate"));
    }

    // ==================== CALCULATIONS ====================

    private void AdvanceToNextDueDate()
    {
        NextDueDate = CalculateNextDueDate(NextDueDate);
    }

    /// <summary>
    /// Daily adds Interval days, Annually Interval years and Quarterly Interval*3 months. BiWeekly
    /// adds a fixed 14 days, and any unlisted frequency adds Interval months.
    /// </summary>
    private DateOnly CalculateNextDueDate(DateOnly afterDate)
    {
        return Frequency switch
        {
            ScheduleFrequency.Daily => afterDate.AddDays(Interval),
            ScheduleFrequency.Weekly => CalculateNextWeekly(afterDate),
            ScheduleFrequency.BiWeekly => afterDate.AddDays(14),
            ScheduleFrequency.Monthly => CalculateNextMonthly(afterDate),
            ScheduleFrequency.Quarterly => CalculateNextMonthly(afterDate, 3),
            ScheduleFrequency.Annually => afterDate.AddYears(Interval),
            ScheduleFrequency.OneTime => throw new InvalidOperationException("One-time bill reminders do not have a next due date."),
            _ => afterDate.AddMonths(Interval),
        };
    }

    /// <summary>
    /// Adds Interval weeks, then moves forward to DayOfWeek if set. Example: landing on a Wednesday
    /// (3) with a Friday (5) target gives (5-3+7)%7 = 2, which is Friday; a Monday target gives
    /// (1-3+7)%7 = 5, the following Monday.
    /// </summary>
    private DateOnly CalculateNextWeekly(DateOnly afterDate)
    {
        var result = afterDate.AddDays(Interval * 7);

        if (DayOfWeek.HasValue)
        {
            var daysUntilTarget = ((int)DayOfWeek.Value - (int)result.DayOfWeek + 7) % 7;
            if (daysUntilTarget == 0 && result <= afterDate)
                daysUntilTarget = 7;
            result = result.AddDays(daysUntilTarget);
        }

        return result;
    }

    /// <summary>
    /// Adds Interval*monthsMultiplier months, then places the day on DayOfMonth or else on
    /// afterDate's day. With DayOfMonth 31, a 30-day month gives the 30th and the next 31-day month
    /// gives the 31st again.
    /// </summary>
    private DateOnly CalculateNextMonthly(DateOnly afterDate, int monthsMultiplier = 1)
    {
        var result = afterDate.AddMonths(Interval * monthsMultiplier);

        if (DayOfMonth.HasValue)
        {
            return GetDayOfMonth(result.Year, result.Month, DayOfMonth.Value);
        }

        return GetDayOfMonth(result.Year, result.Month, afterDate.Day);
    }

    /// <summary>
    /// -1 selects the last day; any larger day is clamped, so 31 in a 30-day month gives 30.
    /// </summary>
    private static DateOnly GetDayOfMonth(int year, int month, int dayOfMonth)
    {
        var daysInMonth = DateTime.DaysInMonth(year, month);

        if (dayOfMonth == -1)
        {
            return new DateOnly(year, month, daysInMonth);
        }

        var actualDay = Math.Min(dayOfMonth, daysInMonth);
        return new DateOnly(year, month, actualDay);
    }

    /// <summary>
    /// Only dates strictly before today, taken from the local clock, count; an inactive bill is
    /// never overdue.
    /// </summary>
    public bool IsOverdue
    {
        get
        {
            if (!IsActive)
                return false;

            var today = DateOnly.FromDateTime(DateTime.Today);
            return NextDueDate < today;
        }
    }

    public bool IsDueToday
    {
        get
        {
            if (!IsActive)
                return false;

            var today = DateOnly.FromDateTime(DateTime.Today);
            return NextDueDate == today;
        }
    }

    /// <summary>
    /// The window runs from ReminderDate through the due date inclusive; with ReminderDaysBefore 0
    /// it covers only the due day.
    /// </summary>
    public bool ShouldShowReminder
    {
        get
        {
            if (!IsActive)
                return false;

            var today = DateOnly.FromDateTime(DateTime.Today);
            var reminderDate = ReminderDate;

            return reminderDate <= today && NextDueDate >= today;
        }
    }

    /// <summary>
    /// Negative once the due date has passed, and unlike the flags above it ignores IsActive.
    /// </summary>
    public int DaysUntilDue
    {
        get
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            return NextDueDate.DayNumber - today.DayNumber;
        }
    }

    public int DaysOverdue
    {
        get
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            if (NextDueDate >= today) return 0;
            return today.DayNumber - NextDueDate.DayNumber;
        }
    }

    /// <summary>
    /// Checks run in priority order, so an overdue bill is never reported as DueSoon; DueSoon
    /// covers 1 to 7 days ahead.
    /// </summary>
    public BillStatus Status
    {
        get
        {
            if (!IsActive)
                return BillStatus.Inactive;
            if (IsOverdue)
                return BillStatus.Overdue;
            if (IsDueToday)
                return BillStatus.DueToday;
            if (DaysUntilDue <= 7)
                return BillStatus.DueSoon;
            return BillStatus.Upcoming;
        }
    }

    /// <summary>
    /// An empty history gives null amounts and zero counts. Otherwise Average, Min and Max use the
    /// stored payment amounts, without the absolute values used in the cycle sums.
    /// </summary>
    public PaymentStatistics GetPaymentStatistics()
    {
        if (_payments.Count == 0)
        {
            return new PaymentStatistics(null, null, null, 0, 0, 0);
        }

        var amounts = _payments.Select(p => p.Amount).ToList();
        return new PaymentStatistics(
            Average: amounts.Average(),
            Min: amounts.Min(),
            Max: amounts.Max(),
            TotalPayments: _payments.Count,
            OnTimePayments: OnTimePayments,
            LatePayments: LatePayments
        );
    }
}

/// <summary>
/// The amount fields are null only when there are no payments, and the counts are then 0.
/// </summary>
public record PaymentStatistics(
    Money? Average,
    Money? Min,
    Money? Max,
    int TotalPayments,
    int OnTimePayments,
    int LatePayments
);
