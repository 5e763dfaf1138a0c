/*
 * Answers a single-transaction category query by copying the query fields into a categorization
 * context and asking the AI service for one suggestion. If an alternative service is present, a
 * non-empty suggestion with positive confidence and no alternatives is enriched with fuzzy-matched
 * alternatives. The search is steered by the amount's sign. The amount's sign is passed through
 * exactly as the client sent it, and it drives both the AI's reading and the direction hint.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.AI.Queries;

/// <summary>
/// Query to get AI category suggestions for a transaction.
/// </summary>
public record GetAISuggestionQuery(
    string PayeeName,
    decimal Amount,
    DateOnly Date,
    string? Memo = null,
    Guid? AccountId = null,
    string? AccountType = null) : IRequest<CategorizationSuggestionDto>;

/// <summary>
/// Handler for GetAISuggestionQuery.
/// Queries AI categorization service for suggestions.
/// </summary>
public class GetAISuggestionQueryHandler
    : IRequestHandler<GetAISuggestionQuery, CategorizationSuggestionDto>
{
    private readonly IAICategorizationService _aiService;
    /// <summary>
    /// Optional: when it was not supplied, the enrichment step is skipped and the AI result is
    /// returned untouched.
    /// </summary>
    private readonly ICategoryAlternativeService? _alternativeService;
    private readonly ILogger<GetAISuggestionQueryHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetAISuggestionQueryHandler"/> class.
    /// </summary>
    public GetAISuggestionQueryHandler(
        IAICategorizationService aiService,
        ILogger<GetAISuggestionQueryHandler> logger,
        ICategoryAlternativeService? alternativeService = null)
    {
        // Only the AI service is null-checked here; the logger is stored as given.
        _aiService = aiService ?? throw new ArgumentNullException(nameof(aiService));
        _alternativeService = alternativeService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<CategorizationSuggestionDto> Handle(
        GetAISuggestionQuery request,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("[GetAISuggestion] === SINGLE AI SUGGESTION REQUEST ===");
        _logger.LogInformation("[GetAISuggestion] Payee: '{Payee}', Amount: {Amount}, Date: {Date}", request.PayeeName, request.Amount, request.Date);

        // When no account is given, AccountId becomes Guid.Empty rather than null.
        var context = new CategorizationContextDto
        {
            PayeeName = request.PayeeName,
            Amount = request.Amount,
            Date = request.Date,
            Memo = request.Memo,
            AccountId = request.AccountId ?? Guid.Empty,
            AccountType = request.AccountType
        };

        _logger.LogDebug("[GetAISuggestion] Calling AICategorizationService.GetSuggestionAsync...");
        var result = await _aiService.GetSuggestionAsync(context, cancellationToken);

        _logger.LogInformation(
            "[GetAISuggestion] Result: Category='{Category}', Confidence={Confidence:P0}, Provider='{Provider}', Reasoning='{Reasoning}'",
            result.SuggestedCategoryFullPath ?? "(none)",
            result.Confidence,
            result.ProviderName ?? "(none)",
            result.Reasoning ?? "(none)");

        // Enrich with fuzzy-matched alternatives when the LLM confidently picked a category.
        // Skipped when confidence is too low (no pick) or when alternatives are already set
        // (e.g. another caller path that did its own match enrichment).
        if (_alternativeService != null
            && result != CategorizationSuggestionDto.Empty
            && result.Confidence > 0
            && (result.Alternatives == null || result.Alternatives.Count == 0))
        {
            // The lookup key prefers the short category name, then the full path, then an empty
            // string. Results are capped at five and carry the sign-derived direction hint.
            var alternatives = await _alternativeService.FindAlternativesAsync(
                result.SuggestedCategoryName ?? result.SuggestedCategoryFullPath ?? string.Empty,
                result.SuggestedCategoryId,
                DirectionHint(request.Amount),
                maxResults: 5,
                cancellationToken);

            if (alternatives.Count > 0)
            {
                // The `with` expression produces a new record that differs only in Alternatives,
                // so the AI service's returned instance itself is not modified.
                result = result with { Alternatives = alternatives };
                _logger.LogDebug(
                    "[GetAISuggestion] Enriched with {Count} fuzzy-matched alternatives",
                    alternatives.Count);
            }
        }

        // When enrichment was skipped or found nothing, the AI result is returned exactly as
        // received.
        return result;
    }

    /// <summary>
    /// Maps sign to direction: -12.50 gives Expense, 40 gives Income, and 0 gives null, so a zero
    /// amount sends no direction hint.
    /// </summary>
    private static RenlaRa.Domain.Categorization.CategoryType? DirectionHint(decimal amount) => amount switch
    {
        < 0 => RenlaRa.Domain.Categorization.CategoryType.Expense,
        > 0 => RenlaRa.Domain.Categorization.CategoryType.Income,
        _ => null,
    };
}
