/*
 * Sorts each assistant decision, in request order, into skipped, AI-bound or applied. An applied
 * decision loads its transaction, categorizes it, queues it through UpdateAsync and may then store
 * a payee pattern through SavePayeePatternAsync. Failures are caught per decision, so one bad
 * transaction never stops the loop, and the unit of work is saved once at the end.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

public partial class ApplyAssistantDecisionsCommandHandler
{
    /// <summary>
    /// Skipped and AI-bound decisions are only listed back. Each decision with a category sets it
    /// on its transaction; with RememberChoice and a pattern it also saves the bank wording on the
    /// payee. A decision that fails adds one error and the rest go on; all changes are saved once.
    /// </summary>
    public async Task<ApplyDecisionsResult> Handle(
        ApplyAssistantDecisionsCommand request,
        CancellationToken cancellationToken)
    {
        var categorized = 0;
        var patternsSaved = 0;
        var forAI = new List<Guid>();
        var skipped = new List<Guid>();
        var errors = new List<string>();

        foreach (var decision in request.Decisions)
        {
            // Skip is tested before UseAI, so a decision with both flags set counts as skipped.
            if (decision.Skip)
            {
                skipped.Add(decision.TransactionId);
                continue;
            }

            if (decision.UseAI)
            {
                forAI.Add(decision.TransactionId);
                continue;
            }

            // A decision that is neither skipped nor AI-bound but has no category is also reported
            // as skipped, not as an error.
            if (decision.SelectedCategoryId is not Guid categoryId)
            {
                skipped.Add(decision.TransactionId);
                continue;
            }

            try
            {
                var transaction = await _transactionRepository.GetByIdAsync(
                    new TransactionId(decision.TransactionId), cancellationToken);
                if (transaction is null)
                {
                    // A missing transaction adds an error without a log entry, unlike the
                    // exceptions caught below.
                    errors.Add($"Transaction {decision.TransactionId} not found");
                    continue;
                }

                // DetermineSourceFromMethod gets an empty string for a null method, while
                // Categorize still receives the raw, possibly null, CategoryMethod.
                var method = decision.CategoryMethod ?? string.Empty;
                transaction.Categorize(
                    new CategoryId(categoryId),
                    DetermineSourceFromMethod(method),
                    decision.CategoryMethod,
                    decision.CategoryConfidence);
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                // The count rises only after UpdateAsync returns; if UpdateAsync throws, this
                // decision is not counted.
                categorized++;

                if (decision.RememberChoice && !string.IsNullOrWhiteSpace(decision.PayeePattern))
                {
                    // The payee name falls back in order, so with no PayeeName and no
                    // PayeeDisplayName the pattern text itself becomes the name.
                    var payeeName = decision.PayeeName ?? transaction.PayeeDisplayName ?? decision.PayeePattern;
                    if (await SavePayeePatternAsync(payeeName, decision.PayeePattern, categoryId, cancellationToken))
                    {
                        patternsSaved++;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to apply decision for transaction {TransactionId}", decision.TransactionId);
                errors.Add($"Transaction {decision.TransactionId}: {ex.Message}");
            }
        }

        // A pattern is only saved after a categorization is counted, so this check also covers
        // every saved pattern.
        if (categorized > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return new ApplyDecisionsResult
        {
            CategorizedCount = categorized,
            PatternsSaved = patternsSaved,
            ForAIProcessing = forAI,
            Skipped = skipped,
            Errors = errors
        };
    }
}
