using MediatR;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Application.Services.Commands.DuplicateService;

/// <summary>
/// Command to duplicate an existing service.
/// </summary>
public record DuplicateServiceCommand(DuplicateServiceRequest Request) : IRequest<Guid>;
