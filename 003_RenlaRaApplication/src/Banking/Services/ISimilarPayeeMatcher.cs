using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Finds similar payees using fuzzy string matching algorithms.
/// </summary>
public interface ISimilarPayeeMatcher
{
    /// <summary>
    /// Find payees similar to the given name using multiple algorithms
    /// </summary>
    /// <param name="payeeName">The payee name to match</param>
    /// <param name="accountId">Optional account filter (only search payees used with this account)</param>
    /// <param name="maxResults">Maximum number of matches to return</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of similar payees sorted by similarity (highest first)</returns>
    Task<IReadOnlyList<SimilarPayeeMatch>> FindSimilarPayeesAsync(
        string payeeName,
        Guid? accountId = null,
        int maxResults = 5,
        CancellationToken ct = default);

    /// <summary>
    /// Calculate combined similarity score between two strings
    /// </summary>
    decimal CalculateSimilarity(string name1, string name2);
}
