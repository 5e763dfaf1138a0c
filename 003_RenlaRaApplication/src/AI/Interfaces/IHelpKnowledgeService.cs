using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Service for embedding the RenlaRa user guide for semantic search.
/// </summary>
public interface IHelpKnowledgeService
{
    /// <summary>
    /// Retrieves relevant guide chunks for a user question.
    /// </summary>
    Task<IReadOnlyList<GuideChunk>> FindRelevantChunksAsync(string userQuestion, int topK = 5);

    /// <summary>
    /// Whether the help service has embedded and cached the guide.
    /// </summary>
    bool IsReady { get; }
}
