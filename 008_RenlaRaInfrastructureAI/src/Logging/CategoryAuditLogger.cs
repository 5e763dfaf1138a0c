/*
 * Writes a plain-text, box-framed trace of each transaction's categorization steps to one fixed
 * file under the system temp folder. Every public Log method returns at once unless IsEnabled is
 * set; otherwise it builds its block in a StringBuilder and passes it to WriteLine. On the first
 * WriteLine of an instance, the file is prepared: the folder is created if needed, any earlier
 * file is deleted and a header is written, and later blocks are appended under a lock. Object
 * payloads go through SerializeForLog as indented camelCase JSON. Truncate and PadRight keep
 * framed rows near a fixed width, and write failures go to the injected ILogger as warnings
 * instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using System.Text;
using System.Text.Json;

namespace RenlaRa.Infrastructure.AI.Logging;

/// <summary>
/// Category workflow audit logger for debugging transaction categorization.
/// Writes detailed logs to a file in the user's temp directory (cross-platform).
/// Provides comprehensive record of all categorization attempts, LLM requests/responses,
/// web research results, and data transformations for debugging and analysis.
/// </summary>
public class CategoryAuditLogger : ICategoryAuditLogger, IDisposable
{
    // Write logs to user's temp directory with RenlaRa subfolder (works on macOS and Windows)
    private static readonly string LogFilePath = Path.Combine(
        Path.GetTempPath(),
        "RenlaRa",
        $"category_workflow.log");

    /// <summary>
    /// Receives warnings when the file cannot be prepared or appended to, which is the only place
    /// such failures show up.
    /// </summary>
    private readonly ILogger<CategoryAuditLogger> _logger;
    /// <summary>
    /// Shared by every SerializeForLog call. Indentation puts one property per line so payloads can
    /// be split into framed rows, null properties are left out, and names are camelCase.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;
    /// <summary>
    /// Guards Dispose against repeated calls.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Running count of transactions for this instance. It is incremented atomically in
    /// LogCategorizationStart, so blocks are numbered 1, 2, 3 in start order.
    /// </summary>
    private int _transactionCounter;
    /// <summary>
    /// Becomes true on the first WriteLine, and after that the file is never cleared again for the
    /// life of this instance.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Serializes appends so concurrent callers each write their whole block in one piece.
    /// </summary>
    private readonly object _writeLock = new();

    /// <summary>
    /// Only stores the logger and JSON options and never touches the disk, so an instance that is
    /// never enabled never creates or clears the file.
    /// </summary>
    public CategoryAuditLogger(ILogger<CategoryAuditLogger> logger)
    {
        _logger = logger;
        _jsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }

    /// <summary>
    /// Checked at the top of every Log method and false by default, so nothing is written until a
    /// caller turns it on.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Runs the one-time preparation that every WriteLine triggers before appending.
    /// </summary>
    private void EnsureInitialized()
    {
        if (_initialized) return;
        // The flag is set before the work, so a failed directory creation or delete is not
        // retried; later writes still attempt to append.
        _initialized = true;

        try
        {
            // Ensure directory exists (recreate if user deleted it)
            var dir = Path.GetDirectoryName(LogFilePath);
            // The directory is the RenlaRa folder under the temp path, and it is created here if
            // it is absent when the first block is written.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Clear/create the log file on first access
            if (File.Exists(LogFilePath))
            {
                // Deleting instead of appending means each new instance starts with an empty log,
                // and entries from an earlier run are discarded.
                File.Delete(LogFilePath);
            }

            // WriteHeader goes through WriteLine, which calls back into EnsureInitialized. Because
            // _initialized is already true, that call returns at once instead of recursing.
            WriteHeader();
        }
        catch (Exception ex)
        {
            // Preparation errors are only logged, so the caller continues and later blocks still
            // try to append.
            _logger.LogWarning(ex, "Failed to initialize audit log at {Path}", LogFilePath);
        }
    }

    private void WriteHeader()
    {
        // A one-character string padded to 120 with the same character gives a 120-column rule.
        WriteLine($"═".PadRight(120, '═'));
        WriteLine($"CATEGORY WORKFLOW AUDIT LOG - Started {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        WriteLine($"Log File: {LogFilePath}");
        WriteLine($"═".PadRight(120, '═'));
        WriteLine("");
    }

    /// <summary>
    /// Opens a framed block for one transaction and assigns it the next sequence number.
    /// LogCategorizationEnd closes the matching pair.
    /// </summary>
    public void LogCategorizationStart(CategorizationContextDto context, string transactionId)
    {
        if (!IsEnabled) return;

        // Interlocked keeps numbers unique across threads: the first call gets 1, the next gets 2.
        var transactionNum = Interlocked.Increment(ref _transactionCounter);

        var sb = new StringBuilder();
        sb.AppendLine();
        // The top border is 118 fill characters plus two corners, which is the 120-column frame
        // width.
        sb.AppendLine($"╔{'═'.ToString().PadRight(118, '═')}╗");
        // Each row is padded to 119 characters and then closed with a side character. PadRight
        // never shortens text, so only truncated values keep the border aligned.
        sb.AppendLine($"║ TRANSACTION #{transactionNum}: {transactionId}".PadRight(119) + "║");
        sb.AppendLine($"║ Started: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}".PadRight(119) + "║");
        sb.AppendLine($"╠{'═'.ToString().PadRight(118, '═')}╣");
        // The label prefix is 21 characters, so a 95-character cut plus "..." reaches exactly 119
        // before the side character.
        sb.AppendLine($"║ PayeeName:         {Truncate(context.PayeeName, 95)}".PadRight(119) + "║");
        sb.AppendLine($"║ OriginalPayeeName: {Truncate(context.OriginalPayeeName ?? "(none)", 95)}".PadRight(119) + "║");
        // Formatted with the current culture's currency format, so the symbol and separators vary
        // by machine.
        sb.AppendLine($"║ Amount:            {context.Amount:C}".PadRight(119) + "║");
        sb.AppendLine($"║ Date:              {context.Date:yyyy-MM-dd}".PadRight(119) + "║");
        sb.AppendLine($"║ AccountType:       {context.AccountType}".PadRight(119) + "║");
        sb.AppendLine($"║ Memo:              {Truncate(context.Memo ?? "(none)", 95)}".PadRight(119) + "║");

        // The web research rows appear only when the context reports research data; each missing
        // field prints "(none)".
        if (context.HasWebResearch)
        {
            sb.AppendLine("║".PadRight(119) + "║");
            sb.AppendLine("║ ─── Web Research Data ───".PadRight(119) + "║");
            sb.AppendLine($"║ BusinessType:      {context.WebResearchBusinessType ?? "(none)"}".PadRight(119) + "║");
            sb.AppendLine($"║ Industry:          {context.WebResearchIndustry ?? "(none)"}".PadRight(119) + "║");
            sb.AppendLine($"║ Description:       {Truncate(context.WebResearchDescription ?? "(none)", 95)}".PadRight(119) + "║");
        }

        sb.AppendLine($"╚{'═'.ToString().PadRight(118, '═')}╝");
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Closes a transaction block with the winning provider and timing. The result may be null.
    /// </summary>
    public void LogCategorizationEnd(CategorizationContextDto context, string transactionId,
        CategorizationSuggestionDto result, string winningProvider, TimeSpan elapsed)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine("┌─ FINAL RESULT ─".PadRight(119, '─') + "┐");
        sb.AppendLine($"│ Winner:     {winningProvider}".PadRight(119) + "│");
        // Prefers the full category path, then the name, then "(none)", so a null result still
        // produces a row.
        sb.AppendLine($"│ Category:   {result?.SuggestedCategoryFullPath ?? result?.SuggestedCategoryName ?? "(none)"}".PadRight(119) + "│");
        sb.AppendLine($"│ CategoryId: {result?.SuggestedCategoryId?.ToString() ?? "(none)"}".PadRight(119) + "│");
        // A null result shows a confidence of 0. P0 turns a fraction into a whole percentage, so
        // 0.85 prints as about 85 %.
        sb.AppendLine($"│ Confidence: {result?.Confidence ?? 0:P0}".PadRight(119) + "│");
        sb.AppendLine($"│ Reasoning:  {Truncate(result?.Reasoning ?? "(none)", 95)}".PadRight(119) + "│");
        sb.AppendLine($"│ Elapsed:    {elapsed.TotalMilliseconds:F1}ms".PadRight(119) + "│");
        sb.AppendLine($"└{'─'.ToString().PadRight(118, '─')}┘".Replace(" ", ""));
        sb.AppendLine();
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Logs the tier 0 history lookup: the payee before and after normalization, and whether the
    /// cache answered.
    /// </summary>
    public void LogHistoricalLookup(string payeeName, string normalizedPayee, bool cacheHit,
        CategorizationSuggestionDto? result, string lookupType, TimeSpan elapsed)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine("┌─ TIER 0: HISTORICAL LOOKUP ─".PadRight(119, '─') + "┐");
        sb.AppendLine($"│ Input PayeeName:    {Truncate(payeeName, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Normalized:         {Truncate(normalizedPayee, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Lookup Type:        {lookupType}".PadRight(119) + "│");
        sb.AppendLine($"│ Cache Hit:          {(cacheHit ? "YES" : "NO")}".PadRight(119) + "│");

        // Category and confidence rows are written only for a hit that also carries a result.
        if (cacheHit && result != null)
        {
            sb.AppendLine($"│ Matched Category:   {result.SuggestedCategoryFullPath ?? result.SuggestedCategoryName}".PadRight(119) + "│");
            sb.AppendLine($"│ Confidence:         {result.Confidence:P0}".PadRight(119) + "│");
        }

        sb.AppendLine($"│ Elapsed:            {elapsed.TotalMilliseconds:F2}ms".PadRight(119) + "│");
        sb.AppendLine($"└{'─'.ToString().PadRight(118, '─')}┘".Replace(" ", ""));
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Logs the tier 2 merchant lookup. The brand, match type, tax category and confidence rows
    /// appear only when the lookup matched.
    /// </summary>
    public void LogNSILookup(string payeeName, string normalizedPayee, bool matched,
        string? matchedBrand, string? matchType, decimal confidence, string? taxCategory, TimeSpan elapsed)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine("┌─ TIER 2: NSI MERCHANT LOOKUP ─".PadRight(119, '─') + "┐");
        sb.AppendLine($"│ Input PayeeName:    {Truncate(payeeName, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Normalized:         {Truncate(normalizedPayee, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Matched:            {(matched ? "YES" : "NO")}".PadRight(119) + "│");

        if (matched)
        {
            sb.AppendLine($"│ Matched Brand:      {matchedBrand}".PadRight(119) + "│");
            sb.AppendLine($"│ Match Type:         {matchType}".PadRight(119) + "│");
            sb.AppendLine($"│ Tax Category:       {taxCategory}".PadRight(119) + "│");
            sb.AppendLine($"│ Confidence:         {confidence:P0}".PadRight(119) + "│");
        }

        sb.AppendLine($"│ Elapsed:            {elapsed.TotalMilliseconds:F2}ms".PadRight(119) + "│");
        sb.AppendLine($"└{'─'.ToString().PadRight(118, '─')}┘".Replace(" ", ""));
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Logs the tier 3 model call with both payloads as JSON. The request is limited to its first
    /// 20 lines and the response to its first 30.
    /// </summary>
    public void LogXGBoostRequest(string payeeName, object requestPayload, object? responsePayload,
        bool success, decimal confidence, string? category, TimeSpan elapsed)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine("┌─ TIER 3: XGBOOST ML REQUEST ─".PadRight(119, '─') + "┐");
        sb.AppendLine($"│ PayeeName:          {Truncate(payeeName, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Success:            {(success ? "YES" : "NO")}".PadRight(119) + "│");

        if (success)
        {
            sb.AppendLine($"│ Category:           {category}".PadRight(119) + "│");
            sb.AppendLine($"│ Confidence:         {confidence:P0}".PadRight(119) + "│");
        }

        sb.AppendLine($"│ Elapsed:            {elapsed.TotalMilliseconds:F2}ms".PadRight(119) + "│");
        sb.AppendLine("│".PadRight(119) + "│");
        sb.AppendLine("│ REQUEST PAYLOAD:".PadRight(119) + "│");

        var requestJson = SerializeForLog(requestPayload);
        // Indented JSON puts one property per line. Trimming a trailing '\r' handles CRLF line
        // endings, and lines beyond the limit are dropped without a marker.
        foreach (var line in requestJson.Split('\n').Take(20))
        {
            sb.AppendLine($"│   {Truncate(line.TrimEnd('\r'), 110)}".PadRight(119) + "│");
        }

        sb.AppendLine("│".PadRight(119) + "│");
        sb.AppendLine("│ RESPONSE PAYLOAD:".PadRight(119) + "│");

        // A null response prints "(null)" instead of being serialized.
        if (responsePayload != null)
        {
            var responseJson = SerializeForLog(responsePayload);
            foreach (var line in responseJson.Split('\n').Take(30))
            {
                sb.AppendLine($"│   {Truncate(line.TrimEnd('\r'), 110)}".PadRight(119) + "│");
            }
        }
        else
        {
            sb.AppendLine("│   (null)".PadRight(119) + "│");
        }

        sb.AppendLine($"└{'─'.ToString().PadRight(118, '─')}┘".Replace(" ", ""));
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Logs one web research call with its cleaned query, URL, outcome and a capped excerpt of the
    /// raw body.
    /// </summary>
    public void LogWebResearchRequest(string payeeName, string? cleanedQuery, string service,
        string requestUrl, string? rawResponse, bool success, string? businessType, string? industry,
        string? errorMessage, TimeSpan elapsed)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        // ToUpper is called on service, so service must not be null.
        sb.AppendLine(("┌─ WEB RESEARCH: " + service.ToUpper() + " ─").PadRight(119, '─') + "┐");
        sb.AppendLine($"│ Original Payee:     {Truncate(payeeName, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Cleaned Query:      {Truncate(cleanedQuery, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Request URL:        {Truncate(requestUrl, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Success:            {(success ? "YES" : "NO")}".PadRight(119) + "│");

        if (success)
        {
            sb.AppendLine($"│ Business Type:      {businessType ?? "(none)"}".PadRight(119) + "│");
            sb.AppendLine($"│ Industry:           {industry ?? "(none)"}".PadRight(119) + "│");
        }
        else if (!string.IsNullOrEmpty(errorMessage))
        {
            sb.AppendLine($"│ Error:              {Truncate(errorMessage, 92)}".PadRight(119) + "│");
        }

        sb.AppendLine($"│ Elapsed:            {elapsed.TotalMilliseconds:F2}ms".PadRight(119) + "│");
        sb.AppendLine("│".PadRight(119) + "│");
        sb.AppendLine("│ RAW RESPONSE (truncated):".PadRight(119) + "│");

        if (!string.IsNullOrEmpty(rawResponse))
        {
            // The body is cut to 2000 characters before splitting. A 5000-character body keeps its
            // first 2000 characters plus "...", then at most 40 lines of up to 110 characters
            // each.
            var truncatedResponse = rawResponse.Length > 2000 ? rawResponse[..2000] + "..." : rawResponse;
            foreach (var line in truncatedResponse.Replace("\r", "").Split('\n').Take(40))
            {
                sb.AppendLine($"│   {Truncate(line, 110)}".PadRight(119) + "│");
            }
        }
        else
        {
            sb.AppendLine("│   (empty)".PadRight(119) + "│");
        }

        sb.AppendLine($"└{'─'.ToString().PadRight(118, '─')}┘".Replace(" ", ""));
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Logs one LLM call in full, including both prompts and the raw reply, each limited by its own
    /// line cap.
    /// </summary>
    public void LogLLMRequest(string provider, string payeeName, string systemPrompt, string userPrompt,
        string? rawResponse, bool success, string? parsedCategory, decimal confidence, string? reasoning,
        string? errorMessage, TimeSpan elapsed)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine(("┌─ LLM REQUEST: " + provider.ToUpper() + " ─").PadRight(119, '─') + "┐");
        sb.AppendLine($"│ PayeeName:          {Truncate(payeeName, 92)}".PadRight(119) + "│");
        sb.AppendLine($"│ Success:            {(success ? "YES" : "NO")}".PadRight(119) + "│");

        if (success)
        {
            sb.AppendLine($"│ Parsed Category:    {parsedCategory}".PadRight(119) + "│");
            sb.AppendLine($"│ Confidence:         {confidence:P0}".PadRight(119) + "│");
            sb.AppendLine($"│ Reasoning:          {Truncate(reasoning ?? "(none)", 92)}".PadRight(119) + "│");
        }
        else if (!string.IsNullOrEmpty(errorMessage))
        {
            sb.AppendLine($"│ Error:              {Truncate(errorMessage, 92)}".PadRight(119) + "│");
        }

        sb.AppendLine($"│ Elapsed:            {elapsed.TotalMilliseconds:F2}ms".PadRight(119) + "│");
        sb.AppendLine("│".PadRight(119) + "│");
        sb.AppendLine("│ ═══ SYSTEM PROMPT ═══".PadRight(119) + "│");

        // Carriage returns are removed before splitting so Windows line endings do not leave a
        // stray '\r' in the frame.
        foreach (var line in systemPrompt.Replace("\r", "").Split('\n').Take(50))
        {
            sb.AppendLine($"│   {Truncate(line, 110)}".PadRight(119) + "│");
        }

        // The count comes from the unmodified prompt, so a 72-line prompt prints "... (22 more
        // lines)".
        if (systemPrompt.Split('\n').Length > 50)
        {
            sb.AppendLine($"│   ... ({systemPrompt.Split('\n').Length - 50} more lines)".PadRight(119) + "│");
        }

        sb.AppendLine("│".PadRight(119) + "│");
        sb.AppendLine("│ ═══ USER PROMPT ═══".PadRight(119) + "│");

        foreach (var line in userPrompt.Replace("\r", "").Split('\n').Take(30))
        {
            sb.AppendLine($"│   {Truncate(line, 110)}".PadRight(119) + "│");
        }

        if (userPrompt.Split('\n').Length > 30)
        {
            sb.AppendLine($"│   ... ({userPrompt.Split('\n').Length - 30} more lines)".PadRight(119) + "│");
        }

        sb.AppendLine("│".PadRight(119) + "│");
        sb.AppendLine("│ ═══ RAW RESPONSE ═══".PadRight(119) + "│");

        if (!string.IsNullOrEmpty(rawResponse))
        {
            // The reply is capped at 3000 characters and then at 60 lines, which is more than the
            // web research excerpt allows.
            var truncatedResponse = rawResponse.Length > 3000 ? rawResponse[..3000] + "..." : rawResponse;
            foreach (var line in truncatedResponse.Replace("\r", "").Split('\n').Take(60))
            {
                sb.AppendLine($"│   {Truncate(line, 110)}".PadRight(119) + "│");
            }
        }
        else
        {
            sb.AppendLine("│   (empty)".PadRight(119) + "│");
        }

        sb.AppendLine($"└{'─'.ToString().PadRight(118, '─')}┘".Replace(" ", ""));
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Writes an indented, unframed sub-entry beneath the current transaction recording whether one
    /// provider's suggestion passed evaluation.
    /// </summary>
    public void LogProviderEvaluation(string providerName, int tier, CategorizationSuggestionDto suggestion,
        bool passed, string evaluationResult, string? failReason)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine($"  └─ EVALUATION: {providerName} [Tier {tier}]");
        sb.AppendLine($"     │ Result:     {evaluationResult} ({(passed ? "PASS" : "FAIL")})");
        sb.AppendLine($"     │ Category:   {suggestion.SuggestedCategoryFullPath ?? suggestion.SuggestedCategoryName ?? "(none)"}");
        sb.AppendLine($"     │ Confidence: {suggestion.Confidence:P0}");
        // A fail reason is shown only for a failed evaluation that has a non-empty reason.
        if (!passed && !string.IsNullOrEmpty(failReason))
        {
            sb.AppendLine($"     │ Fail Reason: {failReason}");
        }
        sb.AppendLine($"     └─────────────────────────────────────────────────────────");
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Records one input-to-output step, with both values cut at 100 characters and wrapped in
    /// quotes so leading and trailing spaces stay visible.
    /// </summary>
    public void LogDataTransformation(string stepName, string inputValue, string outputValue, string? additionalInfo = null)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine($"  [TRANSFORM] {stepName}");
        sb.AppendLine($"      Input:  \"{Truncate(inputValue, 100)}\"");
        sb.AppendLine($"      Output: \"{Truncate(outputValue, 100)}\"");
        if (!string.IsNullOrEmpty(additionalInfo))
        {
            sb.AppendLine($"      Info:   {additionalInfo}");
        }
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Records how a suggested category name was matched to a stored category. The match score is
    /// printed as a whole percentage.
    /// </summary>
    public void LogCategoryResolution(string inputCategoryName, string? resolvedCategoryPath,
        Guid? resolvedCategoryId, decimal matchScore, bool success)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine($"  [CATEGORY RESOLUTION]");
        sb.AppendLine($"      Input:        \"{inputCategoryName}\"");
        sb.AppendLine($"      Resolved To:  \"{resolvedCategoryPath ?? "(not found)"}\"");
        sb.AppendLine($"      Category ID:  {resolvedCategoryId?.ToString() ?? "(none)"}");
        sb.AppendLine($"      Match Score:  {matchScore:P0}");
        sb.AppendLine($"      Success:      {(success ? "YES" : "NO")}");
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Free-form entry. Any data is serialized as indented JSON, so it may span several lines after
    /// the "Data:" label.
    /// </summary>
    public void LogCustom(string category, string message, object? data = null)
    {
        if (!IsEnabled) return;

        var sb = new StringBuilder();
        sb.AppendLine($"  [{category}] {message}");
        if (data != null)
        {
            sb.AppendLine($"      Data: {SerializeForLog(data)}");
        }
        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Every append completes inside WriteLine, so nothing is held in memory that would need
    /// flushing.
    /// </summary>
    public Task FlushAsync()
    {
        // No-op - we write synchronously with thread safety
        return Task.CompletedTask;
    }

    /// <summary>
    /// Single output path for every block: it ensures the one-time preparation has run and then
    /// appends under _writeLock.
    /// </summary>
    private void WriteLine(string line)
    {
        try
        {
            EnsureInitialized();

            lock (_writeLock)
            {
                // AppendAllText opens, writes and closes the file on each call, so no file handle
                // stays open between blocks.
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
        catch (Exception ex)
        {
            // Append failures are logged and swallowed, so a logging problem never interrupts
            // categorization.
            _logger.LogWarning(ex, "Failed to write to audit log: {Path}", LogFilePath);
        }
    }

    /// <summary>
    /// Any serializer exception, such as one from a reference cycle, falls back to the object's
    /// ToString.
    /// </summary>
    private string SerializeForLog(object obj)
    {
        try
        {
            return JsonSerializer.Serialize(obj, _jsonOptions);
        }
        catch
        {
            return obj.ToString() ?? "(unable to serialize)";
        }
    }

    /// <summary>
    /// Null or empty input returns an empty string. Longer text is cut to maxLength with "..."
    /// added, so the result can be maxLength + 3 characters: "ABCDEFGH" with a limit of 5 becomes
    /// "ABCDE...".
    /// </summary>
    private static string Truncate(string? value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        if (value.Length > maxLength)
            return value[..maxLength] + "...";

        return value;
    }

    /// <summary>
    /// Only sets the flag, because the file is opened and closed on every write and no resource is
    /// held between calls.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // File logging is always synchronous - nothing needed here
    }
}
