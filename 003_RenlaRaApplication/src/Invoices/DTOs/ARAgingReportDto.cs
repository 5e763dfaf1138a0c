namespace RenlaRa.Application.Invoices.DTOs;

/// <summary>
/// Data transfer object representing the Accounts Receivable Aging report.
/// </summary>
public record ARAgingReportDto
{
    /// <summary>The date as of which the report was generated.</summary>
    public DateTime AsOfDate { get; init; }

    /// <summary>Total outstanding AR balance.</summary>
    public decimal TotalOutstanding { get; init; }

    /// <summary>Total amount in current (not overdue) bucket.</summary>
    public decimal TotalCurrent { get; init; }

    /// <summary>Total amount 1-30 days overdue.</summary>
    public decimal Total1To30Days { get; init; }

    /// <summary>Total amount 31-60 days overdue.</summary>
    public decimal Total31To60Days { get; init; }

    /// <summary>Total amount 61-90 days overdue.</summary>
    public decimal Total61To90Days { get; init; }

    /// <summary>Total amount over 90 days overdue.</summary>
    public decimal TotalOver90Days { get; init; }

    /// <summary>Aging breakdown by customer.</summary>
    public IReadOnlyList<ARAgingCustomerDto> CustomerBreakdown { get; init; } = [];

    /// <summary>Detailed invoice breakdown.</summary>
    public IReadOnlyList<ARAgingInvoiceDto> Invoices { get; init; } = [];
}
