/*
 * Sends the raw PDF to Gemini with a fixed prompt asking for one JSON object, then turns the text
 * reply into a BankStatementParseResult. TryExtractAsync calls ParseWithGeminiPdfVisionAsync,
 * which builds the prompt, calls GenerateFromPdfAsync and hands the reply to
 * ParseGeminiPdfResponse. That method strips a code fence, cuts out the brace-delimited object,
 * sanitizes and parses it, reads the statement fields, and builds each row with
 * ParseTransactionFromPdfVision. The parser can return a Failed result, but TryExtractAsync passes
 * on only results that IsUsableResult accepts. Anything else becomes null, as do exceptions.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging;

using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Infrastructure.AI.Gemini;

namespace RenlaRa.Infrastructure.AI.StatementParsing.Strategies;

internal sealed class GeminiVisionStrategy : IStatementExtractionStrategy
{
    private readonly IGeminiService? _geminiService;
    private readonly ILogger<GeminiVisionStrategy> _logger;

    public GeminiVisionStrategy(
        ILogger<GeminiVisionStrategy> logger,
        IGeminiService? geminiService = null)
    {
        _logger = logger;
        _geminiService = geminiService;
    }

    public string Name => "Gemini PDF Vision";
    public int Priority => 50;

    public async Task<BankStatementParseResult?> TryExtractAsync(StatementExtractionContext context, CancellationToken ct = default)
    {
        // Comparing with true covers both cases: no injected service (null) and a service whose
        // IsConfigured is false.
        if (_geminiService?.IsConfigured != true)
            return null;

        try
        {
            _logger.LogInformation("Attempting Gemini PDF vision for {Filename}", context.Filename);

            var geminiResult = await ParseWithGeminiPdfVisionAsync(context.PdfBytes, ct);
            // The parse step may hand back a Failed result rather than null. IsUsableResult
            // decides whether it goes back to the caller or becomes null below.
            if (StatementParsingUtilities.IsUsableResult(geminiResult))
            {
                _logger.LogInformation("Gemini PDF vision extracted {Count} transactions",
                    geminiResult!.Transactions.Count);
                return geminiResult;
            }

            _logger.LogWarning("Gemini PDF vision returned no transactions, falling back to text extraction");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Gemini PDF vision failed, falling back to text extraction");
        }

        return null;
    }

    private async Task<BankStatementParseResult?> ParseWithGeminiPdfVisionAsync(byte[] pdfBytes, CancellationToken ct)
    {
        var prompt = BuildPdfVisionPrompt();
        // This is only reached from TryExtractAsync, after the null or unconfigured service has
        // already returned early. That is why the null-forgiving operator is used here.
        var textResponse = await _geminiService!.GenerateFromPdfAsync(pdfBytes, prompt, ct);
        return ParseGeminiPdfResponse(textResponse);
    }

    private static string BuildPdfVisionPrompt()
    {
        // The JSON key names in this prompt must match the property names read in
        // ParseGeminiPdfResponse and ParseTransactionFromPdfVision. Renaming a key in one place
        // without the other makes that value come back missing. The prompt asks for signs in the
        // statement's own convention, not flipped: withdrawals are negative under Rule A, and card
        // purchases are positive under Rule B. The code below copies the amount as returned,
        // without changing it.
        return """
            Analyze this PDF bank statement and extract ALL transactions into a strict JSON structure.

            CRITICAL: AMOUNT vs BALANCE - DO NOT CONFUSE THESE COLUMNS!
            Bank statements typically have MULTIPLE numeric columns. You MUST extract from the correct one:

            - AMOUNT/DEBIT/CREDIT column = The individual transaction value (what actually changed). USE THIS!
            - BALANCE/RUNNING BALANCE column = The cumulative account total AFTER the transaction. DO NOT USE THIS!

            Example row: "01/15  GROCERY STORE  -45.99  1,234.56"
                         Date   Description   AMOUNT   BALANCE (ignore this!)

            The AMOUNT is -45.99 (what the transaction was for)
            The BALANCE is 1,234.56 (running total - DO NOT extract this as the amount!)

            If you see columns like "Withdrawals | Deposits | Balance" - extract from Withdrawals/Deposits, NOT Balance.
            If all amounts are large and similar (like 5000, 4900, 4800...), you're probably extracting the BALANCE column by mistake.

            CRITICAL SIGN CONVENTION - PICK THE RULE THAT MATCHES THE STATEMENT LAYOUT.
            Report the statement's OWN convention. NEVER convert between conventions and
            NEVER decide a sign from the wording of a description.

            RULE A - the statement has SEPARATE columns for money out and money in
            ("Withdrawals | Deposits", "Debits | Credits", "Payments | Charges").
            This is the usual checking/savings layout. Sign by WHICH COLUMN the value is in:
            - Value in the withdrawals/debits column = NEGATIVE (e.g., -45.99)
            - Value in the deposits/credits column  = POSITIVE (e.g., 1500.00)
            A withdrawal printed as "1000.00" in a Withdrawals column is reported as -1000.00.

            RULE B - the statement has ONE single "Amount" column.
            This is the usual credit card / charge account / loan layout. The printed
            NOTATION carries the sign, so TRANSCRIBE IT EXACTLY AS PRINTED:
            - Plain number ("$253.51")        = POSITIVE  ->  253.51
            - Parenthesized ("($119.56)")     = NEGATIVE  -> -119.56
            - Trailing minus ("1,078.39-")    = NEGATIVE  -> -1078.39
            - Trailing "CR" ("119.56 CR")     = NEGATIVE  -> -119.56
            Under Rule B a purchase on a credit card is POSITIVE (it increases the balance
            owed) and a payment or refund is NEGATIVE. Do NOT flip these to "money leaving
            your account" semantics - that conversion is applied later by the application,
            and doing it here would apply it twice.

            The SAME rule applies to beginningBalance and endingBalance: report them as
            printed. A credit card balance owed of "$133.95" is 133.95, and a credit
            balance of "($119.56)" is -119.56.

            EXTRACTION RULES:
            1. Date: Normalize all dates to YYYY-MM-DD format
            2. Description: Combine multi-line descriptions into a single string. Clean up but preserve meaningful info.
            3. Amount: Extract the TRANSACTION AMOUNT (not the balance!). Apply Rule A or Rule B above.
            4. Extract check numbers if present (otherwise null)
            5. Extract the statement period (start and end dates)
            6. Extract beginning and ending balances FROM THE STATEMENT HEADER/SUMMARY, not from transaction rows
            7. Extract bank name and account number (last 4 digits only for security)

            VALIDATION - VERY IMPORTANT:
            - Beginning balance + sum of ALL transaction amounts should approximately equal ending balance
            - If this math doesn't work, you probably extracted from the BALANCE column instead of AMOUNT
            - Individual transaction amounts are usually small (under $1000), while balances are larger running totals
            - Verify the sign rule you used: under Rule A a withdrawal is NEGATIVE; under
              Rule B a credit card purchase is POSITIVE and a payment/refund is NEGATIVE.
              If the balance math above does not work out, you probably used the wrong rule.

            RESPOND WITH ONLY THIS JSON STRUCTURE:
            {
              "statementStartDate": "YYYY-MM-DD",
              "statementEndDate": "YYYY-MM-DD",
              "beginningBalance": 1234.56,
              "endingBalance": 2345.67,
              "bankName": "Bank Name",
              "accountNumber": "1234",
              "accountType": "Checking",
              "transactions": [
                {"date": "YYYY-MM-DD", "description": "GROCERY STORE PURCHASE", "amount": -45.99, "checkNumber": null},
                {"date": "YYYY-MM-DD", "description": "PAYROLL DEPOSIT", "amount": 1500.00, "checkNumber": null}
              ],
              "confidence": 0.85
            }

            DO NOT include any text outside the JSON. Respond with ONLY the JSON object.
            """;
    }

    private BankStatementParseResult? ParseGeminiPdfResponse(string response)
    {
        try
        {
            var cleanJson = response.Trim();

            // Handles fenced replies such as "```json" then the object then "```". The first line
            // is dropped, and lines are kept until the next line that starts with a fence.
            if (cleanJson.StartsWith("```"))
            {
                var lines = cleanJson.Split('\n');
                cleanJson = string.Join('\n', lines.Skip(1).TakeWhile(l => !l.StartsWith("```")));
            }

            // The match is greedy, so it runs from the first "{" to the last "}". Nested objects
            // and the transactions array stay inside it, and prose before or after is discarded.
            // For example, "Here it is: {...} Hope this helps" yields just the object.
            var jsonMatch = Regex.Match(cleanJson, @"\{[\s\S]*\}", RegexOptions.Singleline);
            if (!jsonMatch.Success)
            {
                _logger.LogWarning("Could not find JSON in Gemini PDF response: {Response}", response);
                return BankStatementParseResult.Failed("Gemini response did not contain valid JSON.");
            }

            // The matched text goes through LlmJsonSanitizer before parsing. Only JsonException is
            // caught in this method. Other exceptions rise to the catch in TryExtractAsync.
            using var doc = JsonDocument.Parse(LlmJsonSanitizer.Sanitize(jsonMatch.Value));
            var root = doc.RootElement;

            var statementStart = StatementParsingUtilities.ParseDate(root, "statementStartDate");
            var statementEnd = StatementParsingUtilities.ParseDate(root, "statementEndDate");
            var beginningBalance = StatementParsingUtilities.ParseDecimal(root, "beginningBalance");
            var endingBalance = StatementParsingUtilities.ParseDecimal(root, "endingBalance");
            var bankName = StatementParsingUtilities.ParseString(root, "bankName");
            var accountNumber = StatementParsingUtilities.ParseString(root, "accountNumber");
            var accountType = StatementParsingUtilities.ParseString(root, "accountType");
            // A reply without a confidence value gets 0.8.
            var confidence = StatementParsingUtilities.ParseDecimal(root, "confidence") ?? 0.8m;

            var transactions = new List<ParsedTransaction>();

            if (root.TryGetProperty("transactions", out var transactionsElement) &&
                transactionsElement.ValueKind == JsonValueKind.Array)
            {
                // The row number advances for every array element, skipped ones included, so
                // numbers keep their position in the reply. If element 2 is skipped, the kept rows
                // are numbered 1 and 3.
                int rowNumber = 1;
                foreach (var item in transactionsElement.EnumerateArray())
                {
                    var transaction = ParseTransactionFromPdfVision(item, rowNumber++, statementStart, statementEnd);
                    if (transaction != null)
                        transactions.Add(transaction);
                }
            }

            // Failure is declared only when there are no transactions and none of the four period
            // or balance values was read. A reply with only balances, or only dates, still becomes
            // a Successful result with an empty transaction list.
            if (transactions.Count == 0 && !statementStart.HasValue && !statementEnd.HasValue
                && !beginningBalance.HasValue && !endingBalance.HasValue)
            {
                return BankStatementParseResult.Failed("Gemini could not extract any data from the PDF.");
            }

            StatementParsingUtilities.LogTransactionSummary(_logger, transactions, "Gemini PDF Vision", beginningBalance, endingBalance);

            return BankStatementParseResult.Successful(
                transactions,
                confidence,
                "Gemini PDF Vision",
                statementStart,
                statementEnd,
                beginningBalance,
                endingBalance,
                accountNumber,
                accountType,
                bankName);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Failed to parse Gemini PDF JSON response: {Response}", response);
            return BankStatementParseResult.Failed("Failed to parse Gemini response: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns null to skip a row. Exceptions are caught per row, so one malformed element drops
    /// only itself and not the whole statement.
    /// </summary>
    private ParsedTransaction? ParseTransactionFromPdfVision(
        JsonElement element,
        int rowNumber,
        DateOnly? statementStart = null,
        DateOnly? statementEnd = null)
    {
        try
        {
            var dateStr = StatementParsingUtilities.ParseString(element, "date");
            var description = StatementParsingUtilities.ParseString(element, "description");
            var amount = StatementParsingUtilities.ParseDecimal(element, "amount");
            var checkNumber = StatementParsingUtilities.ParseString(element, "checkNumber");

            // A row needs both a non-blank date string and a numeric amount. A missing description
            // is allowed.
            if (string.IsNullOrWhiteSpace(dateStr) || !amount.HasValue)
            {
                _logger.LogDebug("Skipping row {Row}: missing date or amount", rowNumber);
                return null;
            }

            // The statement start and end dates are passed to the date helper along with the raw
            // string. If the helper cannot produce a date, the row is skipped.
            if (!StatementParsingUtilities.TryParseDateWithStatementPeriod(dateStr, statementStart, statementEnd, out var date))
            {
                _logger.LogDebug("Could not parse date from Gemini: {Date}", dateStr);
                return null;
            }

            // A missing description becomes "Unknown" before it is cleaned into a payee name.
            var payee = StatementParsingUtilities.CleanPayeeName(description ?? "Unknown");
            // The type comes only from the sign of the amount as returned. For example, -45.99
            // becomes "debit" and 1500.00 becomes "credit", and zero counts as "credit". Under
            // Rule B, a positive card purchase is therefore labelled "credit".
            var transactionType = amount >= 0 ? "credit" : "debit";

            if (!string.IsNullOrEmpty(checkNumber))
            {
                _logger.LogDebug("Check #{CheckNumber} detected: {Date} {Payee} {Amount:C}",
                    checkNumber, date, payee, amount);
            }

            return ParsedTransaction.Valid(
                rowNumber: rowNumber,
                date: date,
                amount: amount!.Value,
                payee: payee,
                memo: null,
                checkNumber: checkNumber,
                importId: null,
                transactionType: transactionType);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to parse Gemini transaction at row {Row}", rowNumber);
            return null;
        }
    }
}
