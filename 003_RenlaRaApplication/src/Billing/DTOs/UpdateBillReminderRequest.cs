/*
 * Holds the replacement values for an existing bill reminder; its properties and defaults match
 * the create request, but the two are separate records, so a change to one does not reach the
 * other.
 */
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Billing.DTOs;

/// <summary>Body for updating an existing bill reminder.</summary>
public record UpdateBillReminderRequest
{
    /// <summary>
    /// Required members must be set at construction; the compiler rejects an object initializer
    /// that omits one.
    /// </summary>
    public required string Payee { get; init; }
    public required decimal EstimatedAmount { get; init; }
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
