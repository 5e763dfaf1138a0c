namespace RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Data transfer object for a recurring invoice line item.
/// </summary>
public record RecurringInvoiceLineItemDto
{
    /// <summary>
    /// Id and LineNumber are plain values here, and this record does not check whether either is
    /// unique within an invoice.
    /// </summary>
    public Guid Id { get; init; }
    public int LineNumber { get; init; }
    public Guid? ServiceId { get; init; }
    public string? ServiceName { get; init; }
    /// <summary>
    /// Defaults to an empty string instead of null, so a line built without a description still
    /// carries a non-null string.
    /// </summary>
    public string Description { get; init; } = string.Empty;
    public string? Details { get; init; }
    public decimal Quantity { get; init; }
    public string? UnitLabel { get; init; }
    public decimal Rate { get; init; }
    public decimal Amount { get; init; }
    public Guid? CategoryId { get; init; }
    public string? CategoryName { get; init; }
    public bool IsTaxable { get; init; }
    public bool IsFromService { get; init; }
    /// <summary>
    /// FormattedQuantity is a separate string from Quantity, and nothing here keeps the two in step
    /// when either is set.
    /// </summary>
    public string FormattedQuantity { get; init; } = string.Empty;

    /// <summary>
    /// Gets the installment total.
    /// </summary>
    public decimal? InstallmentTotal { get; init; }

    /// <summary>
    /// Gets the number of installments, or null if none.
    /// </summary>
    public int? InstallmentCount { get; init; }

    /// <summary>
    /// Indicates if descriptions should have numbering appended.
    /// </summary>
    public bool InstallmentAppendCounter { get; init; } = true;

    /// <summary>
    /// Gets the regular installment amount per billing.
    /// </summary>
    public decimal? InstallmentRegularAmount { get; init; }

    /// <summary>
    /// Gets the amount for the final installment.
    /// </summary>
    public decimal? InstallmentFinalAmount { get; init; }

    /// <summary>
    /// Gets the number of times this installment has been billed.
    /// </summary>
    public int InstallmentBilledCount { get; init; }

    /// <summary>
    /// Indicates whether the installment is finished.
    /// </summary>
    public bool IsInstallmentFinished { get; init; }

    /// <summary>
    /// Indicates whether the user dismissed the installment warning.
    /// </summary>
    public bool InstallmentWarningDismissed { get; init; }

    /// <summary>
    /// Gets a value indicating whether this is an installment line item.
    /// </summary>
    public bool IsInstallment => InstallmentCount.HasValue;
}
