/*
 * Looks up one security by its raw Guid and returns it mapped to a SecurityDto, or null when the
 * repository finds none.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetSecurityById;

public record GetSecurityByIdQuery : IRequest<SecurityDto?>
{
    public Guid SecurityId { get; init; }
}

public class GetSecurityByIdQueryHandler : IRequestHandler<GetSecurityByIdQuery, SecurityDto?>
{
    private readonly ISecurityRepository _securityRepository;

    public GetSecurityByIdQueryHandler(ISecurityRepository securityRepository)
    {
        _securityRepository = securityRepository;
    }

    public async Task<SecurityDto?> Handle(GetSecurityByIdQuery request, CancellationToken cancellationToken)
    {
        // The Guid is wrapped in the domain SecurityId type because the repository lookup takes
        // that type, not a bare Guid.
        var securityId = new SecurityId(request.SecurityId);
        var security = await _securityRepository.GetByIdAsync(securityId, cancellationToken);

        // The null-conditional skips ToDto when nothing is found, so the caller gets null rather
        // than an error.
        return security?.ToDto();
    }
}
