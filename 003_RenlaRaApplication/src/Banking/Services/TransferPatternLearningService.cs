using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
///     Service for learning transfer patterns from user-confirmed transfer links
/// </summary>
public class TransferPatternLearningService : ITransferPatternLearningService
{
    private readonly ITransferPatternRepository _patternRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<TransferPatternLearningService> _logger;

    /// <summary>
    ///     Creates a new instance of the transfer pattern learning service
    /// </summary>
    public TransferPatternLearningService(
        ITransferPatternRepository patternRepository,
        IUnitOfWork unitOfWork,
        ILogger<TransferPatternLearningService> logger)
    {
        _patternRepository = patternRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    ///     Learns from a single confirmed transfer link (user clicked confirm in UI)
    /// </summary>
    public async Task LearnFromConfirmedMatchAsync(
        TransferLink confirmedLink,
        Transaction outgoingTransaction,
        Transaction incomingTransaction,
        CancellationToken ct = default)
    {
        // Normalize the payee to match the learning format
        var normalizedPayee = TransferPattern.NormalizePayee(
            outgoingTransaction.PayeeOriginalName ?? outgoingTransaction.PayeeDisplayName ?? string.Empty);

        // A missing or blank payee on the outgoing side stops learning entirely; nothing is found,
        // added or saved.
        if (string.IsNullOrWhiteSpace(normalizedPayee))
        {
            _logger.LogDebug(
                "Skipping pattern learning - no payee text for transaction {TransactionId}",
                outgoingTransaction.Id);
            return;
        }

        // Whole days from outgoing to incoming: outgoing on the 3rd and incoming on the 5th gives
        // 2, and an incoming posted earlier gives a negative value.
        var dateOffset = incomingTransaction.Date.DayNumber - outgoingTransaction.Date.DayNumber;

        // Check if pattern already exists
        var existingPattern = await _patternRepository.FindPatternAsync(
            outgoingTransaction.AccountId,
            incomingTransaction.AccountId,
            normalizedPayee,
            ct);

        // Patterns are keyed by both account ids plus the normalized outgoing payee; the incoming
        // payee is stored only when a pattern is first created.
        if (existingPattern != null)
        {
            // Update existing pattern
            existingPattern.RecordConfirmation(dateOffset);
            await _patternRepository.UpdateAsync(existingPattern, ct);

            _logger.LogDebug(
                "Updated transfer pattern: '{Payee}' -> Account {IncomingAccountId} (now {Count}x confirmed)",
                normalizedPayee, incomingTransaction.AccountId, existingPattern.ConfirmationCount);
        }
        else
        {
            // Create new pattern
            var normalizedIncomingPayee = TransferPattern.NormalizePayee(
                incomingTransaction.PayeeOriginalName ?? incomingTransaction.PayeeDisplayName ?? string.Empty);

            var newPattern = TransferPattern.Create(
                outgoingTransaction.AccountId,
                incomingTransaction.AccountId,
                normalizedPayee,
                normalizedIncomingPayee,
                dateOffset);

            await _patternRepository.AddAsync(newPattern, ct);

            _logger.LogDebug(
                "Created new transfer pattern: '{Payee}' -> Account {IncomingAccountId}",
                normalizedPayee, incomingTransaction.AccountId);
        }

        // Each single confirmation saves at once, unlike the batch path, which saves once at the
        // end.
        await _unitOfWork.SaveChangesAsync(ct);
    }

    /// <summary>
    ///     Learns from multiple confirmed matches in a batch (full import matching)
    /// </summary>
    /// <remarks>
    ///     This version uses in-memory tracking to de-duplicate patterns within the batch.
    ///     For multiple TransferLinks pointing to the same incoming transaction, only a single
    ///     pattern learning event is recorded, preventing duplicate pattern creation.
    /// </remarks>
    public async Task LearnFromBatchAsync(
        IEnumerable<(TransferLink Link, Transaction OutgoingTransaction, Transaction IncomingTransaction)> confirmedMatches,
        CancellationToken ct = default)
    {
        // Track patterns learned in this batch to avoid duplicates
        // Key: (OutgoingAccountId, IncomingAccountId, NormalizedPayee)
        var addedPatterns = new HashSet<(Guid OutgoingAccountId, Guid IncomingAccountId, string NormalizedPayee)>();
        var count = 0;

        foreach (var (link, outgoing, incoming) in confirmedMatches)
        {
            ct.ThrowIfCancellationRequested();

            // All items share one set, so a pattern created earlier in the batch is not created
            // again; it is not yet in the database for the lookup to find.
            await LearnFromConfirmedMatchInternalAsync(link, outgoing, incoming, addedPatterns, ct);
            count++;
        }

        // The count includes items skipped for a blank payee or as duplicates, so the logged
        // number is the count of matches handled, not of patterns written.
        if (count > 0)
        {
            // A cancellation part-way through throws before this save, so earlier updates in the
            // batch are not saved here.
            await _unitOfWork.SaveChangesAsync(ct);
            _logger.LogInformation("Learned {Count} transfer patterns from batch", count);
        }
    }

    /// <summary>
    ///     Internal method that tracks added patterns to avoid duplicates within a batch
    /// </summary>
    private async Task LearnFromConfirmedMatchInternalAsync(
        TransferLink confirmedLink,
        Transaction outgoingTransaction,
        Transaction incomingTransaction,
        HashSet<(Guid OutgoingAccountId, Guid IncomingAccountId, string NormalizedPayee)>? addedPatterns,
        CancellationToken ct)
    {
        // Normalize the payee to match the learning format
        var normalizedPayee = TransferPattern.NormalizePayee(
            outgoingTransaction.PayeeOriginalName ?? outgoingTransaction.PayeeDisplayName ?? string.Empty);

        if (string.IsNullOrWhiteSpace(normalizedPayee))
            return;

        // Same day difference as in the single-match path.
        var dateOffset = incomingTransaction.Date.DayNumber - outgoingTransaction.Date.DayNumber;

        // Create pattern key for de-duplication
        var patternKey = (
            outgoingTransaction.AccountId.Value,
            incomingTransaction.AccountId.Value,
            normalizedPayee.ToLowerInvariant().Trim()
        );

        // Check if pattern already exists in database
        var existingPattern = await _patternRepository.FindPatternAsync(
            outgoingTransaction.AccountId,
            incomingTransaction.AccountId,
            normalizedPayee,
            ct);

        // The database lookup comes first, so a pattern that already exists is updated again for
        // every repeat in the batch; the set only blocks a second creation.
        if (existingPattern != null)
        {
            // Update existing pattern
            existingPattern.RecordConfirmation(dateOffset);
            await _patternRepository.UpdateAsync(existingPattern, ct);

            // Track that we've processed this pattern in this batch
            addedPatterns?.Add(patternKey);
        }
        else if (addedPatterns != null && addedPatterns.Contains(patternKey))
        {
            // Pattern was already added in this batch, skip
            _logger.LogDebug(
                "Skipping duplicate pattern in batch: '{Payee}' -> Account {IncomingAccountId}",
                normalizedPayee, incomingTransaction.AccountId);
        }
        else
        {
            // Create new pattern
            var normalizedIncomingPayee = TransferPattern.NormalizePayee(
                incomingTransaction.PayeeOriginalName ?? incomingTransaction.PayeeDisplayName ?? string.Empty);

            var newPattern = TransferPattern.Create(
                outgoingTransaction.AccountId,
                incomingTransaction.AccountId,
                normalizedPayee,
                normalizedIncomingPayee,
                dateOffset);

            await _patternRepository.AddAsync(newPattern, ct);

            // Track that we've added this pattern in this batch
            addedPatterns?.Add(patternKey);
        }
    }
}
