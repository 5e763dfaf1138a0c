/*
 * A candidate transaction with its Score and the reasons and warnings attached to it.
 */
namespace RenlaRa.Application.Amazon.DTOs;

public record MatchCandidateDto
{
    public Guid TransactionId { get; init; }
    public DateOnly TransactionDate { get; init; }
    public decimal Amount { get; init; }
    public string? PayeeName { get; init; }
    public string? AccountName { get; init; }
    public int Score { get; init; }
    /// <summary>
    /// Both lists default to empty arrays, so callers can enumerate them without null checks.
    /// </summary>
    public IReadOnlyList<string> MatchReasons { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
}
