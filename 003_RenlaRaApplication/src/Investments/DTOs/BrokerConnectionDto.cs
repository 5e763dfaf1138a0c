using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Data transfer object for a broker connection.
/// </summary>
public record BrokerConnectionDto
{
    public Guid Id { get; init; }
    public string UserId { get; init; } = string.Empty;
    public string InstitutionName { get; init; } = string.Empty;
    public BrokerProvider Provider { get; init; }
    public BrokerConnectionStatus Status { get; init; }
    public DateTime? LastSuccessfulSync { get; init; }
    public DateTime? LastAttemptedSync { get; init; }
    public string? LastError { get; init; }
    /// <summary>
    /// Empty rather than null when no accounts are linked, so callers can enumerate it directly.
    /// </summary>
    public IReadOnlyList<LinkedBrokerAccountDto> LinkedAccounts { get; init; } = [];

    /// <summary>
    /// Whether the connection is in an error state and needs attention.
    /// </summary>
    public bool HasError => Status is BrokerConnectionStatus.Error or BrokerConnectionStatus.AuthenticationRequired;
}
