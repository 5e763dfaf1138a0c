/*
 * Answers help questions by semantic search over the user guide. LoadFromFile reads precomputed
 * chunk vectors into memory, and FindRelevantChunksAsync embeds the question with the same
 * embedding service and ranks every chunk by cosine similarity. Until a file loads successfully
 * IsReady is false and searches return nothing.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI.Help;

/// <summary>
/// Finds the user guide sections closest in meaning to a question, by cosine similarity between
/// the question's embedding and the guide chunks' embeddings computed ahead of time (chunks made
/// by <see cref="GuideChunker"/>).
/// </summary>
public class HelpKnowledgeService : IHelpKnowledgeService
{
    private readonly IEmbeddingService _embeddingService;
    private readonly ILogger<HelpKnowledgeService> _logger;
    /// <summary>
    /// Replaced as a whole list only after a complete read, so searches see either the old set or
    /// the new one.
    /// </summary>
    private IReadOnlyList<(GuideChunker.ChunkedSection Chunk, float[] Vector)> _chunks = Array.Empty<(GuideChunker.ChunkedSection, float[])>();

    public HelpKnowledgeService(IEmbeddingService embeddingService, ILogger<HelpKnowledgeService> logger)
    {
        _embeddingService = embeddingService;
        _logger = logger;
    }

    public bool IsReady => _chunks.Count > 0;

    /// <summary>
    /// Reads the guide embeddings file (UTF-8, little-endian): int32 chunk count, int32 vector
    /// dimension, then per chunk the strings GuideId, GuideTitle, SectionHeader and Content (each a
    /// BinaryWriter length-prefixed string) followed by dimension float32 values.
    /// </summary>
    public void LoadFromFile(string path)
    {
        try
        {
            using var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8);
            var count = reader.ReadInt32();
            var dimension = reader.ReadInt32();
            // Vectors of another length could not be compared with the question's embedding, so
            // the file is skipped and any chunks loaded earlier stay in use.
            if (dimension != _embeddingService.EmbeddingDimension)
            {
                _logger.LogWarning("Guide embeddings in {Path} have {Dimension} dimensions; the embedding model has {Expected}",
                    path, dimension, _embeddingService.EmbeddingDimension);
                return;
            }

            var chunks = new List<(GuideChunker.ChunkedSection, float[])>(count);
            for (var i = 0; i < count; i++)
            {
                var chunk = new GuideChunker.ChunkedSection(
                    GuideId: reader.ReadString(),
                    GuideTitle: reader.ReadString(),
                    SectionHeader: reader.ReadString(),
                    Content: reader.ReadString());
                var vector = new float[dimension];
                for (var d = 0; d < dimension; d++)
                    vector[d] = reader.ReadSingle();
                chunks.Add((chunk, vector));
            }

            // Assigned only after every chunk has been read. A truncated file ends in the catch
            // below and leaves the previous chunks in place. A file that does not exist also lands
            // there, since FileNotFoundException is an IOException.
            _chunks = chunks;
            _logger.LogInformation("Loaded {Count} guide chunks from {Path}", count, path);
        }
        catch (Exception ex) when (ex is IOException or EndOfStreamException)
        {
            _logger.LogWarning(ex, "Could not read guide embeddings from {Path}", path);
        }
    }

    public Task<IReadOnlyList<GuideChunk>> FindRelevantChunksAsync(string userQuestion, int topK = 5)
    {
        if (!IsReady || string.IsNullOrWhiteSpace(userQuestion))
            return Task.FromResult<IReadOnlyList<GuideChunk>>(Array.Empty<GuideChunk>());

        // Embedding and scoring run on the thread pool, off the caller's thread.
        return Task.Run<IReadOnlyList<GuideChunk>>(() =>
        {
            var question = _embeddingService.Embed(userQuestion);
            // Every chunk is scored and sorted. A topK above the chunk count returns them all, and
            // each score is carried into its GuideChunk.
            return _chunks
                .Select(c => (c.Chunk, Similarity: Cosine(question, c.Vector)))
                .OrderByDescending(c => c.Similarity)
                .Take(topK)
                .Select(c => new GuideChunk(c.Chunk.GuideTitle, c.Chunk.GuideId, c.Chunk.SectionHeader, c.Chunk.Content, c.Similarity))
                .ToList();
        });
    }

    private static float Cosine(float[] a, float[] b)
    {
        double dot = 0, na = 0, nb = 0;
        for (var i = 0; i < a.Length; i++)
        {
            dot += a[i] * b[i];
            na += a[i] * a[i];
            nb += b[i] * b[i];
        }
        // Zero-length vectors score 0 rather than dividing by zero. Example: (1, 0) and (1, 1)
        // give 1 / sqrt(2), about 0.71. The loop runs over a's length, which matches b because
        // LoadFromFile accepts only the model's dimension.
        return na == 0 || nb == 0 ? 0 : (float)(dot / Math.Sqrt(na * nb));
    }
}
