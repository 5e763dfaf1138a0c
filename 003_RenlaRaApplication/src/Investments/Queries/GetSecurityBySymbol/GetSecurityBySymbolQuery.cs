/*
 * Fetches a security by its symbol string and returns its SecurityDto, or null when nothing
 * matches.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetSecurityBySymbol;

public record GetSecurityBySymbolQuery : IRequest<SecurityDto?>
{
    public required string Symbol { get; init; }
}

public class GetSecurityBySymbolQueryHandler : IRequestHandler<GetSecurityBySymbolQuery, SecurityDto?>
{
    private readonly ISecurityRepository _repository;

    public GetSecurityBySymbolQueryHandler(ISecurityRepository repository)
    {
        _repository = repository;
    }

    public async Task<SecurityDto?> Handle(GetSecurityBySymbolQuery request, CancellationToken cancellationToken)
    {
        // The symbol is passed exactly as given, with no trimming or case change here, so any
        // matching rules belong to the repository.
        var security = await _repository.GetBySymbolAsync(request.Symbol, cancellationToken);
        // When nothing is found, ToDto is skipped and null is returned.
        return security?.ToDto();
    }
}
