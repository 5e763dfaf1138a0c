/*
 * Request that selects which securities to list, by default only the active ones.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetAllSecurities;

public record GetAllSecuritiesQuery : IRequest<IReadOnlyList<SecurityDto>>
{
    public bool IncludeInactive { get; init; } = false;
}
