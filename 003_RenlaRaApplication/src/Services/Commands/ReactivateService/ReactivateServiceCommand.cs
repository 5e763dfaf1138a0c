using MediatR;

namespace RenlaRa.Application.Services.Commands.ReactivateService;

/// <summary>
/// Command to reactivate a service.
/// </summary>
public record ReactivateServiceCommand(Guid ServiceId) : IRequest<Unit>;
