/*
 * Matches an imported candidate against existing transactions when either side is a transfer,
 * comparing absolute amounts and dates while ignoring payee. If neither the candidate nor any
 * existing transaction is a transfer, TryMatchAsync returns null at once. Otherwise it scans the
 * existing transactions, skips those linked to invoice payments, filters by amount tolerance, and
 * then applies a date filter. That filter is the statement period when both statement dates are
 * set, or DateToleranceDays otherwise. It keeps the highest-confidence result. The logger is
 * optional, and every log call is skipped when it is null.
 */
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches transactions marked as transfers by amount and date only.
/// </summary>
public class TransferAmountMatchingHandler : ITransactionMatchingHandler
{
	private readonly ILogger<TransferAmountMatchingHandler>? _logger;

	public TransferAmountMatchingHandler(ILogger<TransferAmountMatchingHandler>? logger = null)
	{
		_logger = logger;
	}

	public string Name => "TransferAmount";

	public int Priority => 3;

	public Task<TransactionMatchResult?> TryMatchAsync(
		MatchCandidate candidate,
		IReadOnlyList<ExistingTransaction> existingTransactions,
		MatchingOptions options,
		CancellationToken ct = default)
	{
		// Only applies when the candidate or at least one existing transaction is a transfer.
		bool candidateIsTransfer = candidate.IsTransfer;
		// Both dates must be present; with only one set, the day-tolerance window is used instead.
		bool hasStatementDateRange = options.StatementStartDate.HasValue &&
									 options.StatementEndDate.HasValue;

		if (!candidateIsTransfer &&
			!existingTransactions.Any(e => e.IsTransfer))
		{
			return Task.FromResult<TransactionMatchResult?>(null);
		}

		// Absolute values let a debit pair with a credit of the same size, so -250.00 matches
		// 250.00.
		var candidateAmount = Math.Abs(candidate.Amount);
		TransactionMatchResult? bestMatch = null;

		// These counters only feed the no-match debug message at the end.
		int debugTransfersChecked = 0;
		int debugAmountMatches = 0;

		foreach (var existing in existingTransactions)
		{
			ct.ThrowIfCancellationRequested();

			// Skip linked transactions
			if (existing.IsLinkedToInvoicePayment)
			{
				continue;
			}

			// Only match when at least one side is a transfer
			if (!candidateIsTransfer && !existing.IsTransfer)
			{
				continue;
			}

			debugTransfersChecked++;

			// === AMOUNT MATCH ===
			var existingAmount = Math.Abs(existing.Amount);
			if (Math.Abs(existingAmount - candidateAmount) > options.AmountTolerance)
			{
				continue;
			}

			debugAmountMatches++;

			// === DATE CHECK ===
			var daysDiff = Math.Abs(candidate.Date.DayNumber - existing.Date.DayNumber);

			// STATEMENT DATE RANGE ENFORCEMENT:
			if (hasStatementDateRange)
			{
				var statementStart = options.StatementStartDate!.Value;
				var statementEnd = options.StatementEndDate!.Value;

				// The range is inclusive and only the existing transaction's date is checked, so
				// the gap to the candidate's date is not limited here.
				if (existing.Date < statementStart || existing.Date > statementEnd)
				{
					_logger?.LogDebug(
						"[TransferAmount] Transfer {ExistingId} amount match but DATE OUTSIDE STATEMENT PERIOD: {Date} not in [{Start}, {End}]",
						existing.Id, existing.Date, statementStart, statementEnd);
					continue;
				}
			}
			else
			{
				// No statement dates — fall back to DateToleranceDays
				if (daysDiff > options.DateToleranceDays)
				{
					_logger?.LogDebug(
						"[TransferAmount] Transfer {ExistingId} amount match but DATE OUT OF WINDOW: diff={DateDiff} days > tolerance={Tolerance}",
						existing.Id, daysDiff, options.DateToleranceDays);
					continue;
				}
			}

			// === CALCULATE CONFIDENCE ===
			int confidence;
			if (hasStatementDateRange)
			{
				// Within statement period, payee is a weak/not-applicable signal for transfers.
				// Trust the date range.
				confidence = daysDiff == 0 ? 95 : 93;
			}
			else
			{
				// Same day scores 85; otherwise it is 80 minus the day gap, floored at 70. A 3-day
				// gap gives 77, and a 15-day gap gives 70.
				confidence = daysDiff == 0 ? 85 : Math.Max(70, 80 - daysDiff);
			}

			// A MinConfidencePercent above 95 makes this handler reject every match.
			if (confidence < options.MinConfidencePercent)
			{
				continue;
			}

			// Take the highest confidence match
			if (bestMatch is null || confidence > bestMatch.ConfidencePercent)
			{
				// Strict greater-than keeps the first match on ties. With a statement range, every
				// non-same-day match scores 93, so the earliest such match in list order wins.
				var transferSide = candidateIsTransfer && existing.IsTransfer
					? "both sides are transfers"
					: candidateIsTransfer
						? "candidate is transfer"
						: "existing is transfer";

				_logger?.LogDebug(
					"[TransferAmount] POTENTIAL MATCH: {ExistingId} - Amount={Amount:C}, DateDiff={DateDiff} days, Confidence={Confidence}% ({TransferSide})",
					existing.Id, existingAmount, daysDiff, confidence, transferSide);

				bestMatch = new TransactionMatchResult
				{
					MatchedTransactionId = existing.Id,
					ConfidencePercent = confidence,
					MatchType = "TransferAmount",
					HandlerName = Name,
					MatchReasons =
					[
						$"Same amount: {candidateAmount:C}",
						$"Transfer transaction — payee comparison skipped ({transferSide})",
						daysDiff == 0
							? $"Same date: {candidate.Date:d}"
							: $"Date within {daysDiff} day{(daysDiff == 1 ? "" : "s")}: {candidate.Date:d} vs {existing.Date:d}"
					]
				};
			}
		}

		if (bestMatch is not null)
		{
			_logger?.LogInformation(
				"[TransferAmount] MATCH FOUND: {CandidateId} matches {ExistingId} at {Confidence}%",
				candidate.CandidateId, bestMatch.MatchedTransactionId, bestMatch.ConfidencePercent);
		}
		else if (debugTransfersChecked > 0)
		{
			_logger?.LogDebug(
				"[TransferAmount] No match for {CandidateId}: {Checked} transfers checked, {AmountMatches} amount matches",
				candidate.CandidateId, debugTransfersChecked, debugAmountMatches);
		}

		// The work is synchronous, so the result is returned as an already completed task.
		return Task.FromResult(bestMatch);
	}
}
