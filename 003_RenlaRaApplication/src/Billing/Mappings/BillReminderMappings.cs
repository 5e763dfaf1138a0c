/*
 * Turns billing domain objects into DTOs. A bill reminder becomes a flat DTO that holds its
 * converted payments and, once any payment exists, its converted payment statistics. A list of
 * bills can also be reduced to an upcoming-bills summary, which counts and totals overdue, week
 * and month groups and lists every bill as a DTO.
 */
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Billing.Mappings;

public static class BillReminderMappings
{
    /// <summary>
    /// The bill supplies only the suggested account and category ids, and their names come from the
    /// optional entities the caller passes, so omitting them gives null names even when the ids are
    /// set. Statistics are built only when PaymentCount is above zero, so a bill with no payments
    /// has null Statistics rather than an empty object.
    /// </summary>
    public static BillReminderDto ToDto(this BillReminder bill, Domain.Accounts.Account? suggestedAccount = null, Domain.Categorization.Category? suggestedCategory = null) =>
        new()
        {
            Id = bill.Id.Value,
            Payee = bill.Payee,
            EstimatedAmount = bill.EstimatedAmount.Amount,
            CurrencyCode = bill.EstimatedAmount.Currency.Code,
            AmountVaries = bill.AmountVaries,
            Frequency = bill.Frequency,
            FrequencyDisplayName = bill.Frequency.GetDisplayName(),
            Interval = bill.Interval,
            NextDueDate = bill.NextDueDate,
            DayOfMonth = bill.DayOfMonth,
            DayOfWeek = bill.DayOfWeek,
            ReminderDaysBefore = bill.ReminderDaysBefore,
            ReminderDate = bill.ReminderDate,
            SuggestedAccountId = bill.SuggestedAccountId?.Value,
            SuggestedAccountName = suggestedAccount?.Name,
            SuggestedCategoryId = bill.SuggestedCategoryId?.Value,
            SuggestedCategoryName = suggestedCategory?.Name,
            IsAutoPay = bill.IsAutoPay,
            PaymentUrl = bill.PaymentUrl,
            Notes = bill.Notes,
            IsBusiness = bill.IsBusiness,
            IsActive = bill.IsActive,
            LastPaidDate = bill.LastPaidDate,
            Status = bill.Status,
            StatusDisplayName = GetStatusDisplayName(bill.Status),
            IsOverdue = bill.IsOverdue,
            IsDueToday = bill.IsDueToday,
            DaysUntilDue = bill.DaysUntilDue,
            DaysOverdue = bill.DaysOverdue,
            AmountPaidThisCycle = bill.AmountPaidThisCycle.Amount,
            AmountRemainingThisCycle = bill.AmountRemainingThisCycle.Amount,
            IsPartiallyPaid = bill.IsPartiallyPaid,
            PaymentCount = bill.PaymentCount,
            OnTimePayments = bill.OnTimePayments,
            LatePayments = bill.LatePayments,
            CreatedAt = bill.CreatedAt,
            ModifiedAt = bill.ModifiedAt,
            Payments = bill.Payments.Select(p => p.ToDto()).ToList(),
            Statistics = bill.PaymentCount > 0 ? bill.GetPaymentStatistics().ToDto() : null
        };

    public static BillPaymentDto ToDto(this BillPayment payment) =>
        new()
        {
            Id = payment.Id.Value,
            BillReminderId = payment.BillReminderId.Value,
            DueDate = payment.DueDate,
            PaidDate = payment.PaidDate,
            Amount = payment.Amount.Amount,
            CurrencyCode = payment.Amount.Currency.Code,
            Method = payment.Method,
            MethodDisplayName = payment.Method.GetDisplayName(),
            LinkedTransactionId = payment.LinkedTransactionId?.Value,
            Notes = payment.Notes,
            IsOnTime = payment.IsOnTime,
            DaysLate = payment.DaysLate,
            CreatedAt = payment.CreatedAt
        };

    /// <summary>
    /// Average, Min and Max are nullable on the statistics, and each one that is absent maps to a
    /// null amount.
    /// </summary>
    public static PaymentStatisticsDto ToDto(this PaymentStatistics stats) =>
        new()
        {
            AverageAmount = stats.Average?.Amount,
            MinAmount = stats.Min?.Amount,
            MaxAmount = stats.Max?.Amount,
            TotalPayments = stats.TotalPayments,
            OnTimePayments = stats.OnTimePayments,
            LatePayments = stats.LatePayments
        };

    /// <summary>
    /// Any value without a label here falls back to the enum member's name through ToString.
    /// </summary>
    private static string GetStatusDisplayName(BillStatus status) => status switch
    {
        BillStatus.Overdue => "Overdue",
        BillStatus.DueToday => "Due Today",
        BillStatus.DueSoon => "Due Soon",
        BillStatus.Upcoming => "Upcoming",
        BillStatus.Inactive => "Inactive",
        _ => status.ToString()
    };

    public static UpcomingBillsSummaryDto ToUpcomingSummary(this IReadOnlyList<BillReminder> bills, DateOnly today)
    {
        // Both windows include both ends. With today as 1 March, weekEnd is 8 March and monthEnd
        // is 31 March, so a bill due on 8 March is counted in both the week and the month groups.
        var weekEnd = today.AddDays(7);
        var monthEnd = today.AddDays(30);

        // Overdue uses the bill's own flag rather than comparing NextDueDate with today.
        var overdueBills = bills.Where(b => b.IsOverdue).ToList();
        var dueThisWeek = bills.Where(b => b.NextDueDate >= today && b.NextDueDate <= weekEnd).ToList();
        // The month group contains every bill already in the week group, so their counts and
        // amounts overlap instead of splitting the bills between them.
        var dueThisMonth = bills.Where(b => b.NextDueDate >= today && b.NextDueDate <= monthEnd).ToList();

        // Totals add the amount still remaining in the current cycle, so a partly paid bill adds
        // only what is still owed. The full list puts overdue bills first, then sorts by due date,
        // and maps each bill without suggested account or category names.
        return new UpcomingBillsSummaryDto
        {
            Overdue = overdueBills.Count,
            OverdueAmount = overdueBills.Sum(b => b.AmountRemainingThisCycle.Amount),
            DueThisWeek = dueThisWeek.Count,
            AmountDueThisWeek = dueThisWeek.Sum(b => b.AmountRemainingThisCycle.Amount),
            DueThisMonth = dueThisMonth.Count,
            AmountDueThisMonth = dueThisMonth.Sum(b => b.AmountRemainingThisCycle.Amount),
            UpcomingBills = bills
                .OrderBy(b => b.IsOverdue ? 0 : 1)
                .ThenBy(b => b.NextDueDate)
                .Select(b => b.ToDto())
                .ToList()
        };
    }
}
