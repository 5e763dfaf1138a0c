/*
 * Records for statement retrieval: selector-based download and navigation links with optional
 * details, and a fetch outcome holding file bytes and metadata, or an error and a cancellation
 * flag.
 */
namespace RenlaRa.Application.Statements.Services;

public record StatementDownloadLink(string Selector, string? Date, string? Type);

public record StatementNavLink(string Selector, string? Text, string? Confidence);

public record StatementFetchResult
{
    public bool Success { get; init; }
    public byte[]? FileContent { get; init; }
    public string? FileName { get; init; }
    public string? ContentType { get; init; }
    public string? ErrorMessage { get; init; }
    public bool UserCancelled { get; init; }
}
