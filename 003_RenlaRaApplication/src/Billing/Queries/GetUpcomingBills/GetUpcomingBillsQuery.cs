using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Billing.Queries.GetUpcomingBills;

/// <summary>
/// Returns a summary of bills due within the next N days.
/// </summary>
public record GetUpcomingBillsQuery(int Days = 30) : IQuery<UpcomingBillsSummaryDto>;
