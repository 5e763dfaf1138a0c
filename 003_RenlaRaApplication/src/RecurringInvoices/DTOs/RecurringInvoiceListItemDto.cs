/*
 * Holds one recurring invoice's summary row for a list view in a record whose properties are
 * init-only, so they are set once by whoever builds it. It has no logic: each display string and
 * status flag is stored as given, not computed from the enum values beside it.
 */
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Data transfer object for recurring invoice list view.
/// </summary>
public record RecurringInvoiceListItemDto
{
    public Guid Id { get; init; }
    public Guid CustomerId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public ScheduleFrequency Frequency { get; init; }
    public string FrequencyDisplayName { get; init; } = string.Empty;
    public RecurringInvoiceStatus Status { get; init; }
    public string StatusDisplayName { get; init; } = string.Empty;
    public string StatusColor { get; init; } = string.Empty;
    /// <summary>
    /// A calendar day with no time of day, unlike PausedDate and ModifiedAt below.
    /// </summary>
    public DateOnly NextGenerationDate { get; init; }
    public int DaysUntilNextGeneration { get; init; }
    public decimal Total { get; init; }
    public bool AutoSend { get; init; }
    public int GeneratedCount { get; init; }
    public bool IsActive { get; init; }
    public bool IsPaused { get; init; }
    public bool HasEnded { get; init; }
    public DateTime? PausedDate { get; init; }
    public DateTime ModifiedAt { get; init; }
}
