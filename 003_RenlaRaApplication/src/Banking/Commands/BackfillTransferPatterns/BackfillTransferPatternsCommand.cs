/*
 * Seeds transfer patterns from historical data by loading both transactions of every confirmed
 * transfer link and handing all complete link/outgoing/incoming triples to the pattern learning
 * service in a single batch call. The handler returns 0 without learning anything in three cases:
 * active patterns already exist, there are no confirmed links, or no link resolves to two existing
 * transactions. Otherwise it returns how many triples it passed to the learner. It makes no save
 * call of its own.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands.BackfillTransferPatterns;

/// <summary>
/// Command to backfill transfer patterns from existing confirmed links.
/// Used when the feature is first enabled to initialize patterns from historical data.
/// </summary>
public record BackfillTransferPatternsCommand : IRequest<int>;

/// <summary>
/// Handler that backfills transfer patterns from confirmed links.
/// </summary>
public class BackfillTransferPatternsCommandHandler : IRequestHandler<BackfillTransferPatternsCommand, int>
{
    private readonly ITransferPatternRepository _patternRepository;
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ITransferPatternLearningService _patternLearningService;
    private readonly ILogger<BackfillTransferPatternsCommandHandler> _logger;

    public BackfillTransferPatternsCommandHandler(
        ITransferPatternRepository patternRepository,
        ITransferLinkRepository transferLinkRepository,
        ITransactionRepository transactionRepository,
        ITransferPatternLearningService patternLearningService,
        ILogger<BackfillTransferPatternsCommandHandler> logger)
    {
        _patternRepository = patternRepository;
        _transferLinkRepository = transferLinkRepository;
        _transactionRepository = transactionRepository;
        _patternLearningService = patternLearningService;
        _logger = logger;
    }

    /// <summary>
    /// The result is the batch size, not a count read back from the learning service. For example,
    /// 10 confirmed links where 2 reference a missing transaction return 8.
    /// </summary>
    public async Task<int> Handle(BackfillTransferPatternsCommand request, CancellationToken cancellationToken)
    {
        // Idempotency guard: skip if active patterns already exist.
        // This prevents duplicates when the feature is re-enabled or the trigger is fired multiple times.
        var hasExisting = await _patternRepository.HasAnyActiveAsync(cancellationToken);
        if (hasExisting)
        {
            _logger.LogDebug("Transfer patterns already exist, skipping backfill");
            return 0;
        }

        // ToList materializes the links once, so the count check, the log message and the loop all
        // use the same snapshot.
        var confirmedLinks = (await _transferLinkRepository.GetConfirmedAsync(cancellationToken)).ToList();
        
        if (confirmedLinks.Count == 0)
        {
            _logger.LogDebug("No confirmed transfer links found for backfill");
            return 0;
        }

        _logger.LogInformation("Backfilling transfer patterns from {Count} confirmed links", confirmedLinks.Count);

        // Build batch of link/transaction pairs for learning
        var batch = new List<(TransferLink Link, Transaction Outgoing, Transaction Incoming)>();
        // Each link costs two sequential repository lookups, so the run time grows linearly with
        // the number of confirmed links.
        foreach (var link in confirmedLinks)
        {
            var outgoing = await _transactionRepository.GetByIdAsync(link.OutgoingTransactionId, cancellationToken);
            var incoming = await _transactionRepository.GetByIdAsync(link.IncomingTransactionId, cancellationToken);

            // A link with either side missing is skipped on its own rather than aborting the whole
            // backfill.
            if (outgoing == null || incoming == null)
            {
                _logger.LogWarning(
                    "Skipping link {LinkId}: transaction(s) not found (out={OutId}, in={InId})",
                    link.Id, link.OutgoingTransactionId, link.IncomingTransactionId);
                continue;
            }

            batch.Add((link, outgoing, incoming));
        }

        // This is reached only when every confirmed link was skipped in the loop above.
        if (batch.Count == 0)
        {
            _logger.LogWarning("No valid link/transaction pairs found for backfill");
            return 0;
        }

        // The batch is learned in one call. If that call throws, the exception propagates and no
        // count is returned.
        await _patternLearningService.LearnFromBatchAsync(batch, cancellationToken);

        var learnedCount = batch.Count;
        _logger.LogInformation("Backfilled {Count} transfer patterns from confirmed links", learnedCount);

        return learnedCount;
    }
}
