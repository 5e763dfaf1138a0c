using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Discovers and ranks local LLM models by naming convention.
/// Scans the AppData, configured and Assets/Models folders and selects a model per task type.
/// This is data-driven: no code changes needed to add new models.
/// </summary>
public class ModelSelector : IModelSelector
{
    private readonly LocalLlamaSettings _settings;
    private readonly ILogger<ModelSelector> _logger;
    private readonly string _baseDirectory;
    /// <summary>
    /// Replaced wholesale on each Refresh; readers must hold _lock to see a consistent list.
    /// </summary>
    private List<ModelInfo> _models = new();
    private readonly object _lock = new();

    // Minimum capability scores for different task types
    private static readonly Dictionary<AITaskType, int> MinimumScores = new()
    {
        // Simple classification (score 300 = 3B Q4, no bonuses)
        [AITaskType.Categorization] = 300,

        // Statement parsing (score 700 = 7B Q4, no bonuses)
        [AITaskType.StatementParsing] = 700,

        // Conversational chat
        [AITaskType.Chat] = 300,

        // Reconciliation
        [AITaskType.Reconciliation] = 300,

        // General: accept whatever we have
        [AITaskType.General] = 0
    };

    public ModelSelector(
        IOptions<LocalLlamaSettings> settings,
        ILogger<ModelSelector> logger)
    {
        _settings = settings.Value;
        _logger = logger;
        _baseDirectory = AppContext.BaseDirectory;

        // Discovery runs synchronously in the constructor, so building this type touches the file
        // system.
        Refresh(); // Discover models on construction
    }

    public IReadOnlyList<ModelInfo> AvailableModels
    {
        get
        {
            lock (_lock)
            {
                // Wraps the live list; Refresh assigns a new list, so a reader keeps the old
                // snapshot, though it can observe the Clear if obtained mid-refresh.
                return _models.AsReadOnly();
            }
        }
    }

    /// <summary>
    /// Read without the lock, so it may reflect a list being rebuilt.
    /// </summary>
    public bool HasModels => _models.Count > 0;

    public string ModelsFolderPath => GetModelsFolderPath();

    public void Refresh()
    {
        lock (_lock)
        {
            // Clearing then re-adding means a failed scan leaves the list partly filled.
            _models.Clear();
            // Shared across all three folders so a file reached by two configured paths is added
            // once, from the first folder scanned.
            var scannedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var foldersScanned = new List<string>();

            // 1. Check AppData folder first (user-downloaded models)
            var appDataModelsPath = GetAppDataModelsPath();
            // Scan order sets priority for duplicates: AppData, then the configured folder, then
            // bundled assets.
            ScanModelsDirectory(appDataModelsPath, scannedPaths);
            if (Directory.Exists(appDataModelsPath))
                foldersScanned.Add(appDataModelsPath);

            // 2. Check configured path folder (if specified in settings)
            if (!string.IsNullOrEmpty(_settings.ModelPath) && _settings.ModelPath != "auto")
            {
                // Only the folder of the configured file is used; every GGUF beside it is scanned,
                // not just the named model.
                var configuredPath = _settings.GetAbsoluteModelPath(_baseDirectory);
                var configuredFolder = Path.GetDirectoryName(configuredPath);
                if (!string.IsNullOrEmpty(configuredFolder))
                {
                    ScanModelsDirectory(configuredFolder, scannedPaths);
                    if (Directory.Exists(configuredFolder))
                        foldersScanned.Add(configuredFolder);
                }
            }

            // 3. Check app Assets/Models folder (bundled models)
            var assetsModelsPath = Path.Combine(_baseDirectory, "Assets", "Models");
            ScanModelsDirectory(assetsModelsPath, scannedPaths);
            if (Directory.Exists(assetsModelsPath))
                foldersScanned.Add(assetsModelsPath);

            // Sort by capability score (highest first)
            _models = _models.OrderByDescending(m => m.CapabilityScore).ToList();

            _logger.LogInformation(
                "Found {Count} local models across {Folders}",
                _models.Count, string.Join(", ", foldersScanned));

            if (_models.Count > 0)
            {
                _logger.LogInformation(
                    "Best available model: {Name} (Score: {Score})",
                    _models[0].DisplayName,
                    _models[0].CapabilityScore);
            }
        }
    }

    /// <summary>
    /// Scans a directory for GGUF models and adds them to the model list.
    /// </summary>
    private void ScanModelsDirectory(string folder, HashSet<string> scannedPaths)
    {
        if (!Directory.Exists(folder))
            return;

        foreach (var file in Directory.GetFiles(folder, "*.gguf", SearchOption.TopDirectoryOnly))
        {
            // Avoid duplicates
            var fullPath = Path.GetFullPath(file);
            // HashSet.Add returns false for a path already seen, case-insensitively.
            if (!scannedPaths.Add(fullPath))
                continue;

            var model = ModelInfo.FromFile(file);

            if (model != null)
            {
                _models.Add(model);
                _logger.LogDebug(
                    "Discovered model: {Name} ({Size}B, Score: {Score}) in {Path}",
                    model.FileName, model.SizeBillions, model.CapabilityScore, folder);
            }
            else
            {
                _logger.LogWarning(
                    "Could not parse model metadata from: {File}",
                    file);
            }
        }
    }

    public ModelInfo? GetBestModelForTask(AITaskType taskType)
    {
        lock (_lock)
        {
            // Task types absent from MinimumScores get 0, so any model qualifies.
            var minScore = MinimumScores.GetValueOrDefault(taskType, 0);

            var suitableModels = _models
                .Where(m => m.CapabilityScore >= minScore)
                .ToList();

            // With models present, a request never returns null; the top scorer is used even below
            // the minimum.
            if (suitableModels.Count == 0 && _models.Count > 0)
            {
                // Fallback: use any available model if requirements not met
                var fallback = _models.OrderByDescending(m => m.CapabilityScore).First();
                _logger.LogWarning(
                    "No models meet minimum requirements for {Task} (need score {Min}, best is {Best} with {Score}). Using best available.",
                    taskType,
                    minScore,
                    fallback.DisplayName,
                    fallback.CapabilityScore);
                return fallback;
            }

            if (suitableModels.Count == 0)
                return null;

            // Selection strategy depends on task type
            ModelInfo? selected;
            // Cheap tasks get the smallest qualifying model; ties in size pick the lower score,
            // e.g. a plain 3B Q4 (300) before a 3B instruct (350).
            if (taskType == AITaskType.Categorization || taskType == AITaskType.Reconciliation)
            {
                // Categorization and reconciliation use the SMALLEST suitable model
                selected = suitableModels
                    .OrderBy(m => m.SizeBillions)           // Smallest first
                    .ThenBy(m => m.CapabilityScore)         // Then lowest score
                    .First();
            }
            else
            {
                // Other tasks prefer the MOST CAPABLE model in the suitable list
                selected = suitableModels
                    .OrderByDescending(m => m.CapabilityScore)
                    .First();
            }

            _logger.LogInformation(
                "Selected {Size} model for {Task}: {Model} ({SizeBillions}B, Score: {Score})",
                taskType == AITaskType.Categorization || taskType == AITaskType.Reconciliation ? "smallest" : "largest",
                taskType,
                selected.DisplayName,
                selected.SizeBillions,
                selected.CapabilityScore);

            return selected;
        }
    }

    public IReadOnlyList<ModelInfo> GetModelsForTask(AITaskType taskType)
    {
        lock (_lock)
        {
            // Ordering here must match GetBestModelForTask so the first element equals its choice.
            var minScore = MinimumScores.GetValueOrDefault(taskType, 0);

            // For Categorization and Reconciliation, order by size (smallest first)
            // For other tasks, order by capability score (best first)
            var suitableModels = taskType == AITaskType.Categorization || taskType == AITaskType.Reconciliation
                ? _models
                    .Where(m => m.CapabilityScore >= minScore)
                    .OrderBy(m => m.SizeBillions)
                    .ThenBy(m => m.CapabilityScore)
                    .ToList()
                : _models
                    .Where(m => m.CapabilityScore >= minScore)
                    .OrderByDescending(m => m.CapabilityScore)
                    .ToList();

            if (suitableModels.Count == 0 && _models.Count > 0)
            {
                // Fallback: use best available if requirements not met
                var fallback = _models.OrderByDescending(m => m.CapabilityScore).First();
                _logger.LogWarning(
                    "No models meet minimum requirements for {Task} (need score {Min}, best is {Best} with {Score}). Using best available.",
                    taskType,
                    minScore,
                    fallback.DisplayName,
                    fallback.CapabilityScore);
                // Fallback returns a single-item list; an empty list only when no models were
                // found at all.
                return new List<ModelInfo> { fallback };
            }

            return suitableModels;
        }
    }

    /// <summary>
    /// Gets the Models folder path based on configuration.
    /// </summary>
    private string GetModelsFolderPath()
    {
        // Always prefer AppData folder if it has models (user can download models there)
        var appDataPath = GetAppDataModelsPath();
        // AppData is chosen only when it holds at least one GGUF file directly inside it; an empty
        // folder falls through.
        if (Directory.Exists(appDataPath) && Directory.GetFiles(appDataPath, "*.gguf", SearchOption.TopDirectoryOnly).Length > 0)
        {
            return appDataPath;
        }

        // Check if configured path folder exists
        if (!string.IsNullOrEmpty(_settings.ModelPath) && _settings.ModelPath != "auto")
        {
            var configuredPath = _settings.GetAbsoluteModelPath(_baseDirectory);
            var configuredFolder = Path.GetDirectoryName(configuredPath);

            if (!string.IsNullOrEmpty(configuredFolder) && Directory.Exists(configuredFolder))
            {
                return configuredFolder;
            }
        }

        // Fallback: Return app Assets/Models (may not exist, that's OK)
        return Path.Combine(_baseDirectory, "Assets", "Models");
    }

    /// <summary>
    /// Gets the path to the user's AppData models folder.
    /// </summary>
    internal static string GetAppDataModelsPath()
    {
        // Uses the roaming ApplicationData folder despite the variable name; both settings and
        // scanning rely on this same path.
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        return Path.Combine(localAppData, "RenlaRa", "Models");
    }
}
