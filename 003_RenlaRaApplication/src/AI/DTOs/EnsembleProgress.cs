namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Progress update during batch processing.
/// Emitted after each payee group is processed.
/// </summary>
public record EnsembleProgress(
    int Completed,
    int Total,
    string CurrentPayee,
    string Phase,
    string CurrentProvider = "");
