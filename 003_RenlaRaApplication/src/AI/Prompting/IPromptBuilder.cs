using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Prompting.Models;

namespace RenlaRa.Application.AI.Prompting;

/// <summary>
/// Builds optimized prompts for AI categorization.
/// Single, static system prompt with strict categorization guidelines and correction history.
/// </summary>
public interface IPromptBuilder
{
    /// <summary>
    /// Builds a prompt for categorizing a single transaction.
    /// Structure: system prompt (static) + available categories + transaction context.
    /// </summary>
    CategorizationPrompt BuildCategorizationPrompt(
        CategorizationContextDto context,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        PromptMode mode);

    /// <summary>
    /// Builds a prompt for categorizing a single transaction using a pre-cleaned
    /// payee "friendly name" supplied by the caller (rather than re-extracted by
    /// the builder from the raw description). Intended for the description-first
    /// orchestration path in <c>EnsembleCategorizationService</c>: the payee is
    /// normalized + LLM-cleaned once, then the cleaned value is passed in together
    /// with the raw bank description (<c>context.Description</c>) and any amount /
    /// account / type clue.
    /// </summary>
    CategorizationPrompt BuildCategorizationPromptWithDescription(
        CategorizationContextDto context,
        string? payeeDescription,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        PromptMode mode);

    /// <summary>
    /// Builds a prompt for categorizing multiple transactions in a single request.
    /// More efficient for batch processing during training.
    /// </summary>
    BatchCategorizationPrompt BuildBatchPrompt(
        IReadOnlyList<CategorizationContextDto> contexts,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> accountNames,
        PromptMode mode);

    /// <summary>
    /// Builds a category discovery prompt for pioneer onboarding.
    /// Sends N sample transactions to a cloud LLM and asks it to propose
    /// a complete category taxonomy with coverage score.
    /// </summary>
    DiscoveryPrompt BuildDiscoveryPrompt(
        IReadOnlyList<CategorizationContextDto> sampleTransactions);
}
