/*
 * Asks for all property valuations recorded for one account, as a read-only list of DTOs.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.RealEstate.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Queries.GetPropertyValuations;

public record GetPropertyValuationsQuery(Guid AccountId) : IQuery<IReadOnlyList<PropertyValuationDto>>;
