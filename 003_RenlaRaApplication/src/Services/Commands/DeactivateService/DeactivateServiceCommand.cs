using MediatR;

namespace RenlaRa.Application.Services.Commands.DeactivateService;

/// <summary>
/// Command to deactivate a service.
/// </summary>
public record DeactivateServiceCommand(Guid ServiceId) : IRequest<Unit>;
