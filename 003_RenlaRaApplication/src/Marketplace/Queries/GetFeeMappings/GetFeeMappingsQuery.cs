/*
 * Requests fee mappings as DTOs, with an optional marketplace platform that defaults to null.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeMappings;

public record GetFeeMappingsQuery(MarketplacePlatform? Platform = null) : IQuery<IReadOnlyList<FeeMappingDto>>;
