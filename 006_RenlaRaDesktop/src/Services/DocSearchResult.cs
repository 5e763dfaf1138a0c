/*
 * Carries the outcome of a documentation search. There are three shapes: a generated answer with
 * the ids of its source topics, a list of matching topics with no answer, or a failure message.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Result of a documentation search query
/// </summary>
public record DocSearchResult
{
    public bool Success { get; init; }
    public string? Answer { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// Both lists default to empty arrays, so readers can enumerate them without a null check
    /// whichever factory was used.
    /// </summary>
    public IReadOnlyList<string> SourceTopicIds { get; init; } = Array.Empty<string>();
    public IReadOnlyList<GuideTopic> MatchingTopics { get; init; } = Array.Empty<GuideTopic>();

    public static DocSearchResult Successful(string answer, IReadOnlyList<string> sourceTopicIds) =>
        new() { Success = true, Answer = answer, SourceTopicIds = sourceTopicIds };

    /// <summary>
    /// Counts as a success even though Answer stays null, so callers must check MatchingTopics as
    /// well as Success.
    /// </summary>
    public static DocSearchResult TopicsOnly(IReadOnlyList<GuideTopic> topics) =>
        new() { Success = true, MatchingTopics = topics };

    public static DocSearchResult Failed(string error) =>
        new() { Success = false, ErrorMessage = error };
}
