namespace RenlaRa.Application.AI.Prompting.Models;

/// <summary>
/// Represents a single categorization example for few-shot learning.
/// Contains a sample transaction and its correct category.
/// </summary>
public record CategorizationExample(
    string Description,
    decimal Amount,
    string Category,
    string? Reasoning = null,
    bool IsTransfer = false,
    string? TransferAccount = null
);

/// <summary>
/// Represents a complete categorization prompt for AI inference.
/// Contains system message, user message, and inference parameters.
/// </summary>
public record CategorizationPrompt(
    string SystemMessage,
    string UserMessage,
    int MaxTokens,
    double Temperature,
    string[] StopSequences
);

/// <summary>
/// Represents a batch categorization prompt that handles multiple transactions.
/// </summary>
public record BatchCategorizationPrompt(
    string SystemMessage,
    string UserMessage,
    int MaxTokens,
    double Temperature,
    string[] StopSequences,
    int TransactionCount
);

/// <summary>
/// Represents a prompt for discovering new categories/patterns in transactions.
/// </summary>
public record DiscoveryPrompt(
    string SystemMessage,
    string UserMessage,
    int MaxTokens,
    double Temperature
);
