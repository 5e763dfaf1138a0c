using MediatR;

namespace RenlaRa.Application.Services.Commands.DeleteService;

/// <summary>
/// Command to delete a service.
/// Services that have been used cannot be deleted, only deactivated.
/// </summary>
public record DeleteServiceCommand(Guid ServiceId) : IRequest<Unit>;
