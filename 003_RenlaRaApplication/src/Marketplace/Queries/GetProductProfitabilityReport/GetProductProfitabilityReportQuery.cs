/*
 * Query for the product profitability report, whose start date, end date and marketplace account
 * may each be left null.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetProductProfitabilityReport;

public record GetProductProfitabilityReportQuery(
    DateOnly? StartDate = null,
    DateOnly? EndDate = null,
    Guid? MarketplaceAccountId = null
) : IQuery<ProductProfitabilityReportDto>;
