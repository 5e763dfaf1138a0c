/*
 * Answers an AutoMatchAmazonOrdersCommand by passing its MinimumConfidence threshold and
 * cancellation token to the injected matching service, then wraps the returned count in an
 * AutoMatchAmazonOrdersResult.
 */
using MediatR;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Commands;

/// <summary>
/// Handles batch auto-matching of Amazon orders to bank transactions.
/// Delegates to IAmazonOrderMatchingService.AutoMatchUnmatchedOrdersAsync.
/// </summary>
public class AutoMatchAmazonOrdersCommandHandler
    : IRequestHandler<AutoMatchAmazonOrdersCommand, AutoMatchAmazonOrdersResult>
{
    private readonly IAmazonOrderMatchingService _matchingService;

    public AutoMatchAmazonOrdersCommandHandler(IAmazonOrderMatchingService matchingService)
    {
        _matchingService = matchingService;
    }

    public async Task<AutoMatchAmazonOrdersResult> Handle(
        AutoMatchAmazonOrdersCommand request,
        CancellationToken ct)
    {
        // The threshold is forwarded unchanged, so a command built without setting it uses the
        // record's default of 80.
        var matchedCount = await _matchingService.AutoMatchUnmatchedOrdersAsync(
            request.MinimumConfidence, ct);

        return new AutoMatchAmazonOrdersResult
        {
            MatchedCount = matchedCount
        };
    }
}
