/*
 * Immutable record for a transaction offered as a candidate, carrying its date, amount, payee,
 * account, integer score and text lists of reasons and warnings.
 */
namespace RenlaRa.Application.Amazon.DTOs;

public record AmazonOrderMatchCandidateDto
{
    public Guid TransactionId { get; init; }
    public DateOnly TransactionDate { get; init; }
    public decimal Amount { get; init; }
    public string PayeeName { get; init; } = null!;
    public string AccountName { get; init; } = null!;
    public int Score { get; init; }

    /// <summary>
    /// Both lists default to an empty array, so they are never null unless an initializer sets them
    /// to null.
    /// </summary>
    public IReadOnlyList<string> MatchReasons { get; init; } =
        Array.Empty<string>();

    public IReadOnlyList<string> Warnings { get; init; } =
        Array.Empty<string>();
}
