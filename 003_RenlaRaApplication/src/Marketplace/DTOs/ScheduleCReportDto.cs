using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>A single line mapping to a Schedule C field (1040 Business income).</summary>
public record ScheduleCLineDto
{
    /// <summary>
    /// Initialised with null!, so the compiler will not flag a DTO built without setting this line.
    /// </summary>
    public string ScheduleCLine { get; init; } = null!;
    public string Description { get; init; } = null!;
    public decimal Amount { get; init; }
}

/// <summary>Report DTO summarising income and expenses grouped by Schedule C line for a date range (US Schedule C / 1040).</summary>
public record ScheduleCReportDto
{
    /// <summary>
    /// Defaults to an empty list rather than null, so consumers can enumerate Lines without a null
    /// check when no Schedule C lines fall in the range.
    /// </summary>
    public IReadOnlyList<ScheduleCLineDto> Lines { get; init; } = Array.Empty<ScheduleCLineDto>();
    public decimal TotalIncome { get; init; }
    public decimal TotalExpenses { get; init; }
    public decimal NetBusinessIncome { get; init; }
    public DateOnly StartDate { get; init; }
    public DateOnly EndDate { get; init; }
}
