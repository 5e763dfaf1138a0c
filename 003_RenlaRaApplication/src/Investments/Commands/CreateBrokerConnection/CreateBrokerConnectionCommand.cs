using MediatR;

namespace RenlaRa.Application.Investments.Commands.CreateBrokerConnection;

/// <summary>
/// Command to create a new broker connection using API credentials.
/// </summary>
public record CreateBrokerConnectionCommand : IRequest<Guid>
{
    public required string UserId { get; init; }
    /// <summary>
    /// Holds the user secret already encrypted; this handler stores it as given and never decrypts
    /// it.
    /// </summary>
    public required string UserSecretEncrypted { get; init; }
    public Domain.Investments.BrokerProvider Provider { get; init; }
    public string? InstitutionName { get; init; }
}
