/*
 * Turns text into unit-length vectors. Load reads the vocabulary and model once under a lock.
 * EmbedBatch encodes and truncates each text, pads the batch to its longest entry, runs the model,
 * then averages each row's token vectors over its real tokens and scales the result to length 1.
 * Embed is a batch of one, the session and tokenizer are reused by every later call, and Dispose
 * releases the session.
 */
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.ML.Tokenizers;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI.Embeddings;

/// <summary>
/// Sentence embeddings from the all-MiniLM-L6-v2 ONNX model: the text is split into BERT WordPiece
/// tokens with the model's vocab.txt, run through the model, and the token vectors are averaged
/// over the attention mask and scaled to unit length. The model (all-MiniLM-L6-v2.onnx) and
/// vocab.txt are read from the models folder the first time an embedding is asked for; without
/// them Embed throws InvalidOperationException.
/// </summary>
public sealed class OnnxEmbeddingService : IEmbeddingService, IDisposable
{
    public const string ModelFileName = "all-MiniLM-L6-v2.onnx";
    public const string VocabFileName = "vocab.txt";

    /// <summary>The model was trained on sequences of at most 256 word pieces.</summary>
    private const int MaxTokens = 256;

    private readonly string _modelsDirectory;
    private readonly ILogger<OnnxEmbeddingService> _logger;
    /// <summary>
    /// Guards the one-time load, so concurrent first calls create a single session and tokenizer.
    /// </summary>
    private readonly object _loadLock = new();
    private InferenceSession? _session;
    private BertTokenizer? _tokenizer;

    public OnnxEmbeddingService(string modelsDirectory, ILogger<OnnxEmbeddingService> logger)
    {
        _modelsDirectory = modelsDirectory;
        _logger = logger;
    }

    public int EmbeddingDimension => 384;

    /// <summary>True when the model and vocabulary files are present.</summary>
    public bool IsAvailable =>
        File.Exists(Path.Combine(_modelsDirectory, ModelFileName))
        && File.Exists(Path.Combine(_modelsDirectory, VocabFileName));

    public float[] Embed(string text) => EmbedBatch(new[] { text })[0];

    public float[][] EmbedBatch(IReadOnlyList<string> texts)
    {
        // Load runs before the empty check, so absent model files throw even for an empty list.
        var (session, tokenizer) = Load();
        var results = new float[texts.Count][];
        if (texts.Count == 0)
            return results;

        // A null text is encoded as empty, and each id list is cut to MaxTokens by Truncate.
        var encoded = texts.Select(t => Truncate(tokenizer.EncodeToIds(t ?? string.Empty, true, true), tokenizer)).ToList();
        // Every row is padded to the longest encoding. Lengths 5 and 9 give a 2 x 9 tensor whose
        // row 0 holds padding ids and mask 0 at positions 5 to 8. token_type_ids is never written,
        // so it stays all zero, a single segment.
        var length = encoded.Max(e => e.Count);
        var shape = new[] { texts.Count, length };
        var ids = new DenseTensor<long>(shape);
        var mask = new DenseTensor<long>(shape);
        var types = new DenseTensor<long>(shape);
        for (var i = 0; i < encoded.Count; i++)
        {
            for (var j = 0; j < length; j++)
            {
                ids[i, j] = j < encoded[i].Count ? encoded[i][j] : tokenizer.PaddingTokenId;
                mask[i, j] = j < encoded[i].Count ? 1 : 0;
            }
        }

        var inputs = new List<NamedOnnxValue>();
        // Inputs are matched to the names the model declares, so a model without token_type_ids
        // still runs; any other input name throws.
        foreach (var name in session.InputMetadata.Keys)
        {
            var tensor = name switch
            {
                "input_ids" => ids,
                "attention_mask" => mask,
                "token_type_ids" => types,
                _ => throw new InvalidOperationException($"Unexpected model input '{name}'")
            };
            inputs.Add(NamedOnnxValue.CreateFromTensor(name, tensor));
        }

        using var outputs = session.Run(inputs);
        // The first output is read as per-token vectors shaped [batch, tokens, dimension].
        var hidden = outputs.First().AsTensor<float>();
        var dimension = hidden.Dimensions[2];

        for (var i = 0; i < texts.Count; i++)
        {
            var vector = new float[dimension];
            var count = encoded[i].Count;
            // Only the row's real tokens are summed, so padding never shifts the mean.
            for (var j = 0; j < count; j++)
                for (var d = 0; d < dimension; d++)
                    vector[d] += hidden[i, j, d];

            var norm = 0.0;
            for (var d = 0; d < dimension; d++)
            {
                vector[d] /= count;
                norm += vector[d] * vector[d];
            }
            norm = Math.Sqrt(norm);
            // A zero vector is left unchanged instead of dividing by zero. Otherwise a mean of (3,
            // 4) has norm 5 and becomes (0.6, 0.8).
            if (norm > 0)
                for (var d = 0; d < dimension; d++)
                    vector[d] = (float)(vector[d] / norm);
            results[i] = vector;
        }

        return results;
    }

    public void Dispose() => _session?.Dispose();

    private (InferenceSession Session, BertTokenizer Tokenizer) Load()
    {
        lock (_loadLock)
        {
            if (_session is not null && _tokenizer is not null)
                return (_session, _tokenizer);

            var modelPath = Path.Combine(_modelsDirectory, ModelFileName);
            var vocabPath = Path.Combine(_modelsDirectory, VocabFileName);
            if (!File.Exists(modelPath) || !File.Exists(vocabPath))
                throw new InvalidOperationException($"Embedding model not found: {modelPath} and {vocabPath} are needed.");

            _tokenizer = BertTokenizer.Create(vocabPath);
            _session = new InferenceSession(modelPath);
            _logger.LogInformation("Loaded embedding model {Model}", modelPath);
            return (_session, _tokenizer);
        }
    }

    /// <summary>
    /// Keeps the first MaxTokens - 1 ids and ends with the separator id, so the sequence still
    /// closes: 300 ids become 255 plus the separator, 256 in all.
    /// </summary>
    private static IReadOnlyList<int> Truncate(IReadOnlyList<int> ids, BertTokenizer tokenizer)
        => ids.Count <= MaxTokens
            ? ids
            : ids.Take(MaxTokens - 1).Append(tokenizer.SeparatorTokenId).ToList();
}
