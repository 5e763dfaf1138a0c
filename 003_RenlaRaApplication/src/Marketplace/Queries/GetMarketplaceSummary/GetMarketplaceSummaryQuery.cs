/*
 * Parameterless query requesting a read-only list of marketplace summary DTOs.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetMarketplaceSummary;

public record GetMarketplaceSummaryQuery : IQuery<IReadOnlyList<MarketplaceSummaryDto>>;
