using System.ComponentModel.DataAnnotations;

namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Settings bound from the "LocalLlama" configuration section; ModelPath "auto" means no configured
/// file, so discovery relies on scanning folders only.
/// </summary>
public class LocalLlamaSettings
{
    public const string SectionName = "LocalLlama";

    public bool Enabled { get; set; } = true;

    public string ModelPath { get; set; } = "auto";

    public uint ContextSize { get; set; } = 8192;

    public int GpuLayerCount { get; set; } = -1;

    public float Temperature { get; set; } = 0.1f; // Low temperature for accurate JSON extraction

    public int MaxTokens { get; set; } = 4096;

    public int ThreadCount { get; set; } = -1; // -1 = utilize all available cores

    public bool LazyInitialization { get; set; } = true;

    public int TimeoutSeconds { get; set; } = 60;

    public bool EnableChainOfThought { get; set; } = true; // Enable step-by-step reasoning

    public string GetAbsoluteModelPath(string baseDirectory)
    {
        // Rooted paths are returned untouched, even if the file does not exist there.
        if (Path.IsPathRooted(ModelPath))
            return ModelPath;

        // Check user's AppData models folder first (for downloaded models)
        var modelFileName = Path.GetFileName(ModelPath);
        // Only the file name is kept here, so a relative path with subfolders still resolves to
        // the flat AppData models folder when that file exists.
        var localAppDataPath = Path.Combine(ModelSelector.GetAppDataModelsPath(), modelFileName);
        if (File.Exists(localAppDataPath))
            return localAppDataPath;

        // Fall back to app directory (for bundled models during development)
        return Path.Combine(baseDirectory, ModelPath);
    }
}
