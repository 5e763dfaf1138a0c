namespace RenlaRa.Application.RecurringInvoices.Queries.GetFinishedInstallmentRuns;

/// <summary>One summary row for a finished instalment plan.</summary>
public record FinishedInstallmentRunDto
{
    /// <summary>
    /// Identifies the recurring invoice; together with LineItemId it points at the plan's line
    /// item.
    /// </summary>
    public Guid RecurringInvoiceId { get; init; }

    /// <summary>The recurring invoice's name — its row's display name.</summary>
    public string ScheduleName { get; init; } = string.Empty;

    public Guid LineItemId { get; init; }

    /// <summary>
    /// Defaults to empty rather than null, like ScheduleName.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>The plan's summary total.</summary>
    public decimal Total { get; init; }

    /// <summary>How many instalments the plan has.</summary>
    public int Count { get; init; }
}
