/*
 * Holds the fields a caller supplies to create a bill reminder as an immutable record, with the
 * schedule frequency type drawn from the scheduling domain.
 */
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Billing.DTOs;

/// <summary>Body for creating a bill reminder.</summary>
public record CreateBillReminderRequest
{
    public required string Payee { get; init; }
    public required decimal EstimatedAmount { get; init; }
    /// <summary>
    /// Defaults of USD, an interval of 1 and 5 reminder days apply whenever the creator leaves
    /// these properties unset.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    public bool AmountVaries { get; init; }
    public required ScheduleFrequency Frequency { get; init; }
    public int Interval { get; init; } = 1;
    public required DateOnly NextDueDate { get; init; }
    public int? DayOfMonth { get; init; }
    public DayOfWeek? DayOfWeek { get; init; }
    public int ReminderDaysBefore { get; init; } = 5;
    public Guid? SuggestedAccountId { get; init; }
    public Guid? SuggestedCategoryId { get; init; }
    public bool IsAutoPay { get; init; }
    public string? PaymentUrl { get; init; }
    public string? Notes { get; init; }
    public bool IsBusiness { get; init; }
}
