/*
 * Holds the outcome of researching a payee, with optional business details or an error. Init-only
 * properties fix values at creation.
 */
namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Result from web research about a business/payee
/// </summary>
public record WebResearchResult
{
    public string PayeeName { get; init; } = string.Empty;
    public bool Success { get; init; }
    public string? BusinessDescription { get; init; }
    public string? BusinessType { get; init; }
    public string? Industry { get; init; }
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Builds a failed result that names only the payee. Description, type, industry and
    /// ErrorMessage all stay null.
    /// </summary>
    public static WebResearchResult Empty(string payeeName) => new()
    {
        PayeeName = payeeName,
        Success = false
    };
}
