using MediatR;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Application.AI.Queries.GetHardwareCapabilities;

/// <summary>
/// Handler for getting hardware capabilities.
/// </summary>
public class GetHardwareCapabilitiesQueryHandler 
    : IRequestHandler<GetHardwareCapabilitiesQuery, HardwareCapabilitiesDto>
{
    private readonly IHardwareDetectionService _hardwareDetectionService;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetHardwareCapabilitiesQueryHandler"/> class.
    /// </summary>
    /// <param name="hardwareDetectionService">The hardware detection service.</param>
    public GetHardwareCapabilitiesQueryHandler(IHardwareDetectionService hardwareDetectionService)
    {
        _hardwareDetectionService = hardwareDetectionService;
    }

    /// <inheritdoc />
    public Task<HardwareCapabilitiesDto> Handle(
        GetHardwareCapabilitiesQuery request, 
        CancellationToken cancellationToken)
    {
        // Detection runs synchronously, so the token is never observed and the result is wrapped
        // in a completed task.
        var capabilities = _hardwareDetectionService.GetCapabilities();
        // The service already returns the DTO shape, so no mapping happens in this handler.
        return Task.FromResult(capabilities);
    }
}
