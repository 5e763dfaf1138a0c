using MediatR;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Transactions.Commands.AutoCategorizeTransactions;

/// <summary>
/// Progress information for AI categorization
/// </summary>
public record AiCategorizationProgress(
    /// <summary>Gets the current item number being processed.</summary>
    int CurrentItem,
    /// <summary>Gets the total number of items to process.</summary>
    int TotalItems,
    /// <summary>Gets the payee name being processed.</summary>
    string PayeeName,
    /// <summary>Gets the name of the AI provider.</summary>
    string? ProviderName
);

/// <summary>
/// Command to automatically categorize transactions using AI
/// </summary>
public record AutoCategorizeTransactionsCommand(
    /// <summary>Gets the transaction IDs to process.</summary>
    IReadOnlyList<Guid> TransactionIds,
    /// <summary>Gets a value indicating whether to automatically apply high-confidence categorizations.</summary>
    bool ApplyHighConfidence = false,
    /// <summary>Gets the confidence threshold for auto-applying categorizations.</summary>
    decimal? ConfidenceThreshold = null,
    /// <summary>Gets the optional progress reporter for real-time updates.</summary>
    IProgress<AiCategorizationProgress>? Progress = null
) : IRequest<AutoCategorizationResultDto>;
