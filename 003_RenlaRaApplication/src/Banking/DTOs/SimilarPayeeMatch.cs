/*
 * Immutable record of one payee found by similarity, with its category, score, transaction count
 * and last-seen date.
 */
namespace RenlaRa.Application.Banking.DTOs;

public record SimilarPayeeMatch
{
    /// <summary>
    /// Defaults to an empty string rather than null when left unset.
    /// </summary>
    public string PayeeName { get; init; } = string.Empty;
    public string NormalizedName { get; init; } = string.Empty;
    public Guid? CategoryId { get; init; }
    public string? CategoryName { get; init; }
    public string? CategoryPath { get; init; }
    public decimal SimilarityScore { get; init; }
    public int TransactionCount { get; init; }
    public DateOnly? LastSeen { get; init; }
}
