using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Application.AI.Queries;

/// <summary>
/// One line of a register split as supplied by the client. Mirrors the relevant subset of
/// <see cref="RenlaRa.Domain.Entities.TransactionLine"/>: amount on the side the line
/// is on and the line's free-text memo. There is
/// deliberately no CategoryId -- that's the answer the AI provides.
/// </summary>
public record SplitLineInput(decimal Amount, string? Memo);

/// <summary>
/// Returns one AI suggestion per split line, all using the parent transaction's
/// PayeeName and Date as shared context plus the line's own amount/memo for varying detail.
/// Backs the "AI-split" button on expanded register rows: a click asks the server to fill
/// in categories on every unassigned line at once.
///
/// The returned list preserves the input order: response[i] corresponds to splits[i], so
/// the client can match each non-null suggestion back to the line it belongs to without
/// needing an explicit identifier on either side.
/// </summary>
public record GetAISplitSuggestionsQuery(
    string PayeeName,
    decimal TotalAmount,
    DateOnly Date,
    IReadOnlyList<SplitLineInput> Splits,
    Guid? AccountId = null) : IRequest<IReadOnlyList<CategorizationSuggestionDto>>;

/// <summary>
/// Fans out one categorization request per split line through the existing batch AI service.
/// The only new piece compared to <see cref="GetAISuggestionQueryHandler"/> is sharing the parent
/// transaction's payee/date across the per-split contexts.
/// </summary>
public class GetAISplitSuggestionsQueryHandler
    : IRequestHandler<GetAISplitSuggestionsQuery, IReadOnlyList<CategorizationSuggestionDto>>
{
    /// <summary>
    /// This handler keeps no per-request state, so one instance can serve concurrent requests.
    /// </summary>
    private readonly IAICategorizationService _aiService;
    private readonly ILogger<GetAISplitSuggestionsQueryHandler> _logger;

    /// <summary>Initializes a new instance of the <see cref="GetAISplitSuggestionsQueryHandler"/> class.</summary>
    public GetAISplitSuggestionsQueryHandler(
        IAICategorizationService aiService,
        ILogger<GetAISplitSuggestionsQueryHandler> logger)
    {
        // Only the AI service is checked for null. A null logger is accepted here and would fail
        // at the first LogDebug call in Handle.
        _aiService = aiService ?? throw new ArgumentNullException(nameof(aiService));
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CategorizationSuggestionDto>> Handle(
        GetAISplitSuggestionsQuery request,
        CancellationToken cancellationToken)
    {
        // Splits is dereferenced without a guard, so a request with a null Splits list throws here
        // before any AI call is made.
        _logger.LogDebug(
            "Getting AI suggestions for {Count} split lines (payee: {Payee})",
            request.Splits.Count, request.PayeeName);

        // Build one context per split. Each shares the parent's payee + date but carries the
        // line's own amount + memo so the LLM can tell the lines of one split apart.
        var contexts = request.Splits.Select(split => new CategorizationContextDto
        {
            PayeeName = request.PayeeName,
            // AI's expense/income inference reads the amount sign. Register UI shows expenses
            // as positive (user's mental model) but stores them as negative; without this
            // normalization the LLM reads splits of a $144.37 grocery trip as income. Always
            // pass negative for the expense side.
            Amount = split.Amount < 0 ? split.Amount : -Math.Abs(split.Amount),
            Date = request.Date,
            Memo = split.Memo,
            AccountId = request.AccountId ?? Guid.Empty,
        }).ToList();

        // GetBatchSuggestionsAsync preserves input order in its return (result[i] ↔ contexts[i]),
        // which is exactly what lets the caller line each suggestion back up with its split.
        var suggestions = await _aiService.GetBatchSuggestionsAsync(contexts, cancellationToken);

        // The count can differ from Splits.Count if the batch service returns fewer items, so log
        // it as received rather than assuming the two match.
        _logger.LogDebug(
            "Got {Count} AI suggestions for split lines",
            suggestions.Count);

        // The list is returned unchanged, keeping the index pairing with Splits. An empty Splits
        // list gives an empty context list, and whatever the batch service returns for that is
        // passed straight through.
        return suggestions;
    }
}
