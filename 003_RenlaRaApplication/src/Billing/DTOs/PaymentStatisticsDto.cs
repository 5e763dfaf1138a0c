/*
 * Record of payment aggregates whose on-time percentage is derived from its counts each time it is
 * read.
 */
namespace RenlaRa.Application.Billing.DTOs;

public record PaymentStatisticsDto
{
    public decimal? AverageAmount { get; init; }
    public decimal? MinAmount { get; init; }
    public decimal? MaxAmount { get; init; }
    public int TotalPayments { get; init; }
    public int OnTimePayments { get; init; }
    public int LatePayments { get; init; }

    /// <summary>
    /// A zero total gives 0 instead of dividing by zero; for example, 7 of 9 on time gives 77.8.
    /// </summary>
    public decimal OnTimePercentage => TotalPayments > 0 ? Math.Round((decimal)OnTimePayments / TotalPayments * 100, 1) : 0;
}
