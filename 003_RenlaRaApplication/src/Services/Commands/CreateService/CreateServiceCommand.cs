using MediatR;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Application.Services.Commands.CreateService;

/// <summary>
/// Command to create a new service.
/// </summary>
public record CreateServiceCommand(CreateServiceRequest Request) : IRequest<Guid>;
