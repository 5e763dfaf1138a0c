/*
 * Carries one incoming transaction's fields into duplicate detection, and each
 * DuplicateDetectionResult keeps the candidate it judged.
 */
namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Candidate transaction input for duplicate detection checks.
/// </summary>
public record DuplicateCheckCandidate
{
    /// <summary>
    /// A string key, separate from the Guid transaction ids that results report as matches.
    /// </summary>
    public required string CandidateId { get; init; }
    public required DateOnly Date { get; init; }
    public required decimal Amount { get; init; }
    public required string PayeeName { get; init; }
    public string? ImportId { get; init; }
    public string? CheckNumber { get; init; }
    public string? Memo { get; init; }
    public string? Source { get; init; }
}
