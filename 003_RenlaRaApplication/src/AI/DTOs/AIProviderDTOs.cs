namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Status information for a single AI provider.
/// </summary>
public record AIProviderStatusDto
{
    /// <summary>
    /// Gets the provider name.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Gets the tier number.
    /// </summary>
    public int Tier { get; init; }

    /// <summary>
    /// Gets whether the provider is enabled in configuration.
    /// </summary>
    public bool IsEnabled { get; init; }

    /// <summary>
    /// Gets whether the provider is currently available.
    /// </summary>
    public bool IsAvailable { get; init; }

    /// <summary>
    /// Gets a status message explaining the current state.
    /// </summary>
    public string? StatusMessage { get; init; }
}

/// <summary>
/// Complete AI service status with all provider information.
/// </summary>
public record AIServiceStatusDto
{
    /// <summary>
    /// Gets whether the AI service is available.
    /// </summary>
    public bool IsAvailable { get; init; }

    /// <summary>
    /// Gets the collection of provider statuses.
    /// </summary>
    public IReadOnlyList<AIProviderStatusDto> Providers { get; init; } = Array.Empty<AIProviderStatusDto>();
}
