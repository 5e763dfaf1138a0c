/*
 * Groups a bill reminder's settings with its current-period status, payment progress and payment
 * history in one immutable record; it computes nothing itself, so every value is whatever the code
 * building it supplies.
 */
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Billing.DTOs;

/// <summary>
/// Comprehensive DTO for bill reminder with payment history.
/// </summary>
public record BillReminderDto
{
    public Guid Id { get; init; }

    // Payee Information
    public string Payee { get; init; } = string.Empty;

    // Amount
    public decimal EstimatedAmount { get; init; }
    /// <summary>
    /// Defaults to "USD" when the initializer leaves it unset, while the other non-nullable strings
    /// default to empty rather than null.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    public bool AmountVaries { get; init; }

    // Schedule
    public ScheduleFrequency Frequency { get; init; }
    /// <summary>
    /// Kept as a separate string next to Frequency; the record does not derive it, so the two agree
    /// only if the builder sets both.
    /// </summary>
    public string FrequencyDisplayName { get; init; } = string.Empty;
    public int Interval { get; init; }
    public DateOnly NextDueDate { get; init; }
    /// <summary>
    /// Both are nullable, so a schedule can leave either one unset.
    /// </summary>
    public int? DayOfMonth { get; init; }
    public DayOfWeek? DayOfWeek { get; init; }

    // Reminder
    public int ReminderDaysBefore { get; init; }
    public DateOnly ReminderDate { get; init; }

    // Default Selections
    public Guid? SuggestedAccountId { get; init; }
    public string? SuggestedAccountName { get; init; }
    public Guid? SuggestedCategoryId { get; init; }
    public string? SuggestedCategoryName { get; init; }

    // Automatic Payment
    public bool IsAutoPay { get; init; }
    public string? PaymentUrl { get; init; }

    // Additional
    public string? Notes { get; init; }
    public bool IsBusiness { get; init; }
    public bool IsActive { get; init; }
    public DateOnly? LastPaidDate { get; init; }

    // Status (for current period)
    public BillStatus Status { get; init; }
    /// <summary>
    /// Like FrequencyDisplayName, this is supplied separately from Status.
    /// </summary>
    public string StatusDisplayName { get; init; } = string.Empty;
    public bool IsOverdue { get; init; }
    public bool IsDueToday { get; init; }
    public int DaysUntilDue { get; init; }
    public int DaysOverdue { get; init; }

    // Payment Progress (current period)
    public decimal AmountPaidThisCycle { get; init; }
    /// <summary>
    /// Not computed from EstimatedAmount and AmountPaidThisCycle here, so the builder must fill
    /// these in consistently.
    /// </summary>
    public decimal AmountRemainingThisCycle { get; init; }
    public bool IsPartiallyPaid { get; init; }

    // Payment History
    public int PaymentCount { get; init; }
    public int OnTimePayments { get; init; }
    public int LatePayments { get; init; }

    // Audit
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }

    // Payments
    public IReadOnlyList<BillPaymentDto> Payments { get; init; } = [];
    public PaymentStatisticsDto? Statistics { get; init; }
}
