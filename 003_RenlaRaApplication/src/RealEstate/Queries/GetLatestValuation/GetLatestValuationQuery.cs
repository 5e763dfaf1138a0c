/*
 * Asks for one account's most recent property valuation, answered as a DTO or null.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.RealEstate.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Queries.GetLatestValuation;

public record GetLatestValuationQuery(Guid AccountId) : IQuery<PropertyValuationDto?>;
