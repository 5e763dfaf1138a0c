using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.DTOs;

/// <summary>
/// One row in the provider list.
/// </summary>
public record AIProviderDto
{
    public AIProvider Provider { get; init; }
    public string DisplayName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;

    public bool RequiresApiKey { get; init; }

    /// <summary>
    /// Independent of RequiresApiKey: a provider can need a key and still be listed as unavailable.
    /// </summary>
    public bool IsAvailable { get; init; }
}
