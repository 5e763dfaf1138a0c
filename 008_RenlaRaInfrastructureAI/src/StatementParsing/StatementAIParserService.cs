/*
 * Turns a bank statement PDF into a parse result by first trying pluggable extraction strategies
 * and, if none returns a result, extracting text locally and asking AI providers to convert it to
 * JSON. ParseStatementFromPdfAsync builds one shared context from settings and hands it to each
 * strategy in priority order. If no strategy returns a result, it extracts text and passes it to
 * ParseStatementAsync. That method builds the prompts once and walks a provider list in the order
 * Gemini, OpenAI, then Local LLM, returning the first successful parse. ParseAIResponse cuts the
 * JSON out of the reply, sanitizes it and reads fields through StatementParsingUtilities. No state
 * changes after construction, but provider discovery repeats its connection tests on every call
 * and may load the local model.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Infrastructure.AI.Gemini;
using RenlaRa.Infrastructure.AI.LocalLlama;
using RenlaRa.Infrastructure.AI.OpenAI;

namespace RenlaRa.Infrastructure.AI.StatementParsing;

/// <summary>
/// Service that uses AI (Gemini, OpenAI, or Local LLM) to parse bank statement documents.
/// Extracts transactions, balances, and statement period from any bank statement format.
/// </summary>
public class StatementAIParserService : IStatementAIParser
{
    /// <summary>
    /// Every AI dependency is optional; a null field simply means that provider or helper is never
    /// offered, because each use goes through a null-conditional check.
    /// </summary>
    private readonly IGeminiService? _geminiService;
    private readonly IOpenAIService? _openAIService;
    private readonly ILocalLlamaService? _localLlamaService;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly IStatementParserService? _textExtractor;
    private readonly ILogger<StatementAIParserService> _logger;
    /// <summary>
    /// Sorted once in the constructor and never changed afterwards, so the strategy order is fixed
    /// for the lifetime of the service.
    /// </summary>
    private readonly IReadOnlyList<IStatementExtractionStrategy> _strategies;

    /// <summary>
    /// Only the logger is required. With no strategies registered, PDF parsing goes straight to
    /// local text extraction and the AI providers.
    /// </summary>
    public StatementAIParserService(
        ILogger<StatementAIParserService> logger,
        IEnumerable<IStatementExtractionStrategy>? strategies = null,
        IGeminiService? geminiService = null,
        IOpenAIService? openAIService = null,
        ILocalLlamaService? localLlamaService = null,
        IChatAISettingsProvider? settingsProvider = null,
        IStatementParserService? textExtractor = null)
    {
        _logger = logger;
        // OrderBy sorts ascending, so a lower Priority runs earlier. Because it is a stable sort,
        // strategies with equal priority keep their registration order.
        _strategies = (strategies ?? Enumerable.Empty<IStatementExtractionStrategy>())
            .OrderBy(s => s.Priority)
            .ToList();
        _geminiService = geminiService;
        _openAIService = openAIService;
        _localLlamaService = localLlamaService;
        _settingsProvider = settingsProvider;
        _textExtractor = textExtractor;
    }

    /// <summary>
    /// Checks if any AI provider is available for parsing.
    /// </summary>
    public async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        // This is not a cheap flag: it runs the same probing as GetAvailableProviderNameAsync,
        // which means connection tests and possibly loading the local model.
        return await GetAvailableProviderNameAsync(ct) != null;
    }

    /// <summary>
    /// Returns the name of the AI provider that would be used for statement parsing.
    /// </summary>
    public async Task<string?> GetAvailableProviderNameAsync(CancellationToken ct = default)
    {
        _logger.LogDebug("GetAvailableProviderNameAsync called");

        // The null-conditional comparison with true treats a missing service and an unconfigured
        // one alike. A configured provider whose connection test returns false is passed over
        // silently instead of raising an error.
        if (_geminiService?.IsConfigured == true)
        {
            var connected = await _geminiService.TestConnectionAsync(ct);
            if (connected)
            {
                _logger.LogInformation("Using Google Gemini (cloud provider - recommended for PDFs)");
                return "Google Gemini";
            }
        }

        if (_openAIService?.IsConfigured == true)
        {
            var connected = await _openAIService.TestConnectionAsync(ct);
            if (connected)
            {
                _logger.LogInformation("Using OpenAI (cloud provider - recommended for PDFs)");
                return "OpenAI";
            }
        }

        // If the model file exists and is already loaded, it is reported without an initialization
        // attempt.
        if (_localLlamaService?.ModelExists == true && _localLlamaService.IsReady)
        {
            _logger.LogWarning("Using Local LLM (may struggle with complex PDFs)");
            return "Local LLM";
        }

        // When the model exists but is not ready, this query loads it for the StatementParsing
        // task as a side effect. A failed load falls through to the null result.
        if (_localLlamaService?.ModelExists == true)
        {
            _logger.LogDebug("Attempting to initialize Local LLM for StatementParsing...");
            var initSuccess = await _localLlamaService.InitializeForTaskAsync(AITaskType.StatementParsing, ct);
            if (initSuccess)
            {
                _logger.LogWarning("Local LLM initialized (PDF parsing works best with cloud providers)");
                return "Local LLM";
            }
        }

        _logger.LogWarning("No AI provider available for PDF statement parsing");
        return null;
    }

    /// <inheritdoc />
    public async Task<BankStatementParseResult> ParseStatementAsync(string extractedText, CancellationToken ct = default)
    {
        // Null or whitespace-only input fails immediately, and no raw text is attached to the
        // result.
        if (string.IsNullOrWhiteSpace(extractedText))
        {
            return BankStatementParseResult.Failed("No text could be extracted from the PDF.");
        }

        // The threshold uses the raw length, including whitespace. An 80-character extraction
        // therefore fails here, but it still carries the text so the caller can show what was
        // found.
        if (extractedText.Length < 100)
        {
            _logger.LogWarning("Extracted text is very short ({Length} chars), PDF may be image-based", extractedText.Length);
            return BankStatementParseResult.Failed(
                "This PDF appears to be scanned or image-based. AI parsing requires text-based PDFs.",
                extractedText);
        }

        // Both prompts are built once and reused unchanged for every provider in the fallback
        // loop.
        var systemPrompt = BuildSystemPrompt();
        var userPrompt = BuildUserPrompt(extractedText);

        // Use ordered list of providers based on enabled settings
        var orderedProviders = await GetOrderedProvidersAsync(ct);

        // This is reached when no provider is configured, reachable or loadable;
        // GetOrderedProvidersAsync returns an empty list in that case.
        if (orderedProviders.Count == 0)
        {
            _logger.LogWarning("No AI provider available for statement parsing");
            return BankStatementParseResult.Failed(
                "PDF bank statement import requires AI. Please configure an AI provider (Gemini, OpenAI, or Local LLM) in Settings.",
                extractedText);
        }

        // Each failed provider adds one entry in the form "Name: message", and the entries are
        // joined in the final error.
        var errors = new List<string>();

        // Providers are tried one after another. A result with Success false, such as a reply
        // without JSON, moves on to the next provider just as an exception does.
        foreach (var (providerName, generateFunc) in orderedProviders)
        {
            try
            {
                _logger.LogInformation("Attempting to parse bank statement with {Provider}", providerName);

                // generateFunc is the provider's GenerateAsync method group bound to its service
                // instance, so all providers are called the same way.
                var response = await generateFunc(systemPrompt, userPrompt, ct);
                var result = ParseAIResponse(response, providerName, extractedText);

                // The first successful result ends the loop, so later providers are never called.
                if (result.Success)
                {
                    _logger.LogInformation(
                        "Statement parsed successfully: {TransactionCount} transactions, dates {Start} to {End}, provider {Provider}",
                        result.Transactions.Count,
                        result.StatementStartDate?.ToString("yyyy-MM-dd") ?? "N/A",
                        result.StatementEndDate?.ToString("yyyy-MM-dd") ?? "N/A",
                        providerName);
                    return result;
                }

                _logger.LogWarning("Provider {Provider} returned failure: {Error}", providerName, result.ErrorMessage);
                errors.Add($"{providerName}: {result.ErrorMessage}");
            }
            catch (TimeoutException ex)
            {
                _logger.LogWarning(ex, "AI request timed out with {Provider}, trying next provider", providerName);
                errors.Add($"{providerName}: Request timed out");
            }
            catch (HttpRequestException ex) when (ex.Message.Contains("429") || ex.Message.Contains("TooManyRequests"))
            {
                _logger.LogWarning("Rate limited by {Provider}, trying next provider", providerName);
                errors.Add($"{providerName}: Rate limited");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error with {Provider}, trying next provider", providerName);
                errors.Add($"{providerName}: {ex.Message}");
            }
        }

        // All providers failed - don't fall back to regex, it produces unreliable results
        var combinedError = string.Join("; ", errors);
        // For example, if Gemini times out and OpenAI is rate limited, the combined text is
        // "Google Gemini: Request timed out; OpenAI: Rate limited".
        _logger.LogError("All AI providers failed to parse statement: {Errors}", combinedError);
        return BankStatementParseResult.Failed(
            $"All AI providers failed: {combinedError}",
            extractedText);
    }

    /// <inheritdoc />
    public async Task<BankStatementParseResult> ParseStatementFromPdfAsync(
        byte[] pdfBytes,
        string filename,
        CancellationToken ct = default)
    {
        // pdfBytes must be non-null, since its Length is read before anything else.
        _logger.LogInformation("Parsing PDF statement: {Filename} ({Size} bytes)", filename, pdfBytes.Length);

        // Check settings for PDF extraction service
        var pdfExtractionEnabled = _settingsProvider?.IsPdfExtractionServiceEnabled ?? true;
        // Without a settings provider, both the extraction-service flag and the simple-flow flag
        // default to true.
        var useSimpleFlow = _settingsProvider?.UseSimplePdfExtraction ?? true;

        // Nothing is skipped here; the flag only reaches the strategies through the context, and
        // each strategy decides whether it can run.
        if (!pdfExtractionEnabled)
        {
            _logger.LogInformation("Python PDF extraction service disabled in settings, strategies requiring it will be skipped");
        }

        // One context object is shared by every strategy in the loop below.
        var context = new StatementExtractionContext
        {
            PdfBytes = pdfBytes,
            Filename = filename,
            PdfExtractionEnabled = pdfExtractionEnabled,
            UseSimpleFlow = useSimpleFlow
        };

        // A null return means "not handled, try the next one". Any non-null result stops the chain
        // and is returned as is, even a failed result.
        foreach (var strategy in _strategies)
        {
            var result = await strategy.TryExtractAsync(context, ct);
            if (result is not null)
            {
                _logger.LogInformation(
                    "Strategy ‘{Strategy}’ succeeded: {Count} transactions",
                    strategy.Name,
                    result.Transactions.Count);
                return result;
            }
        }

        // Extract text from PDF locally
        if (_textExtractor is null)
        {
            // Without a text extractor there is no AI fallback, and this failure carries no raw
            // text.
            return BankStatementParseResult.Failed(
                "PDF parsing requires either the Python extractor service, Gemini, or text extraction service.");
        }

        string extractedText;
        try
        {
            // Any exception from text extraction is turned into a failed result instead of being
            // thrown to the caller.
            extractedText = _textExtractor.ExtractTextFromPdfBytes(pdfBytes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to extract text from PDF");
            return BankStatementParseResult.Failed($"Failed to extract text from PDF: {ex.Message}");
        }

        // Empty text is rejected here with a PDF-specific message, so ParseStatementAsync's own
        // empty check does not come into play on this path.
        if (string.IsNullOrWhiteSpace(extractedText))
        {
            return BankStatementParseResult.Failed("Could not extract text from PDF. The file may be image-based or corrupted.");
        }

        _logger.LogInformation("Extracted {Length} characters from PDF, parsing with LLM", extractedText.Length);

        // The short-text check and the whole provider fallback still apply to the extracted text.
        return await ParseStatementAsync(extractedText, ct);
    }

    /// <summary>
    /// Gets a list of available AI providers, ordered by priority (Gemini first, then OpenAI, then LocalLLM).
    /// </summary>
    private async Task<List<(string Name, Func<string, string, CancellationToken, Task<string>> Generate)>> GetOrderedProvidersAsync(
        CancellationToken ct)
    {
        // The list is rebuilt on every parse, so the connection tests run again each time and a
        // provider that has gone offline is left out.
        var providers = new List<(string, Func<string, string, CancellationToken, Task<string>>)>();

        _logger.LogDebug("Building provider list for PDF parsing...");

        // Gemini first (best for PDF parsing with large context and multimodal)
        if (_geminiService?.IsConfigured == true)
        {
            var connected = await _geminiService.TestConnectionAsync(ct);
            if (connected)
            {
                _logger.LogDebug("Added Google Gemini to provider list");
                providers.Add(("Google Gemini", _geminiService.GenerateAsync));
            }
        }

        // OpenAI second
        if (_openAIService?.IsConfigured == true)
        {
            var connected = await _openAIService.TestConnectionAsync(ct);
            if (connected)
            {
                _logger.LogDebug("Added OpenAI to provider list");
                providers.Add(("OpenAI", _openAIService.GenerateAsync));
            }
        }

        // LocalLLM last - try to initialize if model exists but not ready
        if (_localLlamaService?.ModelExists == true)
        {
            var isReady = _localLlamaService.IsReady;

            // Try to initialize if not ready
            if (!isReady)
            {
                // The local model is loaded only when it is not already ready. If that fails,
                // Local LLM is left out of the list and no error is raised.
                isReady = await _localLlamaService.InitializeForTaskAsync(AITaskType.StatementParsing, ct);
            }

            if (isReady)
            {
                // The loaded model is used only for the log message; when it is null the log shows
                // "unknown".
                var loadedModel = _localLlamaService.LoadedModel;
                _logger.LogDebug("Added Local LLM to provider list: {Model}", loadedModel?.DisplayName ?? "unknown");

                // Warn user if cloud providers aren't configured
                if (providers.Count == 0)
                {
                    // At this point the list can only hold cloud providers, so a count of zero
                    // means neither Gemini nor OpenAI was added.
                    _logger.LogWarning("Only Local LLM available for PDF parsing. Cloud providers (Gemini, OpenAI) are recommended for best accuracy with bank statements.");
                }

                // Local LLM is always appended after any cloud providers, so it is tried last.
                providers.Add(("Local LLM", _localLlamaService.GenerateAsync));
            }
        }

        _logger.LogDebug("Total providers available for PDF parsing: {Count}", providers.Count);
        return providers;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void DumpDebugFile(string filename, string content)
    {
    }

    /// <summary>
    /// Forwards to the shared utility, passing this service's logger so the summary is logged under
    /// this class's category.
    /// </summary>
    private void LogTransactionSummary(IReadOnlyList<ParsedTransaction> transactions, string providerName, decimal? beginningBalance, decimal? endingBalance)
    {
        StatementParsingUtilities.LogTransactionSummary(_logger, transactions, providerName, beginningBalance, endingBalance);
    }

    /// <summary>
    /// The keys in the OUTPUT FORMAT block must match the property names ParseAIResponse reads,
    /// from statementStartDate through confidence and the transactions array. If a key is renamed
    /// on one side only, that field silently comes back null. The raw string literal removes the
    /// indentation of its closing delimiter from every line.
    /// </summary>
    private static string BuildSystemPrompt()
    {
        return """
            You are a bank statement parser. Your task is to extract structured data from bank statement text.

            CRITICAL: AMOUNT vs BALANCE - DO NOT CONFUSE THESE COLUMNS!
            Bank statements have MULTIPLE numeric columns. Extract the correct one:

            - AMOUNT/DEBIT/CREDIT = The individual transaction value (what changed). USE THIS!
            - BALANCE/RUNNING BALANCE = Cumulative account total after each transaction. DO NOT USE THIS!

            Example: "01/15  GROCERY STORE  45.99  1,234.56"
            The 45.99 is the AMOUNT (transaction value) - extract this as -45.99 (withdrawal)
            The 1,234.56 is the BALANCE (running total) - DO NOT extract this!

            If you see "Withdrawals | Deposits | Balance" columns, use Withdrawals/Deposits, NOT Balance.
            WARNING: If all your extracted amounts are large similar numbers (5000, 4950, 4900...), you're extracting BALANCE by mistake!

            CRITICAL SIGN CONVENTION - PICK THE RULE THAT MATCHES THE STATEMENT LAYOUT.
            Report the statement's OWN convention. NEVER convert between conventions and
            NEVER decide a sign from the wording of a description.

            RULE A - the statement has SEPARATE columns for money out and money in
            ("Withdrawals | Deposits", "Debits | Credits"). Usual checking/savings layout.
            Sign by WHICH COLUMN the value is in:
            - Withdrawals/debits column = NEGATIVE (a withdrawal printed "1000.00" -> -1000.00)
            - Deposits/credits column   = POSITIVE (a deposit printed "500.00" -> 500.00)

            RULE B - the statement has ONE single "Amount" column. Usual credit card /
            charge account / loan layout. The printed NOTATION carries the sign, so
            TRANSCRIBE IT EXACTLY AS PRINTED:
            - Plain number ("$253.51")     = POSITIVE  ->  253.51
            - Parenthesized ("($119.56)")  = NEGATIVE  -> -119.56
            - Trailing minus ("1,078.39-") = NEGATIVE  -> -1078.39
            - Trailing "CR" ("119.56 CR")  = NEGATIVE  -> -119.56
            Under Rule B a credit card purchase is POSITIVE (it increases the balance owed)
            and a payment or refund is NEGATIVE. Do NOT flip these to "money leaving your
            account" semantics - the application applies that conversion later, and doing
            it here would apply it twice.

            The SAME rule applies to the beginning and ending balances: report them as
            printed. A balance owed of "$133.95" is 133.95; a credit balance of
            "($119.56)" is -119.56.

            EXTRACT THE FOLLOWING:
            1. Statement period (start and end dates) - from the statement header
            2. Beginning balance - from statement summary/header, NOT from first transaction row
            3. Ending balance - from statement summary/header, NOT from last transaction row
            4. Bank name (if visible)
            5. Account number (last 4 digits only, for security)
            6. Account type (Checking, Savings, Credit Card)
            7. ALL transactions with: date, description/payee, TRANSACTION AMOUNT (not balance!)

            OUTPUT FORMAT - Respond with ONLY this JSON structure:
            {
              "statementStartDate": "YYYY-MM-DD",
              "statementEndDate": "YYYY-MM-DD",
              "beginningBalance": 1234.56,
              "endingBalance": 2345.67,
              "bankName": "Bank Name",
              "accountNumber": "1234",
              "accountType": "Checking",
              "transactions": [
                {"date": "YYYY-MM-DD", "description": "GROCERY STORE", "amount": -45.99},
                {"date": "YYYY-MM-DD", "description": "PAYROLL DEPOSIT", "amount": 1500.00}
              ],
              "confidence": 0.85
            }

            VALIDATION - CHECK YOUR WORK:
            - Beginning balance + sum(all transaction amounts) should ≈ ending balance
            - If this math doesn't work, you probably extracted BALANCE instead of AMOUNT
            - Transaction amounts are typically small ($10-$500), balances are running totals (larger)

            RULES:
            - Amounts: sign them by Rule A or Rule B above, whichever matches the statement layout
            - Dates: Use YYYY-MM-DD format
            - Include ALL transactions, even small ones like fees (sign fees by the same rule as other transactions)
            - Clean up payee names - remove excess card numbers, reference codes, but keep meaningful info
            - If a field cannot be determined, use null
            - Confidence: 0.0 to 1.0 based on how well you could parse the statement
            - DO NOT include any text outside the JSON response
            """;
    }

    /// <summary>
    /// Input longer than 30000 characters keeps only its first 30000 characters plus a truncation
    /// marker. For example, a 45000-character statement loses its last 15000 characters, and any
    /// transactions in them never reach the model.
    /// </summary>
    private static string BuildUserPrompt(string extractedText)
    {
        // Truncate very long statements to fit in context window
        var maxChars = 30000;
        var text = extractedText.Length > maxChars
            ? extractedText[..maxChars] + "\n[...truncated...]"
            : extractedText;

        // The interpolated raw string puts the text between fixed BEGIN and END markers, keeping
        // the statement apart from the instruction line.
        return $"""
            Parse the following bank statement and extract all data:

            ---BEGIN STATEMENT---
            {text}
            ---END STATEMENT---
            """;
    }

    /// <summary>
    /// Exceptions other than JsonException are not caught here; they reach the general catch in
    /// ParseStatementAsync and are recorded there as that provider's error.
    /// </summary>
    private BankStatementParseResult ParseAIResponse(string response, string providerName, string rawText)
    {
        try
        {
            // Extract JSON from response (in case there's extra text)
            var jsonMatch = Regex.Match(response, @"\{[\s\S]*\}", RegexOptions.Singleline);
            // The greedy pattern spans from the first opening brace to the last closing brace, so
            // prose or code fences around a single JSON object are dropped.
            if (!jsonMatch.Success)
            {
                // On this path the entire model reply is written to the log.
                _logger.LogWarning("Could not find JSON in AI response: {Response}", response);
                return BankStatementParseResult.Failed(
                    "AI response did not contain valid JSON. Please try again.",
                    rawText);
            }

            // The matched text is sanitized before parsing. The using declaration disposes the
            // JsonDocument when the method exits.
            var json = LlmJsonSanitizer.Sanitize(jsonMatch.Value);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // Parse statement metadata
            var startDate = ParseDate(root, "statementStartDate");
            var endDate = ParseDate(root, "statementEndDate");
            var beginningBalance = ParseDecimal(root, "beginningBalance");
            var endingBalance = ParseDecimal(root, "endingBalance");
            var bankName = ParseString(root, "bankName");
            var accountNumber = ParseString(root, "accountNumber");
            var accountType = ParseString(root, "accountType");
            // A missing confidence defaults to 0.7. The value is clamped later, so 1.3 becomes 1.0
            // and 0 becomes 0.1.
            var confidence = ParseDecimal(root, "confidence") ?? 0.7m;

            // Parse transactions
            var transactions = new List<ParsedTransaction>();
            // A missing or non-array transactions property gives an empty list instead of a
            // failure; the check below decides whether that is acceptable.
            if (root.TryGetProperty("transactions", out var transArray) && transArray.ValueKind == JsonValueKind.Array)
            {
                // The row number increases for every array element, including the ones
                // ParseTransaction rejects, so row numbers follow positions in the model's array.
                var rowNumber = 1;
                foreach (var item in transArray.EnumerateArray())
                {
                    // The statement period is passed along with each item so the shared utility
                    // can take the start and end dates into account.
                    var transaction = ParseTransaction(item, rowNumber++, startDate, endDate);
                    if (transaction != null)
                    {
                        transactions.Add(transaction);
                    }
                }
            }

            // Validate we got something
            if (transactions.Count == 0 && !startDate.HasValue && !endDate.HasValue && !beginningBalance.HasValue && !endingBalance.HasValue)
            {
                // Failure requires no transactions, no dates and no balances at all. A reply with
                // only a bank name fails, while a reply with only an ending balance succeeds with
                // zero transactions.
                return BankStatementParseResult.Failed(
                    "No data could be extracted from the statement.",
                    rawText);
            }

            LogTransactionSummary(transactions, providerName, beginningBalance, endingBalance);

            // Every date, balance and account field may be null in a successful result; only the
            // confidence is always set, within 0.1 to 1.0.
            return BankStatementParseResult.Successful(
                transactions: transactions,
                confidence: Math.Clamp(confidence, 0.1m, 1.0m),
                providerName: providerName,
                startDate: startDate,
                endDate: endDate,
                beginningBalance: beginningBalance,
                endingBalance: endingBalance,
                accountNumber: accountNumber,
                accountType: accountType,
                bankName: bankName,
                rawText: rawText);
        }
        catch (JsonException ex)
        {
            // A malformed reply becomes a failed result, which makes ParseStatementAsync move on
            // to the next provider.
            _logger.LogWarning(ex, "Failed to parse AI JSON response: {Response}", response);
            return BankStatementParseResult.Failed(
                $"Failed to parse AI response: {ex.Message}",
                rawText);
        }
    }

    private ParsedTransaction? ParseTransaction(JsonElement element, int rowNumber, DateOnly? statementStart = null, DateOnly? statementEnd = null)
    {
        // Thin forwarder that passes this service's logger to the shared utility.
        return StatementParsingUtilities.ParseTransaction(_logger, element, rowNumber, statementStart, statementEnd);
    }

    private static DateOnly? ParseDate(JsonElement root, string propertyName)
    {
        // This helper and the two after it forward to StatementParsingUtilities with no instance
        // state, which is why they are static.
        return StatementParsingUtilities.ParseDate(root, propertyName);
    }

    private static decimal? ParseDecimal(JsonElement root, string propertyName)
    {
        return StatementParsingUtilities.ParseDecimal(root, propertyName);
    }

    private static string? ParseString(JsonElement root, string propertyName)
    {
        return StatementParsingUtilities.ParseString(root, propertyName);
    }
}
