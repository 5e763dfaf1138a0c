/*
 * Scores bank transactions dated within a week either side of an Amazon capture's invoice date,
 * and saves the matches, match clearing and per-item splits that follow from them.
 * FindMatchesAsync loads the capture, fetches the transactions in that window, scores each with
 * CalculateMatchScore, and keeps those scoring 50 or more, best first. RecordMatchAsync,
 * ClearMatchAsync and CreateSplitTransactionAsync each reload the capture, change it through its
 * own methods, update it through the repositories, and then call SaveChangesAsync on the shared
 * unit of work. AutoMatchUnmatchedCapturesAsync chains FindMatchesAsync and RecordMatchAsync for
 * each unmatched capture.
 */
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Amazon.Services;

/// <summary>
/// Service for matching Amazon captures to bank transactions.
/// </summary>
public partial class AmazonMatchingService : IAmazonMatchingService
{
    private readonly IAmazonCaptureRepository _captureRepository;
    private readonly IAmazonInvoiceRepository _invoiceRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<AmazonMatchingService> _logger;

    /// <summary>
    /// Common Amazon identifiers in bank transactions.
    /// </summary>
    private static readonly Regex[] AmazonPatterns =
    {
        AmazonPrimeRegex(),
        AmazonMktpRegex(),
        AmazonDigitalRegex(),
        AmazonComRegex(),
        PrimeVideoRegex(),
        AmazonGenericRegex()
    };

    /// <summary>
    /// Each pattern ignores case and allows any whitespace, including none, between its words.
    /// Their position in AmazonPatterns sets their weight in CalculateMatchScore, so the generic
    /// pattern has to stay last.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*PRIME", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonPrimeRegex();
    [GeneratedRegex(@"AMZN\s*MKTP\s*US", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonMktpRegex();
    [GeneratedRegex(@"AMZN\s*DIGITAL", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonDigitalRegex();
    [GeneratedRegex(@"AMAZON\.COM", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonComRegex();
    [GeneratedRegex(@"PRIME\s*VIDEO", RegexOptions.IgnoreCase)]
    private static partial Regex PrimeVideoRegex();
    [GeneratedRegex(@"(AMAZON|AMZN)", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonGenericRegex();

    public AmazonMatchingService(
        IAmazonCaptureRepository captureRepository,
        IAmazonInvoiceRepository invoiceRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<AmazonMatchingService> logger)
    {
        // Every dependency is required, so a null fails here with ArgumentNullException rather
        // than later at first use.
        _captureRepository = captureRepository ?? throw new ArgumentNullException(nameof(captureRepository));
        _invoiceRepository = invoiceRepository ?? throw new ArgumentNullException(nameof(invoiceRepository));
        _transactionRepository = transactionRepository ?? throw new ArgumentNullException(nameof(transactionRepository));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<AmazonMatchResult> FindMatchesAsync(Guid captureId, CancellationToken cancellationToken = default)
    {
        var capture = await _captureRepository.GetByIdAsync(new AmazonCaptureId(captureId), cancellationToken);
        if (capture == null)
        {
            return new AmazonMatchResult { MatchFound = false, NoMatchReason = "Capture not found." };
        }

        // The window runs seven days either side of the invoice date, which is the same reach as
        // the last date band in CalculateMatchScore that still adds points.
        var dateStart = capture.InvoiceDate.AddDays(-7);
        var dateEnd = capture.InvoiceDate.AddDays(7);

        var transactions = await _transactionRepository.GetByDateRangeAsync(dateStart, dateEnd, true, cancellationToken);
        // The result is materialized once, so it can be both counted and iterated without
        // enumerating the source again.
        var transactionList = transactions.ToList();

        if (transactionList.Count == 0)
        {
            return new AmazonMatchResult { MatchFound = false, NoMatchReason = "No transactions found in the date range." };
        }

        var candidates = new List<MatchCandidateDto>();

        foreach (var txn in transactionList)
        {
            var (score, reasons, warnings) = CalculateMatchScore(capture, txn);

            // Candidates must score at least 50. For example, an exact amount (40) on the same day
            // (25) gives 65 and passes even with no Amazon text, while a $3 difference (10) three
            // days off (15) with only the generic pattern (10) gives 35 and is dropped.
            if (score >= 50)
            {
                // The payee falls back from the original name to the display name to an empty
                // string, and the account name is always the fixed text "Unknown".
                candidates.Add(new MatchCandidateDto
                {
                    TransactionId = txn.Id.Value,
                    TransactionDate = txn.Date,
                    Amount = txn.Amount.Amount,
                    PayeeName = txn.PayeeOriginalName ?? txn.PayeeDisplayName ?? "",
                    AccountName = "Unknown",
                    Score = score,
                    MatchReasons = reasons,
                    Warnings = warnings
                });
            }
        }

        // OrderByDescending is stable, so candidates with tied scores keep the order the
        // repository returned them in.
        candidates = candidates.OrderByDescending(c => c.Score).ToList();

        // MatchFound and NoMatchReason both come from the candidate count, and BestMatch is null
        // when the list is empty.
        return new AmazonMatchResult
        {
            MatchFound = candidates.Count > 0,
            BestMatch = candidates.FirstOrDefault(),
            Candidates = candidates,
            NoMatchReason = candidates.Count == 0 ? "No matching transactions found." : null
        };
    }

    public async Task RecordMatchAsync(Guid captureId, Guid transactionId, int confidence, string? notes = null, CancellationToken cancellationToken = default)
    {
        var capture = await _captureRepository.GetByIdAsync(new AmazonCaptureId(captureId), cancellationToken);
        // Unlike FindMatchesAsync, which returns a result with a reason, a missing capture here
        // throws.
        if (capture == null)
            throw new InvalidOperationException($"Capture {captureId} not found.");

        // The confidence is passed through unchanged, whether it is a computed score or a caller's
        // value.
        capture.RecordMatch(new TransactionId(transactionId), confidence, notes);
        await _captureRepository.UpdateAsync(capture, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        _logger.LogInformation("Matched Amazon capture {CaptureId} to transaction {TransactionId} with confidence {Confidence}", captureId, transactionId, confidence);
    }

    public async Task ClearMatchAsync(Guid captureId, CancellationToken cancellationToken = default)
    {
        var capture = await _captureRepository.GetByIdAsync(new AmazonCaptureId(captureId), cancellationToken);
        if (capture == null)
            throw new InvalidOperationException($"Capture {captureId} not found.");

        capture.ClearMatch();
        await _captureRepository.UpdateAsync(capture, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        _logger.LogInformation("Cleared match from Amazon capture {CaptureId}", captureId);
    }

    public async Task<Guid> CreateSplitTransactionAsync(Guid captureId, CancellationToken cancellationToken = default)
    {
        var capture = await _captureRepository.GetByIdAsync(new AmazonCaptureId(captureId), cancellationToken);
        if (capture == null)
            throw new InvalidOperationException($"Capture {captureId} not found.");

        // All four checks run before anything is modified, so a failure at any of them leaves both
        // the capture and the transaction untouched.
        if (!capture.CanCreateSplit)
            throw new InvalidOperationException($"Capture is not in a valid state to create splits. Current status: {capture.Status}");

        if (capture.MatchedTransactionId == null)
            throw new InvalidOperationException("Capture is not matched to a transaction.");

        var invoice = await _invoiceRepository.GetByCaptureIdWithItemsAsync(new AmazonCaptureId(captureId), cancellationToken);
        if (invoice == null || invoice.Items.Count == 0)
            throw new InvalidOperationException("No invoice items found for this capture.");

        var transaction = await _transactionRepository.GetByIdWithSplitsAsync(capture.MatchedTransactionId, cancellationToken);
        if (transaction == null)
            throw new InvalidOperationException($"Matched transaction {capture.MatchedTransactionId.Value} not found.");

        // Existing splits are removed first, so running this again replaces the splits instead of
        // adding a second set.
        if (transaction.Splits.Count > 0)
        {
            _logger.LogDebug("Clearing {Count} existing splits from transaction", transaction.Splits.Count);
            transaction.ClearSplits();
        }

        foreach (var item in invoice.Items)
        {
            // The item total is negated, so an item totalling 12.50 becomes a USD split of -12.50.
            var splitAmount = -item.TotalPrice;
            transaction.AddSplit(
                Money.USD(splitAmount),
                item.SuggestedCategoryId,
                item.Description);
        }

        // Both aggregates are updated before the single SaveChangesAsync, so the new splits and
        // the capture's split-created state are saved together.
        await _transactionRepository.UpdateAsync(transaction, cancellationToken);
        capture.MarkSplitCreated();
        await _captureRepository.UpdateAsync(capture, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Created {SplitCount} splits for Amazon capture {CaptureId}",
            invoice.Items.Count,
            captureId);

        return capture.MatchedTransactionId.Value;
    }

    /// <summary>
    /// The minimum is compared with a best-match score that FindMatchesAsync has already limited to
    /// 50 or more, so any minimum of 50 or below accepts every best match. Each match is saved on
    /// its own through RecordMatchAsync, so if a later capture fails, the matches made before it
    /// stay saved.
    /// </summary>
    public async Task<int> AutoMatchUnmatchedCapturesAsync(int minimumConfidence = 80, CancellationToken cancellationToken = default)
    {
        var unmatched = await _captureRepository.GetUnmatchedAsync(cancellationToken);
        int matchedCount = 0;

        foreach (var capture in unmatched)
        {
            var result = await FindMatchesAsync(capture.Id.Value, cancellationToken);
            if (result.MatchFound && result.BestMatch != null && result.BestMatch.Score >= minimumConfidence)
            {
                await RecordMatchAsync(capture.Id.Value, result.BestMatch.TransactionId, result.BestMatch.Score, "Auto-matched", cancellationToken);
                matchedCount++;
            }
        }

        _logger.LogInformation("Auto-matched {MatchedCount} out of {TotalCount} unmatched Amazon captures", matchedCount, unmatched.Count);

        return matchedCount;
    }

    /// <summary>
    /// The score adds up to 40 for the amount, 25 for the date and 25 for Amazon text, then
    /// subtracts penalties, so the highest reachable score is 90. For example, an exact amount on
    /// the next day with "AMZN Mktp US" scores 40 + 20 + 22 = 82, which clears the default
    /// auto-match minimum of 80.
    /// </summary>
    private (int Score, List<string> Reasons, List<string> Warnings) CalculateMatchScore(AmazonCapture capture, RenlaRa.Domain.Transactions.Transaction txn)
    {
        var score = 0;
        var reasons = new List<string>();
        var warnings = new List<string>();

        // Only magnitudes are compared, so a negative outflow of -23.45 matches a charge of 23.45.
        var transactionAmount = Math.Abs(txn.Amount.Amount);
        var amountDiff = Math.Abs(capture.AmountCharged - transactionAmount);

        // The bands are open at the top: a difference of 0.50 earns 25, 4.99 earns 10, and exactly
        // 5.00 earns nothing.
        if (amountDiff < 0.01m)
        {
            score += 40;
            reasons.Add("Exact amount match");
        }
        else if (amountDiff < 1.00m)
        {
            score += 25;
            reasons.Add($"Close amount match (diff: ${amountDiff:F2})");
        }
        else if (amountDiff < 5.00m)
        {
            score += 10;
            warnings.Add($"Amount differs by ${amountDiff:F2}");
        }
        else
        {
            warnings.Add($"Large amount difference: ${amountDiff:F2}");
        }

        // DayNumber gives whole calendar days. Because zero is handled first, the next branch
        // catches only a difference of exactly one day.
        var daysDiff = Math.Abs(capture.InvoiceDate.DayNumber - txn.Date.DayNumber);
        if (daysDiff == 0)
        {
            score += 25;
            reasons.Add("Same day as invoice");
        }
        else if (daysDiff <= 1)
        {
            score += 20;
            reasons.Add("Within 1 day of invoice");
        }
        else if (daysDiff <= 3)
        {
            score += 15;
            reasons.Add($"{daysDiff} days from invoice");
        }
        else if (daysDiff <= 7)
        {
            score += 10;
            warnings.Add($"{daysDiff} days from invoice date");
        }
        else
        {
            warnings.Add($"{daysDiff} days from invoice (may not match)");
        }

        var payeeUpper = (txn.PayeeOriginalName ?? txn.PayeeDisplayName ?? "").ToUpperInvariant();
        var memoUpper = (txn.Memo ?? "").ToUpperInvariant();
        // The payee and memo are joined with a space, so a pattern can match in either field
        // without running across the boundary between them.
        var combinedText = payeeUpper + " " + memoUpper;

        var hasAmazonPattern = false;

        for (int i = 0; i < AmazonPatterns.Length; i++)
        {
            if (AmazonPatterns[i].IsMatch(combinedText))
            {
                // Only the first matching pattern counts, and it earns 25 minus 3 per position: 25
                // for the Prime pattern, 22 for the marketplace pattern, down to 10 for the
                // generic one at position 5.
                var baseScore = 25 - (i * 3);
                score += Math.Max(10, baseScore);
                reasons.Add("Amazon pattern detected");
                hasAmazonPattern = true;
                break;
            }
        }

        if (!hasAmazonPattern)
        {
            warnings.Add("No Amazon identifier in payee/description");
        }

        // The penalties lower the score of transactions that have already been categorized or
        // split, so they rank below untouched ones.
        if (txn.CategoryId != null)
        {
            score -= 10;
            warnings.Add("Transaction already has category");
        }

        if (txn.Splits.Count > 0)
        {
            score -= 20;
            warnings.Add("Transaction already has splits");
        }

        // The score is clamped to the range 0 to 100. Penalties can push a weak score below zero,
        // for example 10 - 10 - 20 = -20, which becomes 0.
        return (Math.Min(100, Math.Max(0, score)), reasons, warnings);
    }
}
