/*
 * Converts the sidecar's PDF extraction result into the import pipeline's
 * BankStatementParseResult, and offers lookups over its transaction sections. The main mapping
 * returns early on failure, logs raw amount totals when a logger is given, and keeps only dated,
 * described transactions as parsed rows with a memo built from section and raw text. From the same
 * data it separately collects loan payment breakdowns and installment purchases. Logging never
 * changes the result, and every log block is skipped when logger is null.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Extension methods for converting PDF extraction results to bank statement parse results
/// </summary>
public static class PdfExtractionResultExtensions
{
    /// <summary>
    /// Maps a PDF extraction result into the canonical BankStatementParseResult used by the import
    /// pipeline. Credits and debits both ride through; sign convention depends on the
    /// parser that produced the result.
    /// </summary>
    public static BankStatementParseResult ToBankStatementParseResult(this PdfExtractionResult result, ILogger? logger = null)
    {
        // A failed extraction short-circuits before any logging or mapping, so nothing below runs
        // on partial data.
        if (!result.Success)
        {
            return BankStatementParseResult.Failed(
                result.ErrorMessage ?? "PDF extraction failed",
                rawText: null);
        }

        // Raw diagnostic — Python parser output before any mapping.
        if (logger is not null)
        {
            logger.LogInformation(
                "[SignPipeline] Raw from Python parser ({Extractor}): BeginningBalance={BeginBal}, EndingBalance={EndBal}, TxCount={TxCount}, Period={Start} to {End}",
                result.ExtractorUsed,
                result.Metadata.BeginningBalance?.ToString("F2") ?? "null",
                result.Metadata.EndingBalance?.ToString("F2") ?? "null",
                result.Transactions.Count,
                result.Metadata.StatementStartDate?.ToString("yyyy-MM-dd") ?? "null",
                result.Metadata.StatementEndDate?.ToString("yyyy-MM-dd") ?? "null");
        }

        // Log raw amounts
        if (logger is not null)
        {
            // Zero amounts count with the credits here, so amounts of -20, 0 and 50 log 1 debit
            // (sum -20.00) and 2 credits (sum 50.00).
            var negativeCount = result.Transactions.Count(t => t.Amount < 0);
            var positiveCount = result.Transactions.Count(t => t.Amount >= 0);
            var negativeSum = result.Transactions.Where(t => t.Amount < 0).Sum(t => t.Amount);
            var positiveSum = result.Transactions.Where(t => t.Amount >= 0).Sum(t => t.Amount);
            logger.LogInformation(
                "[SignPipeline] Raw Python tx amounts: {DebitCount} debits (sum={DebitSum:F2}), {CreditCount} credits (sum={CreditSum:F2})",
                negativeCount, negativeSum, positiveCount, positiveSum);
        }

        // Rows without a date or with an empty description are dropped silently; RowNumber is
        // passed through unchanged, so gaps remain where rows were dropped.
        var parsedTransactions = result.Transactions
            .Where(tx => tx.Date is not null && !string.IsNullOrEmpty(tx.Description))
            .Select(tx => ParsedTransaction.Valid(
                rowNumber: tx.RowNumber,
                date: tx.Date!.Value,
                amount: tx.Amount,
                payee: tx.Description,
                memo: BuildMemo(tx),
                transactionType: tx.TransactionType,
                checkImageBase64: tx.CheckImageBase64,
                ocrPayee: tx.OcrPayee))
            .ToList();

        // Build LoanStatementPaymentBreakdown records for mortgage/loan import
        // so LoanPaymentBreakdowns can be hydrated downstream. A transaction is a payment
        // breakdown row if it has both principal and interest components.
        IReadOnlyList<LoanStatementPaymentBreakdown>? loanPaymentBreakdowns = null;
        // This reads result.Transactions again rather than the filtered list, so a breakdown row
        // with an empty description is still used here.
        var breakdownRows = result.Transactions
            .Where(tx => tx.Date is not null
                      && tx.PrincipalAmount is not null
                      && tx.InterestAmount is not null)
            .ToList();

        if (breakdownRows.Count > 0)
        {
            // TotalPayment takes the absolute amount, so a -1500.00 payment and a 1500.00 one give
            // the same total; a missing escrow becomes 0.
            var rawBreakdowns = breakdownRows
                .Select(tx => new LoanStatementPaymentBreakdown(
                    PaymentDate: tx.Date!.Value,
                    TotalPayment: Math.Abs(tx.Amount),
                    PrincipalPortion: tx.PrincipalAmount!.Value,
                    InterestPortion: tx.InterestAmount!.Value,
                    EscrowPortion: tx.EscrowAmount ?? 0m))
                .ToList();

            // Merge receives all raw rows, and its output, not rawBreakdowns, is what reaches the
            // logs below and the parse result.
            loanPaymentBreakdowns = LoanPaymentBreakdownMerger.Merge(rawBreakdowns);

            // This log fires only when merging changed the row count.
            if (loanPaymentBreakdowns.Count != rawBreakdowns.Count && logger is not null)
            {
                logger.LogInformation(
                    "[LoanParser] Merged {Raw} statement rows into {Merged} payment breakdowns (principal-only rows folded into their payment)",
                    rawBreakdowns.Count, loanPaymentBreakdowns.Count);
            }

            foreach (var breakdown in loanPaymentBreakdowns)
            {
                if (logger is not null)
                {
                    logger.LogInformation(
                        "[LoanParser] Breakdown {Date}: total={Total:F2} principal={P:F2} interest={I:F2} escrow={E:F2}",
                        breakdown.PaymentDate,
                        breakdown.TotalPayment,
                        breakdown.PrincipalPortion,
                        breakdown.InterestPortion,
                        breakdown.EscrowPortion);
                }
            }
        }

        // Apple Card: extract installment purchases with their total financed amounts
        IReadOnlyList<InstallmentPurchase>? installmentPurchases = null;

        // Extract Apple Card installment purchases if the installment section exists.
        var installmentSection = result.Sections
            .FirstOrDefault(s => s.SectionName.Equals(
                "Apple Card Monthly Installments",
                StringComparison.OrdinalIgnoreCase));

        // Only the first section with this name, compared ignoring case, is read; without it
        // installmentPurchases stays null rather than becoming an empty list.
        if (installmentSection is not null)
        {
            // Entries with no date, or with a TotalFinanced that is null, zero or negative, are
            // skipped.
            installmentPurchases = installmentSection.Transactions
                .Where(t => t.Date is not null && t.TotalFinanced is not null && t.TotalFinanced > 0)
                .Select(t => new InstallmentPurchase(
                    PurchaseDate: t.Date!.Value,
                    Description: t.Description,
                    FullPrincipal: t.TotalFinanced!.Value))
                .ToList();

            if (logger is not null)
            {
                logger.LogInformation(
                    "[Installments] Extracted {Count} installment purchases from statement section",
                    installmentPurchases.Count);
            }
        }

        // Confidence is converted from double to decimal, and the source label is the extractor
        // name with a fixed prefix.
        return BankStatementParseResult.Successful(
            parsedTransactions,
            (decimal)result.Confidence,
            "PdfExtractor:" + result.ExtractorUsed,
            result.Metadata.StatementStartDate,
            result.Metadata.StatementEndDate,
            result.Metadata.BeginningBalance,
            result.Metadata.EndingBalance,
            result.Metadata.AccountNumber,
            result.Metadata.AccountType,
            result.Metadata.BankName,
            loanPaymentBreakdowns: loanPaymentBreakdowns,
            installmentPurchases: installmentPurchases);
    }

    /// <summary>
    /// For SectionName "Fees" and RawText "LATE FEE" this returns "[Fees] LATE FEE"; with neither
    /// present it returns null rather than an empty string.
    /// </summary>
    private static string? BuildMemo(PdfExtractedTransaction tx)
    {
        var parts = new List<string>();
        // A section named "Main", matched exactly and case-sensitively, is left out of the memo.
        if (!string.IsNullOrEmpty(tx.SectionName) && tx.SectionName != "Main")
        {
            parts.Add($"[{tx.SectionName}]");
        }
        if (!string.IsNullOrEmpty(tx.RawText))
        {
            parts.Add(tx.RawText);
        }
        return parts.Count > 0 ? string.Join(" ", parts) : null;
    }

    /// <summary>
    /// Gets transactions for a specific section
    /// </summary>
    public static List<PdfExtractedTransaction> GetTransactionsForSection(this PdfExtractionResult result, string sectionName)
    {
        // Returns the section's own list, so changes to it change the result; an unknown name
        // gives a new empty list.
        return result.Sections
            .FirstOrDefault(s => s.SectionName.Equals(sectionName, StringComparison.OrdinalIgnoreCase))
            ?.Transactions ?? new List<PdfExtractedTransaction>();
    }

    /// <summary>
    /// Gets all section names found in the statement
    /// </summary>
    public static List<string> GetSectionNames(this PdfExtractionResult result)
    {
        // Names come from the sections themselves when any exist, otherwise from the metadata's
        // detected names, whose list instance is returned as is.
        if (result.Sections.Count > 0)
        {
            return result.Sections.Select(s => s.SectionName).ToList();
        }
        return result.Metadata.DetectedSections;
    }

}
