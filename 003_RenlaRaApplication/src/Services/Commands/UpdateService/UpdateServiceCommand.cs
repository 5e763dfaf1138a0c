using MediatR;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Application.Services.Commands.UpdateService;

/// <summary>
/// Command to update an existing service.
/// </summary>
public record UpdateServiceCommand(UpdateServiceRequest Request) : IRequest<Unit>;
