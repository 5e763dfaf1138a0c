using MediatR;

namespace RenlaRa.Application.Investments.Commands.DeleteSecurity;

/// <summary>
/// Command for deleting a security.
/// </summary>
public record DeleteSecurityCommand : IRequest<bool>
{
    /// <summary>
    /// Security's unique identifier.
    /// </summary>
    public Guid SecurityId { get; init; }
}
