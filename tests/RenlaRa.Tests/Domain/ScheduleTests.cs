/*
 * Tests the dates and statuses produced by loan amortization, recurring invoices and scheduled
 * transactions after each sequence of method calls.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Scheduling;
using Xunit;

namespace RenlaRa.Tests.Domain;

public class ScheduleTests
{
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);

    [Fact]
    public void Biweekly_loan_with_a_rate_change_keeps_paying_it_off_over_the_remaining_term()
    {
        var start = new DateOnly(2020, 1, 1);
        var rateChange = new LoanRatePeriod { EffectiveDate = new DateOnly(2025, 1, 1), InterestRate = 8m };

        // A 100,000 loan at 6% with 360 as the term, paid biweekly from 2020, with the rate rising
        // to 8% in 2025; a leftover lump at the end would be at least twice the payment before it.
        var schedule = LoanAmortizationCalculator.GenerateSchedule(
            100_000m, 6m, 360, start, "BiWeekly", null, [rateChange], 0m, 0m);

        // The last payment is an ordinary one, not the balance left over.
        Assert.True(schedule[^1].PaymentAmount < 2 * schedule[^2].PaymentAmount,
            $"last payment {schedule[^1].PaymentAmount} after {schedule[^2].PaymentAmount}");
    }

    [Fact]
    public void Biweekly_recurring_invoice_comes_every_fourteen_days()
    {
        var schedule = RecurringInvoice.Create(CustomerId.New(), "Cleaning", ScheduleFrequency.BiWeekly, Today);

        // The start date itself is expected as the first generation date, followed by steps of 14
        // days.
        Assert.Equal([Today, Today.AddDays(14), Today.AddDays(28)], schedule.PreviewNextGenerationDates(3));
    }

    [Fact]
    public void Recurring_invoice_resumed_after_its_end_date_is_completed()
    {
        // The end date lies ten days in the past, so the test expects Resume to mark the schedule
        // Completed rather than active.
        var schedule = RecurringInvoice.Create(CustomerId.New(), "Rent", ScheduleFrequency.Monthly, Today.AddDays(-60));
        schedule.SetEndDate(Today.AddDays(-10));
        schedule.Pause();

        schedule.Resume();

        Assert.Equal(RecurringInvoiceStatus.Completed, schedule.Status);
    }

    [Fact]
    public void Changing_a_schedule_keeps_its_first_occurrence_and_does_not_repeat_the_last()
    {
        // Days until the next Monday (0 if today is one) plus 7; on a Wednesday, (1 - 3 + 7) % 7 =
        // 5, so the date is 12 days away.
        var monday = Today.AddDays(7 + ((int)DayOfWeek.Monday - (int)Today.DayOfWeek + 7) % 7);
        var weekly = ScheduledTransaction.Create(AccountId.New(), "Gym", Money.USD(-20m), ScheduleFrequency.Weekly, monday);

        weekly.SetDayOfWeek(DayOfWeek.Monday);
        Assert.Equal(monday, weekly.NextDueDate);

        weekly.SetDayOfWeek(DayOfWeek.Friday);
        // Moving the weekday to Friday shifts the due date within the same week.
        Assert.Equal(monday.AddDays(4), weekly.NextDueDate);

        var daily = ScheduledTransaction.Create(AccountId.New(), "Parking", Money.USD(-5m), ScheduleFrequency.Daily, Today);
        daily.SetInterval(3);
        daily.RecordGeneration(Today);

        // After a generation on Today, shrinking the interval to 1 must give Today + 1, not Today
        // again.
        daily.SetInterval(1);

        Assert.Equal(Today.AddDays(1), daily.NextDueDate);
    }
}
