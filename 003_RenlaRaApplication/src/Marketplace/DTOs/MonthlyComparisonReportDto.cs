using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>Monthly-snapshot DTO used in the Monthly Comparison Report.</summary>
public partial record MonthlySnapshotDto
{
    /// <summary>Calendar year of the snapshot.</summary>
    public int Year { get; init; }

    /// <summary>Calendar month (1–12).</summary>
    public int Month { get; init; }

    /// <summary>Formatted label for the month.</summary>
    public string Label { get; init; } = null!;

    /// <summary>Gross sales for the month.</summary>
    public decimal GrossSales { get; init; }

    /// <summary>Total platform fees for the month.</summary>
    public decimal TotalFees { get; init; }

    /// <summary>Total refunds for the month.</summary>
    public decimal Refunds { get; init; }

    /// <summary>Total shipping costs for the month.</summary>
    public decimal ShippingCosts { get; init; }

    /// <summary>Net profit for the month.</summary>
    public decimal NetProfit { get; init; }

    /// <summary>Net-profit margin as a percentage.</summary>
    public decimal MarginPercent { get; init; }

    /// <summary>Number of settlements in the month.</summary>
    public int SettlementCount { get; init; }

    /// <summary>Number of order lines in the month.</summary>
    public int OrderCount { get; init; }

    /// <summary>Gross-sales delta vs prior month (null for first month).</summary>
    public decimal? GrossSalesDelta { get; init; }

    /// <summary>Gross-sales delta as a percentage (null for first month).</summary>
    public decimal? GrossSalesDeltaPercent { get; init; }

    /// <summary>Net-profit delta vs prior month (null for first month).</summary>
    public decimal? NetProfitDelta { get; init; }

    /// <summary>Net-profit delta as a percentage (null for first month).</summary>
    public decimal? NetProfitDeltaPercent { get; init; }

    /// <summary>Margin delta vs prior month as percentage points (null for first month).</summary>
    public decimal? MarginDelta { get; init; }
}

/// <summary>Report DTO summarising monthly performance over a date range with per-month sales, profit, and margin, plus year-to-date aggregates.</summary>
public record MonthlyComparisonReportDto
{
    /// <summary>Ordered monthly snapshots.</summary>
    public IReadOnlyList<MonthlySnapshotDto> Months { get; init; } = Array.Empty<MonthlySnapshotDto>();

    /// <summary>Aggregate YTD snapshot across the whole range.</summary>
    public MonthlySnapshotDto YearToDate { get; init; } = null!;

    /// <summary>Range start.</summary>
    public DateOnly StartDate { get; init; }

    /// <summary>Range end.</summary>
    public DateOnly EndDate { get; init; }
}
