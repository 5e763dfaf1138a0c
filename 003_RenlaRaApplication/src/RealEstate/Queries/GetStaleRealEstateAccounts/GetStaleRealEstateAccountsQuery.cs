/*
 * Carries no parameters and asks for the Guids of real-estate accounts needing revaluation.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Queries.GetStaleRealEstateAccounts;

public record GetStaleRealEstateAccountsQuery : IQuery<IReadOnlyList<Guid>>;
