namespace RenlaRa.Application.StatementExtractor.DTOs;

/// <summary>
/// Version record for a parser with its confidence and generation details.
/// </summary>
public record ParserVersionDto
{
    public Guid Id { get; init; }
    public int VersionNumber { get; init; }
    public double Confidence { get; init; }
    public string GeneratedBy { get; init; } = null!;
    public string StatusAtCreation { get; init; } = null!;
    /// <summary>
    /// Stored separately from StatusAtCreation, so it can change after the version is created.
    /// </summary>
    public bool IsActive { get; init; }
    public string? RollbackReason { get; init; }
    public DateTime CreatedAt { get; init; }
}
