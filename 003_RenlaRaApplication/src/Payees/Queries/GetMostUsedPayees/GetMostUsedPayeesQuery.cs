/*
 * Request record for the most-used payees, with a limit of 50 by default.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Application.Payees.Queries.GetMostUsedPayees;

public record GetMostUsedPayeesQuery(int Limit = 50) : IQuery<IReadOnlyList<PayeeSuggestionDto>>;
