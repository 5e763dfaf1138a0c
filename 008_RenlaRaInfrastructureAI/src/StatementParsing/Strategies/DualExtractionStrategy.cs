/*
 * Turns a bank statement PDF into one parse result by running a PDF extraction service twice and
 * an LLM once, then choosing between the outcomes. TryExtractAsync first asks the service for raw
 * tables and uses them to fill in missing statement dates. It then asks the same service for
 * parsed transactions. Next it sends a prompt built from the raw tables to a local Llama model,
 * falling back to Gemini, and reads the JSON reply back into transactions. The raw result's
 * Metadata is shared, mutable state: ExtractStatementDatesFromRawText may replace it, and the date
 * backfill, the prompt and the LLM result all read it afterwards. Each candidate is checked with a
 * beginning-plus-transactions-equals-ending test, and the method returns the best candidate, or
 * null when there is nothing usable or any exception occurs.
 */
using System.Text.Json;

using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Infrastructure.AI.Gemini;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.AI.PdfExtraction;
using RenlaRa.Infrastructure.AI.StatementParsing;

using Microsoft.Extensions.Logging;

namespace RenlaRa.Infrastructure.AI.StatementParsing.Strategies;

/// <summary>
/// Dual extraction strategy that combines the best of both worlds:
/// 1. Python PDFPlumber for accurate financial data (balances, dates)
/// 2. LLM for column identification and transaction extraction from raw table data
///
/// This ensures balance accuracy while leveraging LLM understanding of bank layouts.
/// </summary>
internal sealed class DualExtractionStrategy : IStatementExtractionStrategy
{
    /// <summary>
    /// All three services are optional. A null PDF client makes TryExtractAsync return null at
    /// once, and a null Gemini or Llama service means that LLM is simply skipped.
    /// </summary>
    private readonly IPdfExtractionClient? _pdfExtractionClient;
    private readonly IGeminiService? _geminiService;
    private readonly ILocalLlamaService? _localLlamaService;
    private readonly ILogger<DualExtractionStrategy> _logger;

    /// <summary>
    /// Only the logger is required; the optional parameters default to null so the strategy can be
    /// built when some services are not registered.
    /// </summary>
    public DualExtractionStrategy(
        ILogger<DualExtractionStrategy> logger,
        IPdfExtractionClient? pdfExtractionClient = null,
        IGeminiService? geminiService = null,
        ILocalLlamaService? localLlamaService = null)
    {
        _logger = logger;
        _pdfExtractionClient = pdfExtractionClient;
        _geminiService = geminiService;
        _localLlamaService = localLlamaService;
    }

    public string Name => "Dual Extraction (Python + LLM)";

    public int Priority => 40;

    /// <summary>
    /// Returns null when the strategy is switched off, the service is down, no candidate exists, or
    /// anything throws. Otherwise it returns the Python result or the LLM result, chosen by balance
    /// validation.
    /// </summary>
    public async Task<BankStatementParseResult?> TryExtractAsync(StatementExtractionContext context, CancellationToken ct = default)
    {
        // Any one of these conditions opts out before any call to the extraction service is made.
        if (context.UseSimpleFlow || _pdfExtractionClient is null || !context.PdfExtractionEnabled)
        {
            return null;
        }

        try
        {
            // Check if Python extraction service is available
            bool isServiceAvailable = await _pdfExtractionClient.IsServiceAvailableAsync(ct);
            // Checking availability first avoids two extraction calls that would both fail against
            // a service that is down.
            if (!isServiceAvailable)
            {
                _logger.LogDebug("Python PDF extraction service not available");
                return null;
            }

            _logger.LogInformation("Running dual extraction for {Filename}: Python + LLM", context.Filename);

            // Step 1: Extract raw data for LLM (to identify columns)
            RawPdfExtractionResult rawResult = await _pdfExtractionClient.ExtractRawAsync(context.PdfBytes, context.Filename, accountType: null, cancellationToken: ct);

            DateOnly? extractedStartDate = null;
            DateOnly? extractedEndDate = null;

            // Dates are only taken when raw tables exist. Otherwise both stay null and the Python
            // result keeps whatever dates it produced itself.
            if (rawResult.Success && rawResult.Tables.Count > 0)
            {
                // Fill in statement dates from raw text where Python did not find them
                ExtractStatementDatesFromRawText(rawResult);
                // Metadata is read only after the call, because ExtractStatementDatesFromRawText
                // may have swapped in a new metadata object holding inferred dates.
                extractedStartDate = rawResult.Metadata.StatementStartDate;
                extractedEndDate = rawResult.Metadata.StatementEndDate;
                _logger.LogDebug("Extracted statement period: {Start} to {End}", extractedStartDate, extractedEndDate);
            }

            // Step 2: Extract with Python (primary - for balances and transactions)
            PdfExtractionResult pythonResult = await _pdfExtractionClient.ExtractAsync(
                context.PdfBytes,
                context.Filename,
                accountType: null,
                cancellationToken: ct);

            BankStatementParseResult? pythonParsed = null;
            bool pythonValid = false;

            // The Python result counts only when it succeeded and has at least one transaction.
            // Otherwise pythonParsed stays null and pythonValid stays false.
            if (pythonResult.Success && pythonResult.Transactions.Count > 0)
            {
                pythonParsed = pythonResult.ToBankStatementParseResult(_logger);

                // Ensure statement dates are set from extracted data
                if (pythonParsed.StatementStartDate is null && extractedStartDate is not null)
                {
                    // The result is rebuilt through Successful rather than edited. Start and end
                    // dates are both taken from the raw metadata as a pair, and the provider name
                    // falls back to "Python Extractor" when the converted result has none.
                    pythonParsed = BankStatementParseResult.Successful(
                        pythonParsed.Transactions,
                        pythonParsed.Confidence,
                        pythonParsed.ProviderName ?? "Python Extractor",
                        extractedStartDate,
                        extractedEndDate,
                        pythonParsed.BeginningBalance,
                        pythonParsed.EndingBalance,
                        pythonParsed.AccountNumber,
                        pythonParsed.AccountType,
                        pythonParsed.BankName,
                        pythonParsed.RawExtractedText);
                    _logger.LogDebug("Applied extracted statement dates to Python result");
                }

                // ValidateBalanceMath returns true when either balance is missing, so a result
                // without balances is treated as valid here.
                pythonValid = ValidateBalanceMath(pythonParsed);
                _logger.LogInformation("Python extractor: {Count} transactions, balance validation: {Valid}",
                    pythonResult.Transactions.Count, pythonValid ? "PASSED" : "FAILED");
            }
            else
            {
                _logger.LogWarning("Python extractor returned no transactions");
            }

            // Step 3: Extract with LLM using raw table data
            BankStatementParseResult? llmParsed = await TryLlmColumnIdentificationWithRawDataAsync(rawResult, ct);
            bool llmValid = false;

            // Only results accepted by IsUsableResult are balance-checked. An unusable one leaves
            // llmValid false but can still be ruled out again further down.
            if (StatementParsingUtilities.IsUsableResult(llmParsed))
            {
                llmValid = ValidateBalanceMath(llmParsed);
                _logger.LogInformation("LLM hybrid extractor: {Count} transactions, balance validation: {Valid}",
                    llmParsed.Transactions.Count, llmValid ? "PASSED" : "FAILED");
            }
            else
            {
                _logger.LogWarning("LLM hybrid extraction returned no transactions");
            }

            // Step 4: Choose the best result
            // Prefer balance-validated results
            if (llmValid && pythonValid)
            {
                // Both valid - compare balance differences to choose the better one
                decimal pythonDiff = GetBalanceDifference(pythonParsed!);
                decimal llmDiff = GetBalanceDifference(llmParsed!);

                if (pythonDiff <= llmDiff)
                {
                    _logger.LogInformation("Both extractions valid, using Python result (better balance accuracy: {PythonDiff:C} vs {LlmDiff:C})", pythonDiff, llmDiff);
                    return pythonParsed;
                }
                else
                {
                    _logger.LogInformation("Both extractions valid, using LLM result (better balance accuracy: {LlmDiff:C} vs {PythonDiff:C})", llmDiff, pythonDiff);
                    return llmParsed;
                }
            }
            else if (llmValid)
            {
                _logger.LogInformation("Using LLM result (Python failed validation)");
                return llmParsed;
            }
            else if (pythonValid && pythonParsed is not null)
            {
                _logger.LogInformation("Using Python result (LLM failed validation)");
                return pythonParsed;
            }
            else if (StatementParsingUtilities.IsUsableResult(llmParsed))
            {
                // Neither validated perfectly, but LLM got transactions
                _logger.LogWarning("Neither extraction passed validation, using LLM result as fallback");
                return llmParsed;
            }
            else if (pythonParsed is not null)
            {
                // Last resort: use Python result even if validation failed
                _logger.LogWarning("Neither extraction passed validation, using Python result as fallback");
                return pythonParsed;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Dual extraction failed, trying next strategy");
        }

        return null;
    }

    /// <summary>
    /// Validates that beginning balance + transactions = ending balance (within tolerance).
    /// </summary>
    private bool ValidateBalanceMath(BankStatementParseResult result)
    {
        if (!result.BeginningBalance.HasValue || !result.EndingBalance.HasValue)
        {
            _logger.LogDebug("Cannot validate balance math - missing beginning or ending balance");
            return true; // Can't validate without balances
        }

        if (result.Transactions.Count == 0)
        {
            return result.BeginningBalance.HasValue &&
                   result.EndingBalance.HasValue &&
                   Math.Abs(result.BeginningBalance.Value - result.EndingBalance.Value) < 0.01m;
        }

        // Only transactions marked IsValid and carrying an amount are summed. GetBalanceDifference
        // uses the same filter, so validation and ranking always agree on the sum.
        decimal transactionSum = result.Transactions
            .Where(t => t.IsValid && t.Amount.HasValue)
            .Sum(t => t.Amount!.Value);

        decimal calculatedEnding = result.BeginningBalance.Value + transactionSum;
        decimal actualEnding = result.EndingBalance.Value;
        decimal difference = Math.Abs(calculatedEnding - actualEnding);

        // Use tolerance of 2% or $5.00, whichever is larger
        decimal tolerance = Math.Max(Math.Abs(actualEnding) * 0.02m, 5.00m);
        bool isValid = difference <= tolerance;

        _logger.LogDebug(
            "Balance validation: beginning={Beginning}, sum={Sum}, calculated={Calculated}, actual={Actual}, diff={Diff}, tolerance={Tolerance}, valid={Valid}",
            result.BeginningBalance, transactionSum, calculatedEnding, actualEnding, difference, tolerance, isValid);

        if (!isValid)
        {
            _logger.LogWarning(
                "Balance validation FAILED: {Beginning} + {Sum} = {Calculated}, but ending balance is {Actual} (diff={Diff})",
                result.BeginningBalance, transactionSum, calculatedEnding, actualEnding, difference);
        }

        return isValid;
    }

    /// <summary>
    /// Gets the absolute difference between calculated and actual ending balance.
    /// </summary>
    private static decimal GetBalanceDifference(BankStatementParseResult result)
    {
        if (!result.BeginningBalance.HasValue || !result.EndingBalance.HasValue)
        {
            return decimal.MaxValue; // Invalid
        }

        decimal transactionSum = result.Transactions
            .Where(t => t.IsValid && t.Amount.HasValue)
            .Sum(t => t.Amount!.Value);

        decimal calculatedEnding = result.BeginningBalance.Value + transactionSum;
        decimal actualEnding = result.EndingBalance.Value;

        return Math.Abs(calculatedEnding - actualEnding);
    }

    /// <summary>
    /// Uses raw table data from Python extractor to identify columns via LLM.
    /// </summary>
    private async Task<BankStatementParseResult?> TryLlmColumnIdentificationWithRawDataAsync(
        RawPdfExtractionResult rawResult,
        CancellationToken ct)
    {
        if (!rawResult.Success || rawResult.Tables.Count == 0)
        {
            return BankStatementParseResult.Failed("No raw data available for LLM extraction", null);
        }

        // Check if local LLM is available first
        if (_localLlamaService?.ModelExists == true)
        {
            try
            {
                BankStatementParseResult? result = await TryHybridExtractionWithRawDataAsync(rawResult, ct);
                if (StatementParsingUtilities.IsUsableResult(result))
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Local LLM hybrid extraction failed");
            }
        }

        // Check if Gemini is available
        if (_geminiService?.IsConfigured == true)
        {
            try
            {
                BankStatementParseResult? result = await TryHybridExtractionWithGeminiAndRawDataAsync(rawResult, ct);
                if (StatementParsingUtilities.IsUsableResult(result))
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Gemini hybrid extraction failed");
            }
        }

        return BankStatementParseResult.Failed("No LLM available for column identification", null);
    }

    /// <summary>
    /// Exceptions from loading or generation are not caught here;
    /// TryLlmColumnIdentificationWithRawDataAsync catches them and moves on to Gemini. The provider
    /// label stays the one ParseHybridExtractionResponse assigns.
    /// </summary>
    private async Task<BankStatementParseResult?> TryHybridExtractionWithRawDataAsync(
        RawPdfExtractionResult rawResult,
        CancellationToken ct)
    {
        // Building the prompt calls ExtractStatementDatesFromRawText again. That call returns
        // early once an end date is already present, so the earlier inference is kept.
        string prompt = BuildHybridExtractionPrompt(rawResult);

        // Ensure model is loaded
        if (!_localLlamaService!.IsReady)
        {
            // The model is loaded for the statement-parsing task only when it is not ready yet, so
            // repeated calls do not reload it.
            await _localLlamaService.InitializeForTaskAsync(AITaskType.StatementParsing, ct);
        }

        _logger.LogInformation("Sending raw table data to local LLM for transaction extraction");
        string response = await _localLlamaService.GenerateAsync(
            "You are a bank statement parser that extracts transactions from structured table data.",
            prompt,
            ct);

        BankStatementParseResult? result = ParseHybridExtractionResponse(response, rawResult);

        if (StatementParsingUtilities.IsUsableResult(result))
        {
            _logger.LogInformation("Hybrid extraction parsed {Count} transactions from local LLM", result.Transactions.Count);
        }

        return result;
    }

    /// <summary>
    /// Uses the same prompt and parser as the local path. The only difference is that a usable
    /// result is rebuilt to replace the provider label with "Hybrid (Raw + Gemini)".
    /// </summary>
    private async Task<BankStatementParseResult?> TryHybridExtractionWithGeminiAndRawDataAsync(
        RawPdfExtractionResult rawResult,
        CancellationToken ct)
    {
        string prompt = BuildHybridExtractionPrompt(rawResult);

        _logger.LogInformation("Sending raw table data to Gemini for transaction extraction");
        string response = await _geminiService!.GenerateAsync(
            "You are a bank statement parser that extracts transactions from structured table data.",
            prompt,
            ct);

        BankStatementParseResult? result = ParseHybridExtractionResponse(response, rawResult);

        if (StatementParsingUtilities.IsUsableResult(result))
        {
            _logger.LogInformation("Hybrid extraction with Gemini parsed {Count} transactions", result.Transactions.Count);
            return BankStatementParseResult.Successful(
                result.Transactions,
                result.Confidence,
                "Hybrid (Raw + Gemini)",
                result.StatementStartDate,
                result.StatementEndDate,
                result.BeginningBalance,
                result.EndingBalance,
                result.AccountNumber,
                result.AccountType,
                result.BankName);
        }

        // An unusable result is returned unchanged so the caller can skip it and report failure.
        return result;
    }

    /// <summary>
    /// Tries to extract statement end date from raw text using regex patterns.
    /// </summary>
    private void ExtractStatementDatesFromRawText(RawPdfExtractionResult rawResult)
    {
        // If dates are already set by Python, don't override
        if (rawResult.Metadata.StatementEndDate.HasValue)
        {
            return;
        }

        // Combine all cell text to search for date patterns
        string allText = string.Join("\n", rawResult.Tables.SelectMany(t => t.Rows.Select(r => string.Join(" ", r))));

        // Look for explicit end date patterns first
        string[] endDatePatterns = new[]
        {
            @"Statement\s*Closing\s*Date\s*(\d{1,2}/\d{1,2}/\d{2,4})",
            @"Statement\s*End\s*Date\s*:?\s*(\d{1,2}/\d{1,2}/\d{2,4})",
            @"Closing\s*Date\s*:?\s*(\d{1,2}/\d{1,2}/\d{2,4})",
            @"Period\s*End(?:ing)?\s*:?\s*(\d{1,2}/\d{1,2}/\d{2,4})",
            @"Through\s*:?\s*(\d{1,2}/\d{1,2}/\d{2,4})",
        };

        DateOnly? statementEndDate = null;
        // Regex.Match looks only at the first occurrence of each pattern. If that occurrence's
        // date fails to parse, the loop moves on to the next pattern and does not try later
        // occurrences.
        foreach (string pattern in endDatePatterns)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(allText, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (match.Success && StatementParsingUtilities.TryParseDate(match.Groups[1].Value, out DateOnly statementEndDateTemp))
            {
                statementEndDate = statementEndDateTemp;
                _logger.LogDebug("Extracted statement end date from raw text: {Date}", statementEndDate);
                break;
            }
        }

        // Look for billing cycle pattern
        int? billingCycleDays = null;
        // Takes the first run of digits after "Billing Cycle". The "Number of Days in" prefix is
        // optional, and the value is only used when an end date was found.
        System.Text.RegularExpressions.Match cycleMatch = System.Text.RegularExpressions.Regex.Match(allText,
            @"(?:Number\s*of\s*Days?\s*in\s*)?Billing\s*Cycle\s*:?\s*(\d+)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (cycleMatch.Success && int.TryParse(cycleMatch.Groups[1].Value, out int days))
        {
            billingCycleDays = days;
            _logger.LogDebug("Extracted billing cycle days: {Days}", days);
        }

        // Infer dates if we have end date
        if (statementEndDate.HasValue)
        {
            // Without a billing cycle the span defaults to 30 days. The start is cycleDays before
            // the end, so a 31-day cycle puts the start 31 days earlier.
            int cycleDays = billingCycleDays ?? 30;
            DateOnly statementStartDate = statementEndDate.Value.AddDays(-cycleDays);

            // Update metadata
            rawResult.Metadata = new PdfStatementMetadata
            {
                BankName = rawResult.Metadata.BankName,
                AccountNumber = rawResult.Metadata.AccountNumber,
                AccountType = rawResult.Metadata.AccountType,
                StatementStartDate = statementStartDate,
                StatementEndDate = statementEndDate.Value,
                BeginningBalance = rawResult.Metadata.BeginningBalance,
                EndingBalance = rawResult.Metadata.EndingBalance,
                TotalDeposits = rawResult.Metadata.TotalDeposits,
                TotalWithdrawals = rawResult.Metadata.TotalWithdrawals
            };

            _logger.LogInformation("Inferred statement period from raw text: {Start} to {End} ({Days} days)",
                statementStartDate, statementEndDate, cycleDays);
        }
    }

    /// <summary>
    /// Builds the prompt in this order: the task line, any bank hint, the metadata fields that are
    /// present, every table capped at 100 rows, and the instructions with the exact JSON shape
    /// expected back. It may update rawResult.Metadata first as a side effect.
    /// </summary>
    private string BuildHybridExtractionPrompt(RawPdfExtractionResult rawResult)
    {
        // Try to extract dates from raw text before building prompt
        ExtractStatementDatesFromRawText(rawResult);

        System.Text.StringBuilder sb = new();

        sb.AppendLine("Analyze the following bank statement data and extract ALL transactions.");
        sb.AppendLine();

        // Add bank-specific hints if provided
        if (!string.IsNullOrEmpty(rawResult.LlmPromptHint))
        {
            sb.AppendLine(rawResult.LlmPromptHint);
            sb.AppendLine();
        }

        // Add metadata
        sb.AppendLine("=== STATEMENT METADATA ===");
        if (rawResult.Metadata.BankName is not null)
        {
            sb.AppendLine($"Bank: {rawResult.Metadata.BankName}");
        }

        if (rawResult.Metadata.AccountType is not null)
        {
            sb.AppendLine($"Account Type: {rawResult.Metadata.AccountType}");
        }

        if (rawResult.Metadata.StatementStartDate.HasValue)
        {
            sb.AppendLine($"Statement Start: {rawResult.Metadata.StatementStartDate:yyyy-MM-dd}");
        }

        if (rawResult.Metadata.StatementEndDate.HasValue)
        {
            sb.AppendLine($"Statement End: {rawResult.Metadata.StatementEndDate:yyyy-MM-dd}");
        }

        if (rawResult.Metadata.BeginningBalance.HasValue)
        {
            // The dollar sign is literal text, and N2 formats the balance with two decimals and
            // the current culture's separators.
            sb.AppendLine($"Beginning Balance: ${rawResult.Metadata.BeginningBalance:N2}");
        }

        if (rawResult.Metadata.EndingBalance.HasValue)
        {
            sb.AppendLine($"Ending Balance: ${rawResult.Metadata.EndingBalance:N2}");
        }

        sb.AppendLine();

        // Add raw table data
        sb.AppendLine("=== EXTRACTED TABLES ===");

        foreach (RawTableData table in rawResult.Tables)
        {
            // The label shows TableIndex plus one next to the table's PageNumber.
            sb.AppendLine($"\n--- Table {table.TableIndex + 1} (Page {table.PageNumber}) ---");

            if (table.Headers.Count > 0)
            {
                sb.AppendLine($"Headers: {string.Join(" | ", table.Headers)}");
            }

            // The header always reports the full row count, even when only part of the rows are
            // listed below it.
            sb.AppendLine($"Rows ({table.Rows.Count}):");

            // A table with 250 rows lists its first 100 and then adds "... and 150 more rows",
            // which keeps the prompt size bounded.
            foreach (List<string> row in table.Rows.Take(100)) // Limit per table
            {
                sb.AppendLine($"  {string.Join(" | ", row)}");
            }

            if (table.Rows.Count > 100)
            {
                sb.AppendLine($"  ... and {table.Rows.Count - 100} more rows");
            }
        }

        sb.AppendLine();
        sb.AppendLine("=== YOUR TASK ===");
        // The field names requested here (transactions, confidence, amountColumnIdentified,
        // balanceColumnIdentified) are the ones ParseHybridExtractionResponse reads, so they must
        // be changed together.
        sb.AppendLine(@"
CRITICAL: Identify the AMOUNT column, NOT the BALANCE column!

Look at the table headers and data to determine:
1. Which column contains the DATE
2. Which column contains the DESCRIPTION/PAYEE
3. Which column contains the TRANSACTION AMOUNT (money spent or received)
4. Which column is the RUNNING BALANCE (cumulative total - DO NOT use this as amount!)

Common patterns:
- ""Date | Description | Amount | Balance"" - use the THIRD column (Amount), not the fourth (Balance)
- ""Date | Description | Debit | Credit | Balance"" - use Debit/Credit columns, not Balance
- The BALANCE column shows running totals that slowly increase/decrease
- The AMOUNT column shows individual transaction values (usually smaller numbers)

SIGN CONVENTION:
- Withdrawals, purchases, payments, fees = NEGATIVE (money leaving)
- Deposits, credits, refunds = POSITIVE (money entering)

RESPOND WITH ONLY THIS JSON:
{
  ""transactions"": [
    {""date"": ""YYYY-MM-DD"", ""description"": ""PAYEE NAME"", ""amount"": -45.99},
    {""date"": ""YYYY-MM-DD"", ""description"": ""DEPOSIT"", ""amount"": 1500.00}
  ],
  ""confidence"": 0.85,
  ""amountColumnIdentified"": ""Column 3 - Amount"",
  ""balanceColumnIdentified"": ""Column 4 - Balance (not used)""
}

VALIDATION: Beginning balance + sum(transaction amounts) should ≈ ending balance
If math doesn't work, you used the wrong column!");

        return sb.ToString();
    }

    /// <summary>
    /// Never returns null. A JSON error becomes a Failed result, while any other exception
    /// propagates to the caller. Dates, balances and account details come from the raw metadata,
    /// not from the LLM.
    /// </summary>
    private BankStatementParseResult ParseHybridExtractionResponse(string response, RawPdfExtractionResult rawResult)
    {
        try
        {
            string cleanedResponse = response.Trim();
            // For a fenced reply, the opening fence line is dropped and the closing fence and
            // everything after it are cut off.
            if (cleanedResponse.StartsWith("```"))
            {
                string[] lines = cleanedResponse.Split('\n');
                cleanedResponse = string.Join('\n', lines
                    .Skip(1)
                    .TakeWhile(l => !l.StartsWith("```")));
            }

            // The greedy match runs from the first "{" to the last "}", which drops surrounding
            // prose. The matched text is passed through LlmJsonSanitizer before parsing.
            System.Text.RegularExpressions.Match jsonMatch = System.Text.RegularExpressions.Regex.Match(cleanedResponse, @"\{[\s\S]*\}", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (!jsonMatch.Success)
            {
                _logger.LogWarning("Could not find JSON in hybrid extraction response: {Response}", response);
                return BankStatementParseResult.Failed("LLM response did not contain valid JSON", null);
            }

            using var doc = JsonDocument.Parse(LlmJsonSanitizer.Sanitize(jsonMatch.Value));
            JsonElement root = doc.RootElement;

            var amountColumn = StatementParsingUtilities.ParseString(root, "amountColumnIdentified");
            var balanceColumn = StatementParsingUtilities.ParseString(root, "balanceColumnIdentified");
            _logger.LogInformation("LLM identified columns - Amount: {Amount}, Balance: {Balance}", amountColumn, balanceColumn);

            // Confidence defaults to 0.75 when the reply lacks it or it cannot be read as a
            // decimal.
            decimal confidence = StatementParsingUtilities.ParseDecimal(root, "confidence") ?? 0.75m;

            var transactions = new List<ParsedTransaction>();

            if (root.TryGetProperty("transactions", out JsonElement txArray) && txArray.ValueKind == JsonValueKind.Array)
            {
                // Row numbers start at 1 and advance even for entries that ParseTransaction
                // rejects, so the numbers match positions in the JSON array. The statement dates
                // are passed so that ParseTransaction can use them.
                int row = 1;
                foreach (JsonElement tx in txArray.EnumerateArray())
                {
                    ParsedTransaction? parsed = StatementParsingUtilities.ParseTransaction(_logger, tx, row++, 
                        rawResult.Metadata.StatementStartDate, rawResult.Metadata.StatementEndDate);
                    if (parsed is not null)
                    {
                        transactions.Add(parsed);
                    }
                }
            }

            // An empty transaction list alone is not a failure. It fails only when the metadata
            // also has no dates and no balances; otherwise a successful result with no
            // transactions is returned.
            if (transactions.Count == 0 && !rawResult.Metadata.StatementStartDate.HasValue && !rawResult.Metadata.StatementEndDate.HasValue && !rawResult.Metadata.BeginningBalance.HasValue && !rawResult.Metadata.EndingBalance.HasValue)
            {
                return BankStatementParseResult.Failed("LLM could not extract any data from the table data", null);
            }

            StatementParsingUtilities.LogTransactionSummary(_logger, transactions, "Hybrid (Raw + Local LLM)", 
                rawResult.Metadata.BeginningBalance, rawResult.Metadata.EndingBalance);

            // The provider label is fixed at "Hybrid (Raw + Local LLM)" here, even when the reply
            // came from Gemini, which is why the Gemini path rebuilds the result.
            return BankStatementParseResult.Successful(
                transactions,
                confidence,
                "Hybrid (Raw + Local LLM)",
                startDate: rawResult.Metadata.StatementStartDate,
                endDate: rawResult.Metadata.StatementEndDate,
                beginningBalance: rawResult.Metadata.BeginningBalance,
                endingBalance: rawResult.Metadata.EndingBalance,
                accountNumber: rawResult.Metadata.AccountNumber,
                accountType: rawResult.Metadata.AccountType,
                bankName: rawResult.Metadata.BankName);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Failed to parse hybrid extraction JSON response: {Response}", response);
            return BankStatementParseResult.Failed("Failed to parse LLM response: " + ex.Message, null);
        }
    }
}
