namespace RenlaRa.Infrastructure.AI.LocalLlama;

/// <summary>
/// The kind of work a local model is loaded for; <see cref="ModelSelector"/> keys its minimum
/// capability scores and its smallest-or-largest choice on it.
/// </summary>
public enum AITaskType
{
    General,
    Categorization,
    StatementParsing,
    Chat,
    Reconciliation
}
