/*
 * Asks for a monthly fee trends report over an optional date range, optionally for one marketplace
 * account.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeTrendsReport;

public record GetFeeTrendsReportQuery(
    DateOnly? StartDate = null,
    DateOnly? EndDate = null,
    Guid? MarketplaceAccountId = null) : IQuery<FeeTrendsReportDto>;
