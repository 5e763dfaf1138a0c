namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// DTO for transferring duplicate resolution data.
/// </summary>
public record DuplicateResolutionDto
{
    /// <summary>
    /// The resolution ID.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Account this resolution applies to.
    /// </summary>
    public Guid AccountId { get; init; }

    /// <summary>
    /// Fingerprint used for duplicate matching.
    /// </summary>
    public string Fingerprint { get; init; } = string.Empty;

    /// <summary>
    /// Normalized payee name.
    /// </summary>
    public string NormalizedPayee { get; init; } = string.Empty;

    /// <summary>
    /// Amount pattern used for matching.
    /// </summary>
    public decimal AmountPattern { get; init; }

    /// <summary>
    /// Resolution decision ("not-duplicate" or "duplicate").
    /// </summary>
    public string Resolution { get; init; } = string.Empty;

    /// <summary>
    /// Number of times this resolution has been applied.
    /// </summary>
    public int AppliedCount { get; init; }

    /// <summary>
    /// Last time this resolution was applied.
    /// </summary>
    public DateTime? LastAppliedAt { get; init; }

    /// <summary>
    /// User note explaining the resolution.
    /// </summary>
    public string? Note { get; init; }

    /// <summary>
    /// When this resolution was created.
    /// </summary>
    public DateTime CreatedAt { get; init; }

    /// <summary>
    /// Human-readable description of the resolution pattern.
    /// </summary>
    public string Description => $"{NormalizedPayee} (${AmountPattern:N0}) → {Resolution}";
}
