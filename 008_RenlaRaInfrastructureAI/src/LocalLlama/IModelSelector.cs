namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// Finds the GGUF models on disk and picks one per task.
/// </summary>
public interface IModelSelector
{
    IReadOnlyList<ModelInfo> AvailableModels { get; }

    bool HasModels { get; }

    string ModelsFolderPath { get; }

    void Refresh();

    ModelInfo? GetBestModelForTask(AITaskType taskType);

    IReadOnlyList<ModelInfo> GetModelsForTask(AITaskType taskType);
}
