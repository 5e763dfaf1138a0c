using MediatR;

namespace RenlaRa.Application.Amazon.Commands;

/// <summary>
/// Triggers automatic matching of unmatched Amazon orders against their
/// corresponding bank transactions.
/// </summary>
public record AutoMatchAmazonOrdersCommand : IRequest<AutoMatchAmazonOrdersResult>
{
    /// <summary>
    /// Minimum confidence score required to auto-link (default: 80).
    /// </summary>
    public int MinimumConfidence { get; init; } = 80;
}

/// <summary>
/// Result of a batch auto-match operation.
/// </summary>
public record AutoMatchAmazonOrdersResult
{
    /// <summary>
    /// Number of order-to-transaction links that were created.
    /// </summary>
    public int MatchedCount { get; init; }
}
