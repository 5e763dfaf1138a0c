namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Runs a GGUF model on this machine through LLamaSharp. Nothing is loaded until one of the
/// Initialize methods (or a first generation) asks for it.
/// </summary>
public interface ILocalLlamaService
{
    /// <summary>True when a model file is on disk (the configured one or any the selector found).</summary>
    bool ModelExists { get; }

    /// <summary>True when a model is loaded and can generate.</summary>
    bool IsReady { get; }

    /// <summary>The model currently loaded, or null.</summary>
    ModelInfo? LoadedModel { get; }

    Task<bool> InitializeAsync(CancellationToken ct = default);

    Task<bool> InitializeForTaskAsync(AITaskType taskType, CancellationToken ct = default);

    Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default);

    /// <summary>A few words on what kind of business a payee is, or null.</summary>
    Task<string?> DescribePayeeAsync(string payeeName, CancellationToken ct = default);

    /// <summary>The plain merchant name inside a noisy bank description, or null.</summary>
    Task<string?> ExtractFriendlyNameAsync(string rawDescription, CancellationToken ct = default);
}
