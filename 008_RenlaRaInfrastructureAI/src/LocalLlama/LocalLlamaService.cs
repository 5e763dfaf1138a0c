/*
 * Runs local text generation with a GGUF model through LLamaSharp. InitializeForTaskAsync picks a
 * file (configured path first, then the model selector), loads it under a load lock and swaps it
 * in under the inference lock, so a new load does not block replies from the model already loaded.
 * GenerateAsync loads the general-task model on first use, formats both prompts with the model's
 * chat template and streams a reply under a timeout. The payee and description helpers keep only
 * the reply's first line and map "unknown" to null.
 */
using System.Text;
using LLama;
using LLama.Common;
using LLama.Sampling;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Infrastructure.AI.Services;

namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Loads a GGUF model from disk with LLamaSharp and generates text with it. The model is chosen
/// from the configured ModelPath when that file exists, otherwise by the model selector for the
/// task. A missing model file or a native library that cannot load leaves the service not ready
/// (Initialize returns false); it never throws out of initialization.
/// </summary>
public sealed class LocalLlamaService : ILocalLlamaService, IDisposable
{
    private readonly LocalLlamaSettings _settings;
    private readonly IModelSelector _modelSelector;
    private readonly ILogger<LocalLlamaService> _logger;
    private readonly IAIUsageTracker? _usageTracker;
    /// <summary>
    /// Serializes loads; a second caller for the same file finds it already loaded and returns
    /// early.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new(1, 1);
    /// <summary>
    /// Serializes generation and also guards the swap of the weights, so no reply runs on weights
    /// that are being disposed.
    /// </summary>
    private readonly SemaphoreSlim _inferenceLock = new(1, 1);

    private LLamaWeights? _weights;
    private ModelParams? _modelParams;
    private ModelInfo? _loadedModel;

    public LocalLlamaService(
        IOptions<LocalLlamaSettings> settings,
        IModelSelector modelSelector,
        ILogger<LocalLlamaService> logger,
        IAIUsageTracker? usageTracker = null)
    {
        _settings = settings.Value;
        _modelSelector = modelSelector;
        _logger = logger;
        _usageTracker = usageTracker;
    }

    /// <summary>
    /// True when the configured file exists or the selector knows any model; it says nothing about
    /// whether one is loaded.
    /// </summary>
    public bool ModelExists => ConfiguredModelPath() is not null || _modelSelector.HasModels;

    public bool IsReady => _weights is not null;

    public ModelInfo? LoadedModel => _loadedModel;

    public Task<bool> InitializeAsync(CancellationToken ct = default)
        => InitializeForTaskAsync(AITaskType.General, ct);

    public async Task<bool> InitializeForTaskAsync(AITaskType taskType, CancellationToken ct = default)
    {
        if (!_settings.Enabled)
            return false;

        var model = ChooseModel(taskType);
        if (model is null)
        {
            _logger.LogInformation("No local model file found for {Task}", taskType);
            return false;
        }

        await _loadLock.WaitAsync(ct);
        try
        {
            // Paths compare case-insensitively; a different file replaces the current model.
            if (_weights is not null && string.Equals(_loadedModel?.FilePath, model.FilePath, StringComparison.OrdinalIgnoreCase))
                return true;

            // A negative GpuLayerCount is passed as 999, and a ThreadCount of zero or less is
            // passed as null, leaving LLamaSharp's own thread default.
            var parameters = new ModelParams(model.FilePath)
            {
                ContextSize = _settings.ContextSize,
                GpuLayerCount = _settings.GpuLayerCount < 0 ? 999 : _settings.GpuLayerCount,
                Threads = _settings.ThreadCount > 0 ? _settings.ThreadCount : null
            };

            _logger.LogInformation("Loading local model {Model} from {Path}", model.DisplayName, model.FilePath);
            var weights = await LLamaWeights.LoadFromFileAsync(parameters, ct);

            await _inferenceLock.WaitAsync(ct);
            try
            {
                _weights?.Dispose();
                _weights = weights;
                _modelParams = parameters;
                _loadedModel = model;
            }
            finally
            {
                _inferenceLock.Release();
            }

            _logger.LogInformation("Local model {Model} loaded", model.DisplayName);
            return true;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only the caller's own cancellation propagates; any other failure, including a
            // cancellation the caller did not request, returns false.
            throw;
        }
        catch (Exception ex)
        {
            // A corrupt file, an unsupported architecture or a missing native backend all end here.
            _logger.LogWarning(ex, "Could not load local model {Path}", model.FilePath);
            return false;
        }
        finally
        {
            _loadLock.Release();
        }
    }

    public async Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default)
    {
        // With nothing loaded, the general-task model is loaded first; a failed load surfaces here
        // as an exception, not as false.
        if (!IsReady && !await InitializeAsync(ct))
            throw new InvalidOperationException("No local model is loaded.");

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The timer runs while this call waits for the inference lock, and that wait honours only
        // the caller's token, so queueing eats into the budget: with TimeoutSeconds 60 and 50
        // seconds queued, inference has about 10 seconds left.
        timeout.CancelAfter(TimeSpan.FromSeconds(_settings.TimeoutSeconds));

        await _inferenceLock.WaitAsync(ct);
        try
        {
            var weights = _weights!;
            // AddAssistant appends the opening of an assistant turn, so the model answers instead
            // of continuing the user message.
            var template = new LLamaTemplate(weights) { AddAssistant = true };
            template.Add("system", systemPrompt);
            template.Add("user", userPrompt);
            var prompt = Encoding.UTF8.GetString(template.Apply());

            // A stateless executor builds a fresh context for each call, so nothing carries over
            // between prompts.
            var executor = new StatelessExecutor(weights, _modelParams!);
            var inferenceParams = new InferenceParams
            {
                MaxTokens = _settings.MaxTokens,
                SamplingPipeline = new DefaultSamplingPipeline { Temperature = _settings.Temperature }
            };

            var output = new StringBuilder();
            await foreach (var piece in executor.InferAsync(prompt, inferenceParams, timeout.Token))
                output.Append(piece);

            var text = output.ToString().Trim();
            // Token counts come from re-tokenizing. The prompt is tokenized with special tokens
            // parsed, so template markers count, and the reply is tokenized as plain text.
            _usageTracker?.TrackUsage("Local LLama", _loadedModel?.FileName ?? "local", AIUsageTracker.CurrentFeature.Value,
                weights.Tokenize(prompt, false, true, Encoding.UTF8).Length,
                weights.Tokenize(text, false, false, Encoding.UTF8).Length);
            return text;
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // A cancellation the caller did not request comes from the linked timer, so it is
            // reported as a timeout.
            throw new TimeoutException($"Local model did not finish within {_settings.TimeoutSeconds}s");
        }
        finally
        {
            _inferenceLock.Release();
        }
    }

    public async Task<string?> DescribePayeeAsync(string payeeName, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return null;

        var answer = await GenerateAsync(
            "You identify businesses from bank transaction payee names. Answer with one short phrase "
            + "naming the kind of business (for example \"coffee shop\" or \"electric utility\"). "
            + "Answer \"unknown\" if you do not recognise it.",
            $"Payee: {payeeName}",
            ct);

        // Only the first non-blank line counts, and "unknown" in any letter case means no answer.
        var line = FirstLine(answer);
        return line is null || line.Equals("unknown", StringComparison.OrdinalIgnoreCase) ? null : line;
    }

    public async Task<string?> ExtractFriendlyNameAsync(string rawDescription, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(rawDescription))
            return null;

        var answer = await GenerateAsync(
            "You clean up bank transaction descriptions. Reply with only the merchant's everyday name "
            + "(for example \"Starbucks\" for \"SQ *STARBUCKS #1234 SEATTLE WA\"), with no card numbers, "
            + "store numbers, locations or reference codes. Reply \"unknown\" if there is no merchant.",
            rawDescription,
            ct);

        var line = FirstLine(answer);
        return line is null || line.Equals("unknown", StringComparison.OrdinalIgnoreCase) ? null : line;
    }

    public void Dispose()
    {
        _weights?.Dispose();
        _weights = null;
    }

    private ModelInfo? ChooseModel(AITaskType taskType)
    {
        var configured = ConfiguredModelPath();
        if (configured is not null)
        {
            // FromFile may return null for a file it cannot describe; the file is still used, with
            // a generic entry that holds its path and size.
            return ModelInfo.FromFile(configured) ?? new ModelInfo
            {
                FilePath = configured,
                Family = "custom",
                SizeBillions = 0,
                Quantization = "Unknown",
                FileSizeBytes = new FileInfo(configured).Length
            };
        }

        // The selector rescans only when it holds no models. Its answer may still be null, which
        // InitializeForTaskAsync reports as no model.
        if (!_modelSelector.HasModels)
            _modelSelector.Refresh();
        return _modelSelector.GetBestModelForTask(taskType);
    }

    private string? ConfiguredModelPath()
    {
        if (string.IsNullOrWhiteSpace(_settings.ModelPath) || _settings.ModelPath == "auto")
            return null;
        var path = _settings.GetAbsoluteModelPath(AppContext.BaseDirectory);
        // A configured path that does not exist counts as unset, so the selector decides.
        return File.Exists(path) ? path : null;
    }

    private static string? FirstLine(string text)
    {
        // Example: "\"Coffee shop.\"\nmore" yields Coffee shop, because quotes, periods and spaces
        // are trimmed from both ends of the first line.
        var line = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault()?.Trim('"', '\'', '.', ' ');
        return string.IsNullOrWhiteSpace(line) ? null : line;
    }
}
