namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Generates dense vector embeddings from text using a local ONNX model.
/// All computation is local — no data leaves the machine, no API key required.
/// </summary>
public interface IEmbeddingService
{
    /// <summary>
    /// Embeds a single string into a dense vector.
    /// Returns a zero vector when the model is unavailable.
    /// </summary>
    float[] Embed(string text);

    /// <summary>
    /// Embeds multiple strings in a single ONNX batch inference call.
    /// Faster than calling <see cref="Embed"/> individually for large sets.
    /// </summary>
    float[][] EmbedBatch(IReadOnlyList<string> texts);

    /// <summary>Dimensionality of the output vector (384 for all-MiniLM-L6-v2).</summary>
    int EmbeddingDimension { get; }
}
