/*
 * Generates a Python bank-statement parser with the help of whichever AI services are configured,
 * then runs that parser against the PDF to judge it. ExtractInitialDataAsync sends the same prompt
 * to every provider in parallel and merges their JSON answers on balances, dates and format by
 * vote. GenerateParserAsync takes text from the first two pages, gets a structure analysis and has
 * one provider write or revise the script. A second provider reviews it, and the script is then
 * validated and automatically retried. The Python extraction service supplies the fingerprint and
 * raw text, and it runs the scripts. Replies pass through shared helpers that cut out the JSON
 * object, repair bad escapes or truncation, and tidy code fences and brackets.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Services;
using RenlaRa.Infrastructure.AI.Claude;
using RenlaRa.Infrastructure.AI.Gemini;
using RenlaRa.Infrastructure.AI.OpenAI;
using RenlaRa.Infrastructure.AI.PdfExtraction;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Infrastructure.AI.StatementExtraction
{
    /// <summary>
    /// Holds no per-request state: every method works from its arguments and the injected services,
    /// whose IsConfigured flags are read again on each call.
    /// </summary>
    public class ParserGenerationService : IParserGenerationService
    {
        /// <summary>
        /// Each provider is optional and may be null. Every use goes through '?.IsConfigured ==
        /// true', so a missing or unconfigured service is simply left out of the provider lists
        /// built below.
        /// </summary>
        private readonly IGeminiService? _geminiService;
        private readonly IOpenAIService? _openAIService;
        private readonly IClaudeService? _claudeService;
        /// <summary>
        /// Required for all Python-side work: bank fingerprint detection, raw text extraction, and
        /// running a generated script against the PDF bytes.
        /// </summary>
        private readonly IPdfExtractionClient _pdfExtractionClient;
        private readonly ILogger<ParserGenerationService> _logger;

        /// <summary>
        /// Shared by every Deserialize call below. The snake_case policy maps reply keys such as
        /// opening_balance or improved_code onto the PascalCase record properties. The three
        /// lenient converters cover string, decimal? and bool? properties, so a model answering
        /// "1,234.56" or "yes" still parses. Other types, such as the double Confidence or the
        /// non-nullable bools, use the default handling.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            Converters =
            {
                new LenientStringJsonConverter(),
                new LenientNullableDecimalJsonConverter(),
                new LenientNullableBoolJsonConverter()
            }
        };

        // ── Prompts ──────────────────────────────────────────────────────────

        private const string ExtractionSystemPrompt = """
            You are an expert at reading bank statements. Your job is to extract key financial data
            from the provided bank statement text so a user can verify it before a parser is built.

            Extract ONLY the following from the raw text:
            1. Opening/beginning balance (exact value with sign as shown)
            2. Closing/ending balance (exact value with sign as shown)
            3. Statement start date and end date (as shown in the document)
            4. Amount format: "all_positive" (all amounts shown as positive numbers), "signed" (amounts have +/-),
               or "separate_columns" (separate debit and credit columns)
            5. Detected sections/areas in the statement (e.g., "Deposits", "Withdrawals", "Checks")
            6. Date format used (e.g., "MM/DD", "MM/DD/YYYY")
            7. Whether debits and credits are in separate columns

            Also suggest 1-3 clarifying questions about the format that would help build a better parser.
            Questions should focus on STRUCTURAL ambiguities, not content.

            Respond in JSON:
            {
              "success": true,
              "opening_balance": 1234.56,
              "closing_balance": 5678.90,
              "start_date": "01/01/2025",
              "end_date": "01/31/2025",
              "amount_format": "all_positive|signed|separate_columns",
              "detected_sections": ["Deposits", "Withdrawals"],
              "date_format": "MM/DD/YYYY",
              "has_separate_debit_credit": false,
              "suggested_questions": [
                {
                  "question_id": "q1",
                  "question_text": "Are all transaction amounts shown as positive numbers?",
                  "detected_value": "all_positive",
                  "question_type": "yes_no"
                }
              ]
            }

            If you cannot extract a value, use null. Always set success=true unless the text is not a bank statement.
            """;

        /// <summary>
        /// Its reply is never deserialized. AnalyzeStructureAsync returns the raw text, or several
        /// labelled replies joined together, and that text is pasted verbatim into the generation
        /// and revision prompts.
        /// </summary>
        private const string StructureAnalysisSystemPrompt = """
            You are an expert at analyzing bank statement PDF formats. Your job is to identify the structure
            of a bank statement so a Python parser can be written to extract transactions.

            Analyze the provided text and identify:
            1. Bank name and account type
            2. Statement period dates
            3. Beginning and ending balance locations and formats
            4. Transaction table structure: column order, date format, amount format
            5. Any special formatting (trailing minus for credits, separate debit/credit columns, etc.)
            6. Section headers that delimit transaction areas
            7. Multi-page continuation patterns

            Respond in JSON format:
            {
              "bank_name": "...",
              "account_type": "checking|savings|credit_card|loan|investment",
              "date_format": "MM/DD/YYYY or MM/DD or ...",
              "amount_format": "single_column_signed|separate_debit_credit|trailing_minus|...",
              "columns": ["date", "description", "amount", ...],
              "section_markers": { "start": "...", "end": "..." },
              "balance_locations": { "beginning": "pattern", "ending": "pattern" },
              "special_notes": "..."
            }
            """;

        /// <summary>
        /// Used for fresh generation, constrained generation and every revision, so changes here
        /// affect user-driven revisions and automatic retries alike. ValidateParserAsync later
        /// reads the resulting script's success flag, transactions and metadata balances.
        /// </summary>
        private const string CodeGenerationSystemPrompt = """
            You are an expert Python developer specializing in PDF parsing with pdfplumber.
            You must write a parser function that extracts transactions from a specific bank statement format.

            REQUIREMENTS:
            1. Define a function: def extract(pdf_bytes: bytes) -> ExtractionResult
            2. Use pdfplumber to open and parse the PDF
            3. Return an ExtractionResult with:
               - success: bool
               - extractor_used: str (bank name)
               - confidence: float (0.0-1.0)
               - metadata: StatementMetadata (bank_name, period dates, balances)
               - transactions: list[ExtractedTransaction]
            4. Each transaction needs: date (datetime.date object, NOT a string), description, amount (Decimal), transaction_type
               Example: ExtractedTransaction(date=datetime.date(2025, 1, 7), description="...", amount=decimal.Decimal("200.00"), transaction_type="credit")
               For MM/DD dates without year, infer the year from the statement period.

            AVAILABLE IMPORTS (pre-loaded in namespace):
            - pdfplumber, re, datetime, decimal, json, math, io, collections
            - ExtractionResult, StatementMetadata, ExtractedTransaction (from models)

            RULES:
            - Parse STRUCTURE, not CONTENT. Use position-based field detection.
            - Signs come from raw data (trailing minus, separate columns), NEVER from description keywords.
            - Handle multi-page PDFs correctly.
            - Include error handling with try/except.
            - On failure, return ExtractionResult(success=False, extractor_used="bank", confidence=0.0)
              Do NOT pass metadata=None — omit it to use the default. Use error_message= (not error=).
            - When iterating lines: ALWAYS check `if not parts: continue` before accessing parts[0].
              Empty lines and header lines like 'DATE DESCRIPTION AMOUNT BALANCE' are common.
              Only process lines where parts[0] matches a date pattern (e.g., re.match(r'\d{2}/\d{2}', parts[0])).
            - page.extract_text() can return None — always check before using the result.

            OUTPUT: Only the Python code. No markdown, no explanations. Just the extract() function.
            """;

        /// <summary>
        /// The keys requested here map onto ReviewResponse through the snake_case policy. When
        /// improved_code is present it replaces the generated script before testing, and confidence
        /// feeds CalculateConfidence.
        /// </summary>
        private const string CodeReviewSystemPrompt = """
            You are a code reviewer specializing in Python PDF parsing. Review the provided parser script
            for correctness, edge cases, and adherence to the statement format.

            Check for:
            1. Correct date parsing and format handling
            2. Correct amount sign handling (debits negative, credits positive)
            3. Multi-page handling
            4. Edge cases (empty pages, missing fields, wrapped descriptions)
            5. Balance validation logic
            6. Error handling completeness

            Respond in JSON:
            {
              "confidence": 0.0-1.0,
              "issues": ["issue1", "issue2"],
              "suggestions": ["suggestion1"],
              "improved_code": "...full corrected code if changes needed, or null if code is good..."
            }
            """;

        /// <summary>
        /// ClarifyFeedbackAsync acts on the clear and question keys. A reply with clear=false and a
        /// non-empty question halts generation and hands the question back to the caller.
        /// </summary>
        private const string FeedbackClarificationSystemPrompt = """
            You are helping a user refine a bank statement parser. The user gave feedback about what's wrong,
            but it may be vague or unclear. Your job is to ask a targeted clarifying question.

            If the feedback is clear enough to act on, respond with:
            { "clear": true, "action": "description of what to fix" }

            If the feedback is vague, respond with:
            { "clear": false, "question": "your clarifying question" }

            If the feedback is contradictory, respond with:
            { "clear": false, "question": "which instruction should take priority?" }
            """;

        /// <summary>
        /// Only the PDF client and logger are required, and any combination of AI services may be
        /// passed, including none. With no service, ExtractInitialDataAsync returns at most the
        /// fingerprint, and GenerateParserAsync returns an empty script with a warning.
        /// </summary>
        public ParserGenerationService(
            IPdfExtractionClient pdfExtractionClient,
            ILogger<ParserGenerationService> logger,
            IGeminiService? geminiService = null,
            IOpenAIService? openAIService = null,
            IClaudeService? claudeService = null)
        {
            _pdfExtractionClient = pdfExtractionClient;
            _logger = logger;
            _geminiService = geminiService;
            _openAIService = openAIService;
            _claudeService = claudeService;
        }

        /// <summary>
        /// True when at least two of the three services report IsConfigured. It is evaluated afresh
        /// on every read because AvailableProviders rebuilds its list each time.
        /// </summary>
        public bool HasMultipleProviders => AvailableProviders.Count > 1;

        public IReadOnlyList<string> AvailableProviders
        {
            get
            {
                // Builds a new list per call in the fixed order Gemini, OpenAI, Claude, so it
                // reflects configuration changes made after construction. Only names are returned;
                // GetAllAvailableProviders builds the matching callable list in the same order.
                var providers = new List<string>();
                if (_geminiService?.IsConfigured == true) providers.Add("Gemini");
                if (_openAIService?.IsConfigured == true) providers.Add("OpenAI");
                if (_claudeService?.IsConfigured == true) providers.Add("Claude");
                return providers;
            }
        }

        // ── Simplified Initial Extraction (Parallel — all providers at once) ─

        /// <summary>
        /// Gathers all extracted balances, dates, and format info from ALL available providers
        /// in parallel. The Python service first detects the bank fingerprint and extracts raw
        /// text via pdfplumber. Then all configured AI providers receive the text and respond
        /// simultaneously. Returns a consensus built from the successful answers.
        /// </summary>
        public async Task<InitialExtractionResult> ExtractInitialDataAsync(
            byte[] pdfBytes,
            IProgress<ParserGenerationProgress>? progress = null,
            CancellationToken ct = default)
        {
            _logger.LogInformation(
                "[StatementExtractor] ExtractInitialDataAsync: {Size} bytes", pdfBytes.Length);

            try
            {
                // Step 1: Detect bank fingerprint
                _logger.LogDebug("[StatementExtractor] Phase 1: Calling GetBankFingerprintAsync...");
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Detection",
                    Description = "Detecting bank and account type...",
                    PercentComplete = 5
                });

                // Fingerprint detection is optional. A null result or any exception is logged, and
                // the flow carries on with a null bank name, type and fingerprint and a
                // fingerprint confidence of 0.
                BankFingerprintResult? fingerprint = null;
                try
                {
                    fingerprint = await _pdfExtractionClient.GetBankFingerprintAsync(pdfBytes, ct);
                    if (fingerprint != null)
                        _logger.LogInformation(
                            "[StatementExtractor] Fingerprint detection SUCCESS: Bank={BankName}, Type={AccountType}, Fingerprint={Fingerprint}, Confidence={Confidence:F2}",
                            fingerprint.BankName, fingerprint.AccountType, fingerprint.Fingerprint, fingerprint.Confidence);
                    else
                        _logger.LogWarning("[StatementExtractor] Fingerprint detection returned NULL — Python service may be down or PDF unrecognized");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[StatementExtractor] Fingerprint detection FAILED — continuing without fingerprint. Is the Python pdf-extractor running?");
                    // Continue — fingerprint is a nice-to-have, not required
                }

                var detectedBank = fingerprint?.BankName;
                var detectedType = fingerprint?.AccountType;
                var fingerprintStr = fingerprint?.Fingerprint;
                var fingerprintConf = fingerprint?.Confidence ?? 0;

                // Progress percentages in this method go 5, 20, 25, 50 and 100, and are only
                // reported when the caller passes a progress sink.
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Detection",
                    Description = detectedBank != null
                        ? $"Detected: {detectedBank} ({detectedType})"
                        : "Bank detection complete (manual confirmation needed)",
                    PercentComplete = 20
                });

                // Step 2: Extract raw PDF text via Python pdfplumber
                _logger.LogDebug("[StatementExtractor] Phase 2: Extracting raw text from PDF via pdfplumber...");
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Extraction",
                    Description = "Extracting text from PDF...",
                    PercentComplete = 25
                });

                // ExtractPdfTextAsync wraps any client failure in InvalidOperationException, which
                // lands in the outer catch. An empty or whitespace result means no text layer was
                // found, so the method stops here but still returns the fingerprint fields it
                // already has.
                string pdfText = await ExtractPdfTextAsync(pdfBytes, ct);
                if (string.IsNullOrWhiteSpace(pdfText))
                {
                    _logger.LogError(
                        "[StatementExtractor] PDF text extraction returned EMPTY — file may be image-based (scanned). pdfplumber cannot extract text from images.");
                    return new InitialExtractionResult
                    {
                        Success = false,
                        ErrorMessage = "Could not extract text from PDF. The file may be image-based (scanned). pdfplumber requires text-based PDFs.",
                        BankName = detectedBank,
                        AccountType = detectedType,
                        Fingerprint = fingerprintStr,
                        FingerprintConfidence = fingerprintConf
                    };
                }
                _logger.LogDebug("[StatementExtractor] PDF text extraction: {CharCount} chars. Preview: {Preview}",
                    pdfText.Length, pdfText.Length > 200 ? pdfText[..200] + "..." : pdfText);

                // Step 3: Get all available providers for parallel consensus
                var allProviders = GetAllAvailableProviders();
                _logger.LogDebug("[StatementExtractor] Phase 3: AI providers: [{Providers}] ({Count})",
                    string.Join(", ", allProviders.Select(p => p.Name)), allProviders.Count);

                // With no AI provider, the result counts as successful only if a fingerprint was
                // found, and then carries no error message. Balances, dates and questions stay at
                // their defaults.
                if (allProviders.Count == 0)
                {
                    _logger.LogWarning(
                        "[StatementExtractor] No AI providers configured — returning fingerprint-only result");
                    return new InitialExtractionResult
                    {
                        Success = fingerprint != null,
                        ErrorMessage = fingerprint == null
                            ? "No AI providers configured. Configure at least one cloud AI provider in Settings."
                            : null,
                        BankName = detectedBank,
                        AccountType = detectedType,
                        Fingerprint = fingerprintStr,
                        FingerprintConfidence = fingerprintConf
                    };
                }

                // Step 5: Send the SAME pdfText + extraction prompt to ALL providers in parallel
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Extraction",
                    Description = $"Analyzing statement data with {allProviders.Count} AI provider(s) in parallel...",
                    PercentComplete = 50
                });

                // The same prompt goes to every provider so their answers are comparable for
                // voting. The embedded text is whatever ExtractPdfTextAsync returned, and that
                // method requests at most two pages.
                var extractionPrompt = $"""
                    Extract the key financial data from this bank statement text.

                    Text from first 2 pages:
                    ---
                    {pdfText}
                    ---
                    """;

                _logger.LogDebug(
                    "[StatementExtractor] System prompt: {SysLen} chars, User prompt: {UserLen} chars",
                    ExtractionSystemPrompt.Length, extractionPrompt.Length);

                // Send to ALL providers in parallel
                _logger.LogDebug("[StatementExtractor] Sending extraction prompt to {Count} providers in parallel...", allProviders.Count);
                // Each task wraps SendAndParseExtractionAsync, which catches its own exceptions
                // and returns a (Name, Parsed, Error) tuple, so Task.WhenAll does not fault when
                // one provider fails. WhenAll keeps the input order, so results stay in Gemini,
                // OpenAI, Claude order, and that order later settles ties in the vote.
                var parallelTasks = allProviders
                    .Select(async p => await SendAndParseExtractionAsync(p.Name, p.Generate, extractionPrompt, ct))
                    .ToList();

                var allResults = await Task.WhenAll(parallelTasks);
                // A provider counts only if its JSON parsed and carried success=true. A reply that
                // parsed but said success=false, or that deserialized to null, has no Error text.
                // It is therefore logged as "Unknown" and left out of the combined error message
                // below.
                var successfulResults = allResults.Where(r => r.Parsed?.Success == true).ToList();

                _logger.LogDebug(
                    "[StatementExtractor] Extraction results: {Success}/{Total} providers OK",
                    successfulResults.Count, allResults.Length);

                // Log per-provider results
                foreach (var (name, parsed, error) in allResults)
                {
                    if (parsed?.Success == true)
                        _logger.LogDebug(
                            "[StatementExtractor]   {Provider}: OpenBal={Open}, CloseBal={Close}",
                            name, parsed.OpeningBalance, parsed.ClosingBalance);
                    else
                        _logger.LogWarning(
                            "[StatementExtractor]   {Provider}: FAILED — {Error}",
                            name, error ?? "Unknown");
                }

                // When no provider qualifies, the message joins each recorded error as "Name:
                // message" separated by semicolons, and the fingerprint fields are still returned.
                if (successfulResults.Count == 0)
                {
                    var errors = string.Join("; ", allResults.Where(r => r.Error != null).Select(r => $"{r.Name}: {r.Error}"));
                    _logger.LogError("[StatementExtractor] ALL providers failed extraction: {Errors}", errors);
                    return new InitialExtractionResult
                    {
                        Success = false,
                        ErrorMessage = $"All AI providers failed: {errors}",
                        BankName = detectedBank,
                        AccountType = detectedType,
                        Fingerprint = fingerprintStr,
                        FingerprintConfidence = fingerprintConf
                    };
                }

                // Step 6: Build consensus from all provider results
                var consensus = BuildExtractionConsensus(successfulResults);

                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Extraction",
                    Description = $"Data extraction complete ({successfulResults.Count} provider consensus)",
                    PercentComplete = 100,
                    IsComplete = true
                });

                // Null lists from the consensus become empty lists. A missing question id or text
                // becomes an empty string, and a missing question type becomes "yes_no", so
                // callers get non-null collections and question fields on success.
                var result = new InitialExtractionResult
                {
                    Success = true,
                    BankName = detectedBank,
                    AccountType = detectedType,
                    Fingerprint = fingerprintStr,
                    FingerprintConfidence = fingerprintConf,
                    OpeningBalance = consensus.OpeningBalance,
                    ClosingBalance = consensus.ClosingBalance,
                    StartDate = consensus.StartDate,
                    EndDate = consensus.EndDate,
                    AmountFormat = consensus.AmountFormat,
                    DetectedSections = consensus.DetectedSections ?? new List<string>(),
                    DateFormat = consensus.DateFormat,
                    HasSeparateDebitCredit = consensus.HasSeparateDebitCredit,
                    SuggestedQuestions = consensus.SuggestedQuestions?.Select(q => new DynamicInterviewQuestion
                    {
                        QuestionId = q.QuestionId ?? string.Empty,
                        QuestionText = q.QuestionText ?? string.Empty,
                        DetectedValue = q.DetectedValue,
                        QuestionType = q.QuestionType ?? "yes_no"
                    }).ToList() ?? new List<DynamicInterviewQuestion>()
                };

                _logger.LogInformation("[StatementExtractor] Extraction complete: Success={Success}, {Count} providers", result.Success, successfulResults.Count);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[StatementExtractor] === ExtractInitialDataAsync FAILED === {Message}", ex.Message);
                // Any exception not handled earlier, such as a wrapped text-extraction failure,
                // ends here as a failure result that carries only the message.
                return new InitialExtractionResult
                {
                    Success = false,
                    ErrorMessage = $"Extraction failed: {ex.Message}"
                };
            }
        }

        // ── Parser Generation ────────────────────────────────────────────────

        public async Task<ParserGenerationResult> GenerateParserAsync(
            byte[] pdfBytes,
            string bankName,
            string accountType,
            string fingerprint,
            InterviewResult? interviewResult = null,
            string? userFeedback = null,
            string? previousScript = null,
            IProgress<ParserGenerationProgress>? progress = null,
            CancellationToken ct = default)
        {
            _logger.LogInformation(
                "[StatementExtractor] GenerateParserAsync: Bank={Bank}, Type={Type}, HasFeedback={HasFB}",
                bankName, accountType, userFeedback != null);

            // Read once here for the count check and the log. SelectCodeGenProvider,
            // SelectReviewProvider and GetAllAvailableProviders later query IsConfigured again on
            // their own.
            var availableProviders = AvailableProviders;
            _logger.LogDebug("[StatementExtractor] Available providers: [{Providers}]", string.Join(", ", availableProviders));

            if (availableProviders.Count == 0)
            {
                _logger.LogError("[StatementExtractor] No AI providers configured — cannot generate parser");
                return new ParserGenerationResult
                {
                    Script = string.Empty,
                    Confidence = 0,
                    Warnings = new List<string> { "No AI providers configured. Configure at least one cloud AI provider in Settings." }
                };
            }

            try
            {
                string pdfText = await ExtractPdfTextAsync(pdfBytes, ct);
                if (string.IsNullOrWhiteSpace(pdfText))
                {
                    return new ParserGenerationResult
                    {
                        Script = string.Empty,
                        Confidence = 0,
                        Warnings = new List<string> { "Could not extract text from PDF. The file may be image-based." }
                    };
                }

                // Clarify vague feedback before passing to AI
                if (userFeedback != null && previousScript != null)
                {
                    // Clarification only runs when both feedback and a previous script are given.
                    // Feedback that looks like pasted error output goes straight to revision; the
                    // check is case-sensitive and looks for "Error:", "error:", "Traceback" or
                    // "Exception". Any other feedback is first checked for vagueness.
                    var hasErrorDetails = userFeedback.Contains("Error:") || 
                                          userFeedback.Contains("error:") ||
                                          userFeedback.Contains("Traceback") ||
                                          userFeedback.Contains("Exception");
                    
                    if (!hasErrorDetails)
                    {
                        progress?.Report(new ParserGenerationProgress
                        {
                            Phase = "Clarify",
                            Description = "Analyzing feedback...",
                            PercentComplete = 5
                        });

                        // A non-null question short-circuits the whole pipeline: the previous
                        // script comes back unchanged with confidence 0 and the question. No
                        // analysis, generation or testing happens. A null result means the
                        // feedback was judged clear, or clarification failed, and generation
                        // continues.
                        var clarificationQuestion = await ClarifyFeedbackAsync(userFeedback, ct);
                        if (clarificationQuestion != null)
                        {
                            return new ParserGenerationResult
                            {
                                Script = previousScript,
                                Confidence = 0,
                                ClarificationQuestion = clarificationQuestion
                            };
                        }
                    }
                    else
                    {
                        _logger.LogInformation("[StatementExtractor] Skipping clarification — feedback contains error details");
                    }
                }

                // Step 1: Structure analysis (unconstrained — reasons from raw text)
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Analysis",
                    Description = $"Analyzing PDF structure ({availableProviders.Count} providers)...",
                    PercentComplete = 10
                });

                // Structure analysis runs on every call, including revisions. With one provider,
                // an exception here propagates to the outer catch. With several, failing providers
                // are dropped, and "{}" is returned if all of them fail.
                var structureAnalysis = await AnalyzeStructureAsync(pdfText, ct);

                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Analysis",
                    Description = "Structure analysis complete",
                    PercentComplete = 30
                });

                // Step 2: Generate parser code using preferred provider
                var (codeGenName, codeGenerate) = SelectCodeGenProvider();
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Generation",
                    Description = $"Generating parser with {codeGenName}...",
                    ProviderName = codeGenName,
                    PercentComplete = 40
                });

                // The arguments choose the mode. A previous script plus feedback means revision,
                // in which case any interview result is ignored. Otherwise interview answers mean
                // constrained generation, and with neither it is plain generation. Feedback
                // without a previous script, or a script without feedback, falls through to
                // generation.
                var generatedScript = previousScript != null && userFeedback != null
                    ? await ReviseParserAsync(codeGenerate, previousScript, userFeedback, structureAnalysis, pdfText, ct)
                    : interviewResult != null
                        ? await GenerateParserWithConstraintsAsync(codeGenerate, structureAnalysis, pdfText, interviewResult, ct)
                        : await GenerateParserCodeAsync(codeGenerate, structureAnalysis, pdfText, ct);

                // Strip markdown fences (LLMs always wrap code in ```python ... ```)
                generatedScript = CleanGeneratedCode(generatedScript);

                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Generation",
                    Description = "Parser code generated",
                    PercentComplete = 60
                });

                // Step 3: Code review (if multiple providers available)
                var reviewProvider = SelectReviewProvider(codeGenName);
                // 0.7 is the review score kept when no second provider exists to review, that is,
                // when only one service is configured. CalculateConfidence weights it by 0.25.
                var reviewConfidence = 0.7;
                // Kept so the pre-review script can be tested again if the reviewer's rewrite
                // fails.
                var originalScript = generatedScript;

                if (reviewProvider != null)
                {
                    progress?.Report(new ParserGenerationProgress
                    {
                        Phase = "Review",
                        Description = $"Reviewing code with {reviewProvider.Value.Name}...",
                        ProviderName = reviewProvider.Value.Name,
                        PercentComplete = 70
                    });

                    var reviewResult = await ReviewParserCodeAsync(reviewProvider.Value.Generate, generatedScript, ct);
                    reviewConfidence = reviewResult.confidence;

                    // A reviewer that returns improved_code replaces the script outright, and that
                    // code is cleaned the same way as generated code. A null value keeps the
                    // generated script.
                    if (reviewResult.improvedCode != null)
                    {
                        generatedScript = CleanGeneratedCode(reviewResult.improvedCode);
                    }
                }

                // Step 4: Test — execute parser against actual PDF
                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Testing",
                    Description = "Testing parser against PDF...",
                    PercentComplete = 80
                });

                // Runs the script through the Python service. Success already requires at least
                // one transaction, so a script that runs cleanly but finds nothing counts as
                // failed.
                var testResult = await ValidateParserAsync(generatedScript, pdfBytes, ct);

                // If reviewed code failed but original succeeded, use original
                if (!testResult.Success && generatedScript != originalScript)
                {
                    _logger.LogInformation("[StatementExtractor] Reviewed code failed ({Error}), trying original code...",
                        testResult.ErrorMessage ?? "0 transactions");
                    progress?.Report(new ParserGenerationProgress
                    {
                        Phase = "Testing",
                        Description = "Reviewed code failed, trying original...",
                        PercentComplete = 82
                    });
                    var originalResult = await ValidateParserAsync(originalScript, pdfBytes, ct);
                    // The original replaces the reviewed version if it succeeds, or if it at least
                    // finds more transactions than the failing reviewed script. Otherwise the
                    // failing reviewed script stays.
                    if (originalResult.Success || originalResult.TransactionCount > testResult.TransactionCount)
                    {
                        _logger.LogInformation("[StatementExtractor] Original code produced {Count} transactions — using it instead",
                            originalResult.TransactionCount);
                        testResult = originalResult;
                        generatedScript = originalScript;
                    }
                }

                // If still failed, auto-retry with error feedback (up to 5 attempts)
                // Wrong amounts count as a failure — the user can ALWAYS tell when amounts are wrong
                var needsRetry = !testResult.Success;
                // Retries start when the test failed, or when it succeeded but the balance check
                // ran, failed, and is off by more than 0.10. A difference between 0.02 and 0.10
                // fails the balance check yet triggers no retry; it only withholds the balance
                // bonus in CalculateConfidence.
                var retryReason = "";

                // Detect wrong amounts: $0.00 transactions or balance mismatch
                if (testResult.Success && testResult.BalanceValidation != null &&
                    !testResult.BalanceValidation.Passed &&
                    testResult.BalanceValidation.Difference > 0.10m)
                {
                    needsRetry = true;
                    // Zero-amount rows and the first three transactions are quoted in the retry
                    // prompt so the model can see what amounts came out. The {Amount:C2} format
                    // uses the current culture's currency format.
                    var zeroCount = testResult.Transactions.Count(t => t.Amount == 0);
                    var sampleDeposits = string.Join("; ", testResult.Transactions.Take(3)
                        .Select(t => $"{t.Date}: {t.Description} = {t.Amount:C2}"));
                    retryReason = $"Parser extracted {testResult.TransactionCount} transactions but amounts are WRONG. " +
                                  $"Balance diff = ${testResult.BalanceValidation.Difference:F2} (expected ending balance = {testResult.BalanceValidation.ExpectedEndingBalance:C2}, " +
                                  $"calculated = {testResult.BalanceValidation.CalculatedEndingBalance:C2}). " +
                                  (zeroCount > 0 ? $"{zeroCount} transactions have amount = $0.00. " : "") +
                                  $"Sample: [{sampleDeposits}]. The amount extraction is broken. Fix the regex/parsing for the amount column.";
                }

                // Listed in the same Gemini, OpenAI, Claude order as AvailableProviders, and
                // retries rotate through it by index. With providers [Gemini, Claude], attempts 1
                // to 5 use Gemini, Claude, Gemini, Claude, Gemini.
                var allRetryProviders = GetAllAvailableProviders();

                if (needsRetry)
                {
                    // At most five revision attempts. Each one starts from the current best script
                    // and test result, so a later attempt refines whichever earlier version was
                    // accepted.
                    for (int retry = 1; retry <= 5; retry++)
                    {
                        // Feedback precedence: the wrong-amounts reason if set, else the script's
                        // own error message, else a zero-transactions note that the block below
                        // enriches with sample lines.
                        var errorDetails = !string.IsNullOrEmpty(retryReason)
                            ? retryReason
                            : !string.IsNullOrEmpty(testResult.ErrorMessage)
                                ? testResult.ErrorMessage
                                : "Parser returned 0 transactions but the PDF contains data.";

                        // Add sample lines from the PDF to help it understand the format
                        if (string.IsNullOrEmpty(retryReason) && string.IsNullOrEmpty(testResult.ErrorMessage))
                        {
                            // Picks up to five lines that look like dated rows: at least six
                            // characters, starting with a digit, with the first '/' at index 1 or
                            // 2. For example "01/07 DEPOSIT 200.00" qualifies ('/' at index 2),
                            // while "Page 1/3" does not.
                            var sampleLines = pdfText.Split('\n')
                                .Select(l => l.Trim())
                                .Where(l => l.Length >= 6 && l.IndexOf('/') is >= 1 and <= 2 && char.IsDigit(l[0]))
                                .Take(5)
                                .ToList();
                            var samplesText = sampleLines.Count > 0
                                ? "\nThese lines from the PDF likely contain transactions:\n" + string.Join("\n", sampleLines)
                                : "";
                            errorDetails = "Parser returned 0 transactions but the PDF contains data." + samplesText +
                                "\nFix the parsing logic to correctly identify and extract transaction lines.";
                        }

                        // Rotate through all providers so the same one doesn't keep failing
                        var retryProvider = allRetryProviders[(retry - 1) % allRetryProviders.Count];

                        _logger.LogInformation(
                            "[StatementExtractor] Auto-retry {Attempt}/{Max} ({Provider}): {Reason}",
                            retry, 5, retryProvider.Name, errorDetails.Length > 200 ? errorDetails[..200] + "..." : errorDetails);

                        // Attempts are shown as 2 to 6 of 6 because the first generation counts as
                        // attempt 1. Integer arithmetic gives 83, 86, 89, 92 and 96 percent for
                        // retries 1 to 5. For example, 80 + 16/5 = 83 and 80 + 80/5 = 96.
                        progress?.Report(new ParserGenerationProgress
                        {
                            Phase = "Retry",
                            Description = $"Attempt {retry + 1}/{6} ({retryProvider.Name}) — fixing parser...",
                            PercentComplete = 80 + (retry * 16 / 5)
                        });

                        // The error text goes into the slot meant for user feedback, so automatic
                        // retries reuse the same revision prompt as user-driven revisions, now fed
                        // the current best script.
                        var revisedScript = await ReviseParserAsync(
                            retryProvider.Generate,
                            generatedScript,
                            errorDetails,
                            structureAnalysis,
                            pdfText,
                            ct);

                        revisedScript = CleanGeneratedCode(revisedScript);
                        var revisedResult = await ValidateParserAsync(revisedScript, pdfBytes, ct);

                        // Accept if: revised succeeds (and original didn't), OR extracts more transactions
                        var isBetter = false;
                        // A revision is accepted when it turns failure into success, extracts more
                        // transactions, or succeeds with a smaller balance difference when both
                        // runs have a balance check. Example: the current run has 12 transactions
                        // and a 45.00 difference, and a successful revision has 12 transactions
                        // and a 0.00 difference, so the third rule accepts it.
                        if (!testResult.Success && revisedResult.Success)
                            isBetter = true;
                        else if (revisedResult.TransactionCount > testResult.TransactionCount)
                            isBetter = true;
                        else if (revisedResult.Success && revisedResult.BalanceValidation != null &&
                                 testResult.BalanceValidation != null &&
                                 revisedResult.BalanceValidation.Difference < testResult.BalanceValidation.Difference)
                            isBetter = true;

                        if (isBetter)
                        {
                            _logger.LogInformation(
                                "[StatementExtractor] Retry {Attempt} improved: {Old}→{New} txns, balance diff {OldDiff}→{NewDiff}",
                                retry, testResult.TransactionCount, revisedResult.TransactionCount,
                                testResult.BalanceValidation?.Difference ?? -1, revisedResult.BalanceValidation?.Difference ?? -1);
                            testResult = revisedResult;
                            generatedScript = revisedScript;

                            // If successful and balance passes, stop
                            if (!revisedResult.Success) break;
                            // After an accepted revision the loop stops if the run still fails,
                            // has no balance check, passes the balance check, or is off by 0.10 or
                            // less. Only a difference above 0.10 keeps it going with a new reason.
                            var rbv = revisedResult.BalanceValidation;
                            if (rbv == null || rbv.Passed) break;
                            // Balance still mismatches — check if it's different, maybe keep going
                            if (!(rbv.Difference > 0.10m)) break;

                            // Update retry reason for next attempt if still wrong
                            var zeroInRevised = revisedResult.Transactions.Count(t => t.Amount == 0);
                            var samples = string.Join("; ", revisedResult.Transactions.Take(3)
                                .Select(t => $"{t.Date}: {t.Description} = {t.Amount:C2}"));
                            // Replaces the earlier reason so the next provider sees the latest
                            // difference and samples for the newly accepted script.
                            retryReason = $"Still wrong amounts. Balance diff = ${revisedResult.BalanceValidation.Difference:F2}. " +
                                          (zeroInRevised > 0 ? $"{zeroInRevised} transactions = $0.00. " : "") +
                                          $"Sample: [{samples}]. Fix amount parsing.";
                        }
                        else
                        {
                            // Even if no better, save it as the latest so the user
                            // can see what happened (don't silently discard)
                            if (string.IsNullOrEmpty(revisedResult.ErrorMessage) && !testResult.Success &&
                                revisedResult.TransactionCount >= testResult.TransactionCount)
                            {
                                // A revision that is no better is still adopted while the current
                                // result is failing, provided it reported no error message and
                                // found at least as many transactions. This way the newest attempt
                                // is kept rather than an older one. The retry reason is left as it
                                // was.
                                generatedScript = revisedScript;
                                testResult = revisedResult;
                            }
                            // Continue trying with the next provider
                        }
                    }
                }

                // Extract transactions from successful test results
                var transactions = new List<ParsedTransactionPreview>();
                BalanceValidationResult? balanceValidation = null;

                // Transactions and the balance check are only reported for a successful test. A
                // failing final script returns an empty list and a null balance, though the script
                // itself is still returned.
                if (testResult.Success)
                {
                    transactions = testResult.Transactions;
                    balanceValidation = testResult.BalanceValidation;
                }

                // Confidence uses the final test result after any retries, but the review score
                // from before them.
                var confidence = CalculateConfidence(reviewConfidence, testResult);
                // Named after the generator and reviewer, for example "Claude+Gemini", even when
                // the final script came from a retry provider or is the pre-review original.
                var generatedBy = reviewProvider != null
                    ? $"{codeGenName}+{reviewProvider.Value.Name}"
                    : codeGenName;

                progress?.Report(new ParserGenerationProgress
                {
                    Phase = "Complete",
                    Description = "Parser generation complete",
                    PercentComplete = 100,
                    IsComplete = true
                });

                return new ParserGenerationResult
                {
                    Script = generatedScript,
                    Confidence = confidence,
                    GeneratedBy = generatedBy,
                    Analysis = structureAnalysis,
                    Transactions = transactions,
                    BalanceValidation = balanceValidation,
                    Warnings = testResult.Warnings
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Parser generation failed for {BankName}", bankName);
                // Exceptions from text extraction, single-provider structure analysis, generation
                // or revision end here with an empty script. Review and validation catch their own
                // errors and never reach this catch.
                return new ParserGenerationResult
                {
                    Script = string.Empty,
                    Confidence = 0,
                    Warnings = new List<string> { $"Generation failed: {ex.Message}" }
                };
            }
        }

        // ── Validation ───────────────────────────────────────────────────────

        public async Task<ParserValidationResult> ValidateParserAsync(
            string scriptContent,
            byte[] pdfBytes,
            CancellationToken ct = default)
        {
            _logger.LogDebug("[StatementExtractor] ValidateParserAsync: {Len} chars script, {Size} byte PDF", scriptContent.Length, pdfBytes.Length);
            try
            {
                // Public so callers can re-test a saved or edited script. GenerateParserAsync
                // calls it after generation and review, for the original-script fallback, and on
                // every retry.
                var result = await _pdfExtractionClient.ExtractWithCustomScriptAsync(pdfBytes, scriptContent, ct);

                // A null from the client is treated as a failed run rather than as an exception.
                if (result == null)
                {
                    _logger.LogWarning("[StatementExtractor] ValidateParserAsync: ExtractWithCustomScriptAsync returned null");
                    return new ParserValidationResult
                    {
                        Success = false,
                        ErrorMessage = "Custom parser execution returned no result"
                    };
                }

                _logger.LogInformation("[StatementExtractor] Validation: success={Success}, {Count} transactions{Error}",
                    result.Success, result.Transactions.Count,
                    result.ErrorMessage != null ? $", error={result.ErrorMessage}" : "");

                // Convert to preview models
                var transactions = result.Transactions.Select(t => new ParsedTransactionPreview
                {
                    Date = t.Date?.ToString("yyyy-MM-dd"),
                    Description = t.Description,
                    Amount = t.Amount,
                    Type = t.TransactionType.ToString()
                }).ToList();

                // Perform balance validation if metadata is available
                bool balancePassed = false;
                BalanceValidationResult? balanceValidation = null;

                // The balance check only runs when the script's metadata carries both beginning
                // and ending balances. Otherwise BalanceValidation stays null and BalancePassed
                // stays false, so the retry logic's wrong-amounts rule cannot trigger.
                if (result.Metadata?.BeginningBalance.HasValue == true &&
                    result.Metadata.EndingBalance.HasValue)
                {
                    var expectedEnding = result.Metadata.EndingBalance.Value;
                    // The expected ending is compared with the beginning balance plus the signed
                    // sum of amounts, so debits must already be negative. Example: beginning
                    // 1000.00 with amounts -200.00 and +50.00 gives 850.00. An ending of 850.01
                    // differs by 0.01 and passes (limit is below 0.02), while 850.50 fails.
                    var calculatedEnding = result.Metadata.BeginningBalance.Value +
                        result.Transactions.Sum(t => t.Amount);
                    var difference = Math.Abs(expectedEnding - calculatedEnding);
                    balancePassed = difference < 0.02m;

                    balanceValidation = new BalanceValidationResult
                    {
                        Passed = balancePassed,
                        ExpectedBeginningBalance = result.Metadata.BeginningBalance,
                        ExpectedEndingBalance = expectedEnding,
                        CalculatedEndingBalance = calculatedEnding,
                        Difference = difference,
                        TransactionCount = result.Transactions.Count
                    };
                    _logger.LogDebug("[StatementExtractor] Balance check: passed={Passed}, diff={Diff}", balancePassed, difference);
                }

                // Success needs both the script's own success flag and at least one transaction;
                // the balance result does not affect it.
                var success = result.Success && result.Transactions.Count > 0;
                _logger.LogDebug("[StatementExtractor] Validate complete: success={Success}, {Count} transactions",
                    success, result.Transactions.Count);

                return new ParserValidationResult
                {
                    Success = success,
                    TransactionCount = result.Transactions.Count,
                    BalancePassed = balancePassed,
                    Transactions = transactions,
                    BalanceValidation = balanceValidation,
                    ErrorMessage = result.ErrorMessage
                };
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException is logged without a stack trace, while any other
                // exception is logged with one. Both become failure results carrying the exception
                // message.
                _logger.LogWarning("[StatementExtractor] ValidateParserAsync: script execution error: {Error}", ex.Message);
                return new ParserValidationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[StatementExtractor] ValidateParserAsync: unexpected error: {Error}", ex.Message);
                return new ParserValidationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        // ── Private: PDF Text Extraction ─────────────────────────────────────

        private async Task<string> ExtractPdfTextAsync(byte[] pdfBytes, CancellationToken ct)
        {
            _logger.LogDebug("[StatementExtractor] ExtractPdfTextAsync: calling ExtractRawAsync (pdfplumber) for {Size} bytes, maxPages=2", pdfBytes.Length);
            try
            {
                // Asks the client for raw text from at most two pages (logged as maxPages=2) under
                // a fixed file name. A null result becomes an empty string, which both callers
                // treat as a PDF without extractable text.
                var result = await _pdfExtractionClient.ExtractRawAsync(
                    pdfBytes, "statement.pdf", 2, ct);

                var text = result?.FullText ?? string.Empty;
                _logger.LogDebug("[StatementExtractor] ExtractPdfTextAsync: got {Len} chars, success={Success}", text.Length, result != null);
                return text;
            }
            catch (Exception ex)
            {
                // Any client failure, including cancellation, is rethrown as
                // InvalidOperationException with the original as the inner exception. Neither
                // caller catches it before its own outer catch.
                throw new InvalidOperationException("PDF text extraction failed - is the Python pdf-extractor service running?", ex);
            }
        }

        // ── Private: Structure Analysis ──────────────────────────────────────

        private async Task<string> AnalyzeStructureAsync(string pdfText, CancellationToken ct)
        {
            var allProviders = GetAllAvailableProviders();
            // Returns an empty JSON object when no provider is configured, and the generation
            // prompts then embed "{}" as the analysis.
            if (allProviders.Count == 0)
                return "{}";

            var prompt = $"""
                Analyze this bank statement text and identify its structure for parsing.

                Text from first 2 pages:
                ---
                {pdfText}
                ---
                """;

            // With one provider the call is made directly with no try/catch, so its exception
            // reaches the catch in GenerateParserAsync and aborts generation.
            if (allProviders.Count == 1)
            {
                _logger.LogDebug("[StatementExtractor] Structure analysis: single provider ({Provider})", allProviders[0].Name);
                return await allProviders[0].Generate(
                    StructureAnalysisSystemPrompt, prompt, ct);
            }

            // Multiple providers — call all in parallel and combine results
            _logger.LogDebug("[StatementExtractor] Structure analysis: sending to {Count} providers in parallel", allProviders.Count);
            // With several providers, each call catches its own failure and returns a (Name,
            // Result, Error) tuple; failures are only logged.
            var parallelTasks = allProviders.Select(async p =>
            {
                try
                {
                    var result = await p.Generate(StructureAnalysisSystemPrompt, prompt, ct);
                    _logger.LogDebug("[StatementExtractor] [{Provider}] Structure analysis: {Len} chars", p.Name, result.Length);
                    return (Name: p.Name, Result: (string?)result, Error: (string?)null);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "[StatementExtractor] [{Provider}] Structure analysis failed: {Msg}", p.Name, ex.Message);
                    return (Name: p.Name, Result: (string?)null, Error: (string?)ex.Message);
                }
            });

            var results = await Task.WhenAll(parallelTasks);
            var successful = results.Where(r => r.Result != null).ToList();

            if (successful.Count == 0)
                return "{}";

            // A single survivor is returned as is. Two or more are joined with "=== Structure
            // Analysis from Name ===" headers and blank lines, so the generation prompt receives
            // the analyses side by side rather than merged.
            if (successful.Count == 1)
                return successful[0].Result!;

            // Combine multiple successful results with attribution
            var combined = string.Join("\n\n",
                successful.Select(r => $"=== Structure Analysis from {r.Name} ===\n{r.Result}"));

            _logger.LogDebug("[StatementExtractor] Combined structure analysis from {Count} providers: {Len} chars",
                successful.Count, combined.Length);

            return combined;
        }

        // ── Private: Code Generation ─────────────────────────────────────────

        private async Task<string> GenerateParserCodeAsync(
            Func<string, string, CancellationToken, Task<string>> generate,
            string structureAnalysis,
            string pdfText,
            CancellationToken ct)
        {
            // The $$ raw string means only {{...}} is interpolated, so single braces in the
            // template stay literal text.
            var codeGenPrompt = $$"""
                Write a Python parser for this bank statement format.

                Structure Analysis:
                {{structureAnalysis}}

                Raw text from the PDF (first 2 pages):
                ---
                {{pdfText}}
                ---
                """;

            return await generate(CodeGenerationSystemPrompt, codeGenPrompt, ct);
        }

        private async Task<string> GenerateParserWithConstraintsAsync(
            Func<string, string, CancellationToken, Task<string>> generate,
            string structureAnalysis,
            string pdfText,
            InterviewResult interviewResult,
            CancellationToken ct)
        {
            // Inject verified answers as HARD CONSTRAINTS
            var constraintsText = BuildConstraintsText(interviewResult);
            _logger.LogDebug("[StatementExtractor] Generating parser with constraints:\n{Constraints}", constraintsText);

            // The constraints sit before the analysis and raw text, between explicit begin and end
            // markers. The rest of the prompt matches GenerateParserCodeAsync, and the same system
            // prompt is used.
            var codeGenPrompt = $"""
                Write a Python parser for this bank statement format.

                === VERIFIED CONSTRAINTS (confirmed by user — treat as ground truth) ===
                {constraintsText}
                === END VERIFIED CONSTRAINTS ===

                Structure Analysis:
                {structureAnalysis}

                Raw text from the PDF (first 2 pages):
                ---
                {pdfText}
                ---
                """;

            _logger.LogDebug("[StatementExtractor] Constrained generation prompt length: {Len} chars", codeGenPrompt.Length);
            var result = await generate(CodeGenerationSystemPrompt, codeGenPrompt, ct);
            _logger.LogDebug("[StatementExtractor] Constrained generation response: {Len} chars", result.Length);
            return result;
        }

        /// <summary>
        /// Turns interview answers into one line per constraint. A balance line is added only when
        /// it was confirmed and a verified value exists, and a date line needs confirmation and a
        /// non-empty value. Balances use the current culture's currency format.
        /// </summary>
        private static string BuildConstraintsText(InterviewResult interview)
        {
            var constraints = new List<string>();

            if (interview.OpeningBalanceConfirmed)
            {
                if (interview.VerifiedOpeningBalance.HasValue)
                {
                    // The sign note only annotates the confirmed value; the value itself is passed
                    // exactly as entered.
                    var sign = interview.OpeningBalanceSignCorrect ? "sign confirmed correct" : "sign may need correction";
                    constraints.Add($"Opening Balance: {interview.VerifiedOpeningBalance:C2} ({sign})");
                }
            }

            if (interview.ClosingBalanceConfirmed)
            {
                if (interview.VerifiedClosingBalance.HasValue)
                {
                    var sign = interview.ClosingBalanceSignCorrect ? "sign confirmed correct" : "sign may need correction";
                    constraints.Add($"Closing Balance: {interview.VerifiedClosingBalance:C2} ({sign})");
                }
            }

            if (interview.StartDateConfirmed && !string.IsNullOrEmpty(interview.VerifiedStartDate))
                constraints.Add($"Statement Start Date: {interview.VerifiedStartDate} (CONFIRMED)");

            if (interview.EndDateConfirmed && !string.IsNullOrEmpty(interview.VerifiedEndDate))
                constraints.Add($"Statement End Date: {interview.VerifiedEndDate} (CONFIRMED)");

            // The layout and sign lines are added on every call from the two boolean flags. An
            // interview that never set them therefore still asserts a single mixed list and signed
            // amounts.
            if (interview.HasSeparateSections)
                constraints.Add("Transaction Layout: Deposits and withdrawals are in SEPARATE SECTIONS (CONFIRMED)");
            else
                constraints.Add("Transaction Layout: Transactions are in a SINGLE MIXED LIST");

            if (interview.AllAmountsPositive)
                constraints.Add("Amount Signs: All amounts are POSITIVE — section/column determines debit vs credit (CONFIRMED)");
            else
                constraints.Add("Amount Signs: Amounts use +/- SIGNS to indicate debit/credit");

            // Add any dynamic Q&A pairs
            foreach (var qa in interview.DynamicAnswers)
            {
                // Each dynamic answer becomes "question: answer (CONFIRMED)" when Confirmed is
                // true, or "(USER CORRECTED)" otherwise.
                var confirmText = qa.Confirmed ? "CONFIRMED" : "USER CORRECTED";
                constraints.Add($"{qa.QuestionText}: {qa.Answer} ({confirmText})");
            }

            return constraints.Count > 0 ? string.Join("\n", constraints) : "No verified constraints provided.";
        }

        private async Task<string> ReviseParserAsync(
            Func<string, string, CancellationToken, Task<string>> generate,
            string previousScript,
            string userFeedback,
            string structureAnalysis,
            string pdfText,
            CancellationToken ct)
        {
            // Shared by user-driven revision and automatic retries; in retries, userFeedback holds
            // the error or wrong-amounts text. The previous script is wrapped in a python fence,
            // and the reply still goes through CleanGeneratedCode in the caller.
            var revisePrompt = $"""
                The previous parser needs revision. Here is the context:

                Previous script:
                ```python
                {previousScript}
                ```

                User feedback:
                {userFeedback}

                Structure Analysis:
                {structureAnalysis}

                Raw text from the PDF (first 2 pages):
                ---
                {pdfText}
                ---

                Please generate a corrected version of the parser. Output only the Python code.
                """;

            return await generate(CodeGenerationSystemPrompt, revisePrompt, ct);
        }

        // ── Private: Code Review ─────────────────────────────────────────────

        private async Task<(double confidence, string? improvedCode)> ReviewParserCodeAsync(
            Func<string, string, CancellationToken, Task<string>> generate,
            string script,
            CancellationToken ct)
        {
            try
            {
                _logger.LogDebug("[StatementExtractor] ReviewParserCodeAsync: sending {Len} chars of script for review...", script.Length);
                // The script itself is the whole user message, so the reviewer gets no PDF text or
                // structure analysis, only the system prompt's checklist.
                var response = await generate(CodeReviewSystemPrompt, script, ct);
                _logger.LogDebug("[StatementExtractor] Review response: {Len} chars", response.Length);
                var json = ExtractJsonObject(response);
                json = SanitizeJsonEscapes(json);

                ReviewResponse? result;
                try
                {
                    // The catch filter matches the exception message for an unbalanced document.
                    // Only that case is repaired and parsed once more, and a second failure falls
                    // to the outer catch.
                    result = System.Text.Json.JsonSerializer.Deserialize<ReviewResponse>(json, JsonOptions);
                }
                catch (System.Text.Json.JsonException ex) when (ex.Message.Contains("Expected depth to be zero"))
                {
                    // LLM response was truncated mid-JSON — repair and retry
                    _logger.LogWarning("[StatementExtractor] Truncated review JSON, repairing...");
                    json = RepairTruncatedJson(json);
                    result = System.Text.Json.JsonSerializer.Deserialize<ReviewResponse>(json, JsonOptions);
                }
                _logger.LogDebug("[StatementExtractor] Review parsed: Confidence={Conf}, HasImprovedCode={HasCode}, Issues={Issues}",
                    result?.Confidence, result?.ImprovedCode != null, result?.Issues?.Count ?? 0);
                // A null deserialization gives confidence 0.5. A reply without a confidence key
                // gives 0, because Confidence is a non-nullable double.
                return (
                    result?.Confidence ?? 0.5,
                    result?.ImprovedCode
                );
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[StatementExtractor] Code review FAILED (non-critical, proceeding without review): {Msg}", ex.Message);
                // Any failure here, including a quoted or unparsable confidence, means no review:
                // confidence 0.5 and no replacement code, so generation carries on with the
                // unreviewed script.
                return (0.5, null);
            }
        }

        private async Task<string?> ClarifyFeedbackAsync(string feedback, CancellationToken ct)
        {
            // Clarification uses a single provider chosen by GetFirstAvailableProvider's own
            // order. With none configured it returns null, and the feedback is used as given.
            var provider = GetFirstAvailableProvider();
            if (provider == null) return null;

            try
            {
                var response = await provider.Value.Generate(FeedbackClarificationSystemPrompt, feedback, ct);
                var json = SanitizeJsonEscapes(ExtractJsonObject(response));
                var result = System.Text.Json.JsonSerializer.Deserialize<ClarifyResponse>(json, JsonOptions);

                // Only clear=false with a non-empty question stops generation. A clear reply, a
                // missing question, unparsable JSON or a provider error all return null.
                if (result?.Clear == false && !string.IsNullOrEmpty(result.Question))
                    return result.Question;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[StatementExtractor] Feedback clarification failed, proceeding with raw feedback: {Msg}", ex.Message);
            }

            return null;
        }

        // ── Private: Provider Selection ──────────────────────────────────────

        private (string Name, Func<string, string, CancellationToken, Task<string>> Generate) SelectCodeGenProvider()
        {
            // Code generation prefers Claude, then OpenAI, then Gemini. The throw is reached only
            // if nothing is configured at this point, and the catch in GenerateParserAsync turns
            // it into a warning.
            if (_claudeService?.IsConfigured == true)
                return ("Claude", _claudeService.GenerateAsync);
            if (_openAIService?.IsConfigured == true)
                return ("OpenAI", _openAIService.GenerateAsync);
            if (_geminiService?.IsConfigured == true)
                return ("Gemini", _geminiService.GenerateAsync);

            throw new InvalidOperationException("No AI provider available for code generation");
        }

        private (string Name, Func<string, string, CancellationToken, Task<string>> Generate)? SelectReviewProvider(string excludeName)
        {
            // The reviewer is the first configured service, in Gemini, OpenAI, Claude order, that
            // is not the code generator. The result is null when only one service is configured,
            // which skips review.
            if (_geminiService?.IsConfigured == true && excludeName != "Gemini")
                return ("Gemini", _geminiService.GenerateAsync);
            if (_openAIService?.IsConfigured == true && excludeName != "OpenAI")
                return ("OpenAI", _openAIService.GenerateAsync);
            if (_claudeService?.IsConfigured == true && excludeName != "Claude")
                return ("Claude", _claudeService.GenerateAsync);

            return null;
        }

        private (string Name, Func<string, string, CancellationToken, Task<string>> Generate)? GetFirstAvailableProvider()
        {
            // Gemini, then Claude, then OpenAI, an order different from both selectors above; used
            // only for feedback clarification.
            if (_geminiService?.IsConfigured == true)
                return ("Gemini", _geminiService.GenerateAsync);
            if (_claudeService?.IsConfigured == true)
                return ("Claude", _claudeService.GenerateAsync);
            if (_openAIService?.IsConfigured == true)
                return ("OpenAI", _openAIService.GenerateAsync);

            return null;
        }

        private List<(string Name, Func<string, string, CancellationToken, Task<string>> Generate)> GetAllAvailableProviders()
        {
            var providers = new List<(string Name, Func<string, string, CancellationToken, Task<string>> Generate)>();
            // Gemini, OpenAI, Claude, matching AvailableProviders. Each entry pairs the name with
            // the service's GenerateAsync method, which is called as (systemPrompt, userPrompt,
            // ct).
            if (_geminiService?.IsConfigured == true)
                providers.Add(("Gemini", _geminiService.GenerateAsync));
            if (_openAIService?.IsConfigured == true)
                providers.Add(("OpenAI", _openAIService.GenerateAsync));
            if (_claudeService?.IsConfigured == true)
                providers.Add(("Claude", _claudeService.GenerateAsync));
            return providers;
        }

        // ── Private: Per-Provider Extraction ─────────────────────────────────

        private async Task<(string Name, InitialExtractionResponse? Parsed, string? Error)> SendAndParseExtractionAsync(
            string providerName,
            Func<string, string, CancellationToken, Task<string>> generate,
            string userPrompt,
            CancellationToken ct)
        {
            try
            {
                _logger.LogDebug("[StatementExtractor] [{Provider}] Sending extraction prompt...", providerName);
                // Never throws: any exception from the call, JSON extraction or deserialization is
                // logged and returned as Error with a null Parsed. A successful deserialization
                // returns a null Error even when Parsed is null or carries success=false.
                var response = await generate(ExtractionSystemPrompt, userPrompt, ct);
                _logger.LogDebug("[StatementExtractor] [{Provider}] Response: {Len} chars", providerName, response.Length);
                var json = ExtractJsonObject(response);
                json = SanitizeJsonEscapes(json);

                InitialExtractionResponse? parsed;
                try
                {
                    parsed = System.Text.Json.JsonSerializer.Deserialize<InitialExtractionResponse>(json, JsonOptions);
                }
                catch (System.Text.Json.JsonException ex) when (ex.Message.Contains("Expected depth to be zero"))
                {
                    _logger.LogWarning("[StatementExtractor] [{Provider}] Truncated JSON detected, repairing...", providerName);
                    // Only a reply cut off mid-object is repaired. The repaired text is parsed
                    // once more, and a second failure reaches the catch below.
                    json = RepairTruncatedJson(json);
                    parsed = System.Text.Json.JsonSerializer.Deserialize<InitialExtractionResponse>(json, JsonOptions);
                }

                _logger.LogDebug("[StatementExtractor] [{Provider}] Parsed OK: OpenBal={OB}, CloseBal={CB}",
                    providerName, parsed?.OpeningBalance, parsed?.ClosingBalance);
                return (providerName, parsed, null);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[StatementExtractor] [{Provider}] Extraction FAILED: {Message}", providerName, ex.Message);
                return (providerName, null, ex.Message);
            }
        }

        // ── Private: JSON Response DTOs ──────────────────────────────────────
        // Uses lenient converters to handle varying JSON types from different LLMs

        private record ReviewResponse
        {
            /// <summary>
            /// Read by the default double handling rather than a lenient converter, so a quoted
            /// value such as "0.8" makes deserialization throw. The review then falls back to 0.5.
            /// </summary>
            public double Confidence { get; init; }
            public List<string>? Issues { get; init; }
            public List<string>? Suggestions { get; init; }
            public string? ImprovedCode { get; init; }
        }

        private record ClarifyResponse
        {
            /// <summary>
            /// A non-nullable bool, so the lenient bool? converter does not apply. A missing clear
            /// key reads as false, which means a reply carrying only a question is treated as
            /// unclear.
            /// </summary>
            public bool Clear { get; init; }
            public string? Action { get; init; }
            public string? Question { get; init; }
        }

        private record InitialExtractionResponse
        {
            /// <summary>
            /// A non-nullable bool, so a missing success key reads as false. Such a reply is
            /// excluded from the consensus even if its other fields are filled.
            /// </summary>
            public bool Success { get; init; }
            public decimal? OpeningBalance { get; init; }
            public decimal? ClosingBalance { get; init; }
            public string? StartDate { get; init; }
            public string? EndDate { get; init; }
            public string? AmountFormat { get; init; }
            public List<string>? DetectedSections { get; init; }
            public string? DateFormat { get; init; }
            public bool? HasSeparateDebitCredit { get; init; }
            public List<SuggestedQuestionResponse>? SuggestedQuestions { get; init; }
        }

        private record SuggestedQuestionResponse
        {
            /// <summary>
            /// When several providers are merged, questions without an id are dropped, and
            /// duplicates by id keep the first provider's version.
            /// </summary>
            public string? QuestionId { get; init; }
            public string? QuestionText { get; init; }
            public string? DetectedValue { get; init; }
            public string? QuestionType { get; init; }
        }

        // ── Private: Custom JSON Converters (lenient type handling) ─
        // LLM responses use varying types for the same fields (numbers, numeric strings,
        // booleans or boolean-like strings). These converters handle all variants transparently.

        // Handles: string, number, bool → string
        private class LenientStringJsonConverter : JsonConverter<string?>
        {
            public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // Turns any scalar token into text. Strings pass as is, and numbers go through
                // decimal, or double when outside decimal range. Booleans become "true" or
                // "false", and null stays null. Example: a question_id sent as the number 1
                // becomes "1".
                return reader.TokenType switch
                {
                    JsonTokenType.String => reader.GetString(),
                    JsonTokenType.Number => reader.TryGetDecimal(out var dec) ? dec.ToString() : reader.GetDouble().ToString(),
                    JsonTokenType.True => "true",
                    JsonTokenType.False => "false",
                    JsonTokenType.Null => null,
                    _ => null
                };
            }

            public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
            {
                // Writing is the plain inverse for strings; the service only deserializes with
                // these options.
                if (value == null)
                    writer.WriteNullValue();
                else
                    writer.WriteStringValue(value);
            }
        }

        // Handles: number, string (numeric), → decimal
        private class LenientNullableDecimalJsonConverter : JsonConverter<decimal?>
        {
            public override decimal? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.Number:
                        return reader.GetDecimal();

                    case JsonTokenType.String:
                        {
                            var str = reader.GetString();
                            // Strips dollar signs and thousands separators, then parses with the
                            // invariant culture and NumberStyles.Number, which allows a leading or
                            // trailing sign. Example: "$1,234.56" becomes 1234.56 and "-1,234.56"
                            // becomes -1234.56, while "(1,234.56)" or "n/a" become null instead of
                            // failing.
                            if (decimal.TryParse(str?.Replace("$", "").Replace(",", "").Trim(), System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture, out var parsed))
                                return parsed;
                            return null;
                        }

                    case JsonTokenType.Null:
                        return null;

                    default:
                        return null;
                }
            }

            public override void Write(Utf8JsonWriter writer, decimal? value, JsonSerializerOptions options)
            {
                if (value.HasValue)
                    writer.WriteNumberValue(value.Value);
                else
                    writer.WriteNullValue();
            }
        }

        // Handles: bool, string ("true"/"false"/"yes"/"no"), number (0/1)
        private class LenientNullableBoolJsonConverter : JsonConverter<bool?>
        {
            public override bool? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.True:
                        return true;

                    case JsonTokenType.False:
                        return false;

                    case JsonTokenType.String:
                        {
                            // Strings are compared in lowercase, so "Yes", "TRUE" and "1" give
                            // true, and "No", "false" and "0" give false. Anything else, such as
                            // "maybe", becomes null.
                            var str = reader.GetString()?.ToLowerInvariant();
                            return str switch
                            {
                                "true" or "yes" or "1" => true,
                                "false" or "no" or "0" => false,
                                _ => null
                            };
                        }

                    case JsonTokenType.Number:
                        // Numeric tokens are read as Int32, so any non-zero integer gives true and
                        // 0 gives false.
                        return reader.GetInt32() != 0;

                    case JsonTokenType.Null:
                        return null;

                    default:
                        return null;
                }
            }

            public override void Write(Utf8JsonWriter writer, bool? value, JsonSerializerOptions options)
            {
                if (value.HasValue)
                    writer.WriteBooleanValue(value.Value);
                else
                    writer.WriteNullValue();
            }
        }

        // ── Private: Consensus Logic ─────────────────────────────────────────

        /// <summary>
        /// Builds a consensus from parallel provider responses.
        /// Numeric fields use majority vote (mode); text fields pick most-repeated answer.
        /// This prevents one hallucinating model from bricking extraction.
        /// </summary>
        private InitialExtractionResponse BuildExtractionConsensus(
            List<(string Name, InitialExtractionResponse? Parsed, string? Error)> successfulResults)
        {
            // A single successful provider is returned as is, without voting or the question
            // filtering applied below.
            if (successfulResults.Count == 1)
            {
                _logger.LogDebug("[Consensus] Single provider ({Provider}) — using result directly",
                    successfulResults[0].Name);
                return successfulResults[0].Parsed!;
            }

            _logger.LogDebug("[Consensus] Building consensus from {Count} providers",
                successfulResults.Count);

            // Each field is projected into (provider, value) pairs so the voting helpers can name
            // the providers in their disagreement logs.
            var balances = successfulResults.Select(r => (r.Name, r.Parsed!.OpeningBalance)).ToList();
            var closings = successfulResults.Select(r => (r.Name, r.Parsed!.ClosingBalance)).ToList();
            var startDates = successfulResults.Select(r => (r.Name, r.Parsed!.StartDate)).ToList();
            var endDates = successfulResults.Select(r => (r.Name, r.Parsed!.EndDate)).ToList();
            var formats = successfulResults.Select(r => (r.Name, r.Parsed!.AmountFormat)).ToList();
            var dateFormats = successfulResults.Select(r => (r.Name, r.Parsed!.DateFormat)).ToList();
            var debitCredit = successfulResults.Select(r => (r.Name, r.Parsed!.HasSeparateDebitCredit)).ToList();

            // Decimal fields: majority vote (values within 0.02 count as the same)
            var openingBalance = VoteDecimal(balances, "OpeningBalance");
            // Balances vote with a 0.02 tolerance and text fields with case-insensitive equality.
            // Null or empty answers abstain rather than vote.
            var closingBalance = VoteDecimal(closings, "ClosingBalance");

            // String fields: most-repeated value wins
            var startDate = VoteString(startDates, "StartDate");
            var endDate = VoteString(endDates, "EndDate");
            var amountFormat = VoteString(formats, "AmountFormat");
            var dateFormat = VoteString(dateFormats, "DateFormat");

            // Bool: majority
            var separateDebitCredit = VoteBool(debitCredit, "HasSeparateDebitCredit");

            // Lists: union all (any provider that detects a section gets it added)
            var mergedSections = successfulResults
                .SelectMany(r => r.Parsed!.DetectedSections ?? new List<string>())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Sections are unioned across providers with case-insensitive de-duplication, keeping
            // the first spelling seen. Questions are grouped by question_id, and the first
            // provider's version of each id wins, in Gemini, OpenAI, Claude order.
            var mergedQuestions = successfulResults
                .SelectMany(r => r.Parsed!.SuggestedQuestions ?? new List<SuggestedQuestionResponse>())
                .Where(q => !string.IsNullOrEmpty(q.QuestionId))
                .GroupBy(q => q.QuestionId!)
                .Select(g => g.First())
                .ToList();

            _logger.LogDebug("[Consensus] Complete: OpenBal={OB}, CloseBal={CB}",
                openingBalance, closingBalance);

            return new InitialExtractionResponse
            {
                Success = true,
                OpeningBalance = openingBalance,
                ClosingBalance = closingBalance,
                StartDate = startDate,
                EndDate = endDate,
                AmountFormat = amountFormat,
                DetectedSections = mergedSections,
                DateFormat = dateFormat,
                HasSeparateDebitCredit = separateDebitCredit,
                SuggestedQuestions = mergedQuestions
            };
        }

        private decimal? VoteDecimal(
            List<(string Name, decimal? Value)> values, string fieldName)
        {
            // Providers without a value abstain, and if none answered, the field stays null.
            var nonNull = values.Where(v => v.Value.HasValue).ToList();
            if (nonNull.Count == 0)
            {
                _logger.LogDebug("[Consensus] {Field}: no providers returned a value", fieldName);
                return null;
            }

            var groups = new List<(decimal Value, List<string> Voters)>();
            foreach (var (name, value) in nonNull)
            {
                // Each value joins the first group whose seed value is within 0.02, or else starts
                // a new group. FirstOrDefault returns a default tuple with a null Voters list to
                // signal no match. Adding to a match works because the list is shared by
                // reference. Example: 1234.56, 1234.57 and 1300.00 form group 1234.56 with two
                // voters and group 1300.00 with one.
                var match = groups.FirstOrDefault(g => Math.Abs(g.Value - value!.Value) < 0.02m);
                if (match.Voters != null)
                    match.Voters.Add(name);
                else
                    groups.Add((value!.Value, new List<string> { name }));
            }

            // The largest group wins and its seed value is returned, not an average. On a tie the
            // group formed first wins because OrderByDescending is stable, so with one vote each
            // the first provider in list order decides.
            var winner = groups.OrderByDescending(g => g.Voters.Count).First();

            if (groups.Count == 1)
                _logger.LogDebug("[Consensus] {Field}: UNANIMOUS {Value:C2}", fieldName, winner.Value);
            else
                _logger.LogWarning(
                    "[Consensus] {Field}: DISAGREEMENT [{All}] → winner: {Value:C2} ({Count} votes from [{Winners}])",
                    fieldName,
                    string.Join(", ", nonNull.Select(v => $"{v.Name}={v.Value:C2}")),
                    winner.Value, winner.Voters.Count,
                    string.Join(", ", winner.Voters));

            return winner.Value;
        }

        private string? VoteString(
            List<(string Name, string? Value)> values, string fieldName)
        {
            var nonEmpty = values.Where(v => !string.IsNullOrEmpty(v.Value)).ToList();
            if (nonEmpty.Count == 0)
            {
                _logger.LogDebug("[Consensus] {Field}: no providers returned a value", fieldName);
                return null;
            }

            // Grouping is case-insensitive, the key keeps the first-seen spelling, and equal
            // counts go to the first-seen value. Example: "MM/DD", "mm/dd" and "MM/DD/YYYY" give
            // "MM/DD" with two votes.
            var groups = nonEmpty
                .GroupBy(v => v.Value!, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Count())
                .ToList();

            var winner = groups.First();

            if (groups.Count == 1)
                _logger.LogDebug("[Consensus] {Field}: UNANIMOUS \"{Value}\"", fieldName, winner.Key);
            else
                _logger.LogWarning(
                    "[Consensus] {Field}: DISAGREEMENT [{All}] → winner: \"{Value}\" ({Count} votes)",
                    fieldName,
                    string.Join(", ", nonEmpty.Select(v => $"{v.Name}=\"{v.Value}\"")),
                    winner.Key, winner.Count());

            return winner.Key;
        }

        private bool? VoteBool(
            List<(string Name, bool? Value)> values, string fieldName)
        {
            var nonNull = values.Where(v => v.Value.HasValue).ToList();
            if (nonNull.Count == 0) return null;

            var trueCount = nonNull.Count(v => v.Value == true);
            var falseCount = nonNull.Count(v => v.Value == false);
            // A tie goes to true, so one true and one false answer yield true. Abstentions are
            // ignored, so a lone true among nulls also yields true.
            var result = trueCount >= falseCount;

            if (trueCount > 0 && falseCount > 0)
                _logger.LogWarning("[Consensus] {Field}: DISAGREEMENT — true:{True} vs false:{False} → {Result}",
                    fieldName, trueCount, falseCount, result);
            else
                _logger.LogDebug("[Consensus] {Field}: UNANIMOUS {Value}", fieldName, result);

            return result;
        }

        // ── Shared JSON Helpers ─────────────────────────────────────────────

        private static string ExtractJsonObject(string text)
        {
            // Takes the span from the first '{' to the last '}', which drops prose or code fences
            // around a reply. Without such a pair the text is returned unchanged and
            // deserialization decides.
            var start = text.IndexOf('{');
            var end = text.LastIndexOf('}');
            return start >= 0 && end > start ? text[start..(end + 1)] : text;
        }

        /// <summary>
        /// Strips invalid JSON escape sequences that LLM responses commonly contain.
        /// .NET's JsonSerializer is strict: only the 8 JSON escapes + \u are allowed.
        /// LLMs sometimes emit Python regex patterns (\s, \d, \b, \w) as escape sequences
        /// which aren't valid JSON and cause deserialization to fail.
        /// </summary>
        private static string SanitizeJsonEscapes(string json)
        {
            // A single pass that tracks only whether it is inside a string, toggled by unescaped
            // quotes. Outside strings, characters are copied verbatim; inside, backslashes and raw
            // control characters are rewritten.
            var sb = new System.Text.StringBuilder(json.Length + 100);
            bool inString = false;

            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];

                if (!inString)
                {
                    sb.Append(c);
                    if (c == '"') inString = true;
                    continue;
                }

                // Inside a JSON string value
                if (c == '\\' && i + 1 < json.Length)
                {
                    // Escapes outside the valid set are neutralised by doubling the backslash, so
                    // regex text such as \d+ arrives as \\d+ and deserializes back to \d+. A
                    // backslash that is the very last character is copied as is further down.
                    char next = json[i + 1];

                    // Valid JSON escapes: " \ / b f n r t
                    if (next is '"' or '\\' or '/' or 'b' or 'f' or 'n' or 'r' or 't')
                    {
                        // 'b' is in the valid set, so \b passes through and deserializes to a
                        // backspace character, not a regex word boundary.
                        sb.Append(c);
                        sb.Append(next);
                        i++; // skip the next char (already copied)
                        continue;
                    }

                    // \uXXXX — only valid if followed by exactly 4 hex digits
                    if (next == 'u' && i + 5 < json.Length &&
                        IsHexChar(json[i + 2]) && IsHexChar(json[i + 3]) &&
                        IsHexChar(json[i + 4]) && IsHexChar(json[i + 5]))
                    {
                        sb.Append(c);
                        sb.Append(json, i + 1, 5);
                        i += 5;
                        continue;
                    }

                    // Invalid escape (\s, \d, \b, \w, etc.) — double the backslash
                    sb.Append('\\');
                    sb.Append('\\');
                    sb.Append(next);
                    i++;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append(c);
                    inString = false;
                    continue;
                }

                // Escape raw control characters that break JSON string parsing.
                // LLM responses can contain tabs/newlines/CR/form-feed/backspace
                // inside JSON string values (e.g., detected sections like "Card\tNumber"),
                // which causes
                // "JsonException: Invalid unescaped control character in JSON string".
                if (c < 0x20)
                {
                    sb.Append(c switch
                    {
                        '\n' => "\\n",
                        '\r' => "\\r",
                        '\t' => "\\t",
                        '\b' => "\\b",
                        '\f' => "\\f",
                        _ => $"\\u{((int)c):X4}"
                    });
                    continue;
                }

                sb.Append(c);
            }

            return sb.ToString();
        }

        private static bool IsHexChar(char c) =>
            c is >= '0' and <= '9' or >= 'a' and <= 'f' or >= 'A' and <= 'F';

        /// <summary>
        /// Repairs a JSON string that was truncated mid-response by LLMs.
        /// Walks the JSON, tracks open brackets/braces, and appends any missing
        /// closing characters. Also closes an open string value if truncated mid-string.
        /// </summary>
        private static string RepairTruncatedJson(string json)
        {
            // Tracks open containers outside strings with a stack of expected closers, skipping
            // escaped characters inside strings. A closer pops only when it matches the top of the
            // stack, so stray closers are ignored.
            var stack = new Stack<char>();
            bool inString = false;

            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];

                if (inString)
                {
                    if (c == '\\' && i + 1 < json.Length) { i++; continue; }
                    if (c == '"') inString = false;
                    continue;
                }

                switch (c)
                {
                    case '"': inString = true; break;
                    case '{': stack.Push('}'); break;
                    case '[': stack.Push(']'); break;
                    case '}' or ']': if (stack.Count > 0 && stack.Peek() == c) stack.Pop(); break;
                }
            }

            if (!inString && stack.Count == 0) return json; // Already complete

            var sb = new System.Text.StringBuilder(json);
            // Example: text ending in {"issues": ["a", "b is cut inside a string with ']' on top
            // of '}'. A quote, then ], then } are appended, giving a complete object that keeps
            // the partial string.
            if (inString) sb.Append('"');
            while (stack.Count > 0) sb.Append(stack.Pop());
            return sb.ToString();
        }

        private static string CleanGeneratedCode(string code)
        {
            // Reduces a model reply to bare Python. A ```python fence is tried first, then any ```
            // fence, then a scan for the first code-looking line. Every path ends with the bracket
            // fix followed by the try/except fix.
            code = code.Trim();

            // Handle explicit python fence: ```python\n...\n```
            var pythonFenceStart = code.IndexOf("```python", StringComparison.OrdinalIgnoreCase);
            if (pythonFenceStart >= 0)
            {
                // Cuts after the opening tag and then before the last ``` that follows it.
                code = code[(pythonFenceStart + "```python".Length)..];
                var fenceEnd = code.LastIndexOf("```");
                if (fenceEnd >= 0)
                    code = code[..fenceEnd];
                return FixPythonTryExcept(FixPythonBrackets(code.Trim()));
            }

            // Handle generic fence: ```\n...\n```
            var genericFenceStart = code.IndexOf("```");
            if (genericFenceStart >= 0)
            {
                code = code[(genericFenceStart + "```".Length)..];
                // Skip optional next line after opening fence (e.g., "python" on its own line)
                var firstNewline = code.IndexOf('\n');
                // After a bare fence, the rest of its line is dropped when the newline comes
                // within 20 characters, which removes tags like py or python3. Example: a fence
                // followed by "py", a newline and "import re" keeps only "import re".
                if (firstNewline >= 0 && firstNewline < 20)
                    code = code[(firstNewline + 1)..];
                var closeFence = code.LastIndexOf("```");
                if (closeFence >= 0)
                    code = code[..closeFence];
                return FixPythonTryExcept(FixPythonBrackets(code.Trim()));
            }

            // No fences — find the first line that looks like Python code
            var lines = code.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var trimmed = lines[i].TrimStart();
                // With no fence, leading prose is skipped up to the first line starting with
                // import, from, def, class or #!. If no line matches, the whole trimmed text is
                // kept.
                if (trimmed.StartsWith("import ") || trimmed.StartsWith("from ") ||
                    trimmed.StartsWith("def ") || trimmed.StartsWith("class ") ||
                    trimmed.StartsWith("#!"))
                {
                    code = string.Join('\n', lines[i..]);
                    break;
                }
            }

            return FixPythonTryExcept(FixPythonBrackets(code.Trim()));
        }

        /// <summary>
        /// Fixes mismatched Python brackets in LLM-generated code.
        /// Tracks bracket depth while respecting strings and comments,
        /// then closes any unclosed brackets at the end.
        /// </summary>
        private static string FixPythonBrackets(string code)
        {
            // Scans outside strings and comments, pushing the expected closer for each opener and
            // popping on a matching closer. Whatever is left is appended on a new line in reverse
            // order.
            var stack = new Stack<char>();
            bool inStr = false, inDq = false, inTrip = false, inDTrip = false, inCmt = false;

            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];

                if (c == '\n') { inCmt = false; continue; }
                if (inCmt) continue;

                // Handle triple quotes first (they contain single quotes)
                if (i + 2 < code.Length)
                {
                    // Triple quotes are checked before single quotes, so three double quotes
                    // toggle one docstring state instead of three string toggles. Inside either
                    // triple-quoted state everything is skipped, including backslashes.
                    var t3 = code.Substring(i, 3);
                    if (t3 == "\"\"\"" && !inTrip) { inDTrip = !inDTrip; i += 2; continue; }
                    if (t3 == "'''" && !inDTrip) { inTrip = !inTrip; i += 2; continue; }
                }
                if (inTrip || inDTrip) continue;

                // Handle escape sequences
                if ((inStr || inDq) && c == '\\') { i++; continue; }
                // Handle quote transitions
                if (c == '\'' && !inDq) { inStr = !inStr; continue; }
                if (c == '"' && !inStr) { inDq = !inDq; continue; }
                if (inStr || inDq) continue;

                // A # outside strings starts a comment that lasts until the next newline.
                if (c == '#') { inCmt = true; continue; }

                switch (c)
                {
                    case '(': stack.Push(')'); break;
                    case '[': stack.Push(']'); break;
                    case '{': stack.Push('}'); break;
                    case ')' or ']' or '}':
                        if (stack.Count > 0 && stack.Peek() == c) stack.Pop();
                        break;
                }
            }

            if (stack.Count == 0) return code;

            var sb = new System.Text.StringBuilder(code);
            // Example: "rows = foo(a, [1, 2" leaves ')' beneath ']' on the stack, so a newline and
            // then "])" are appended.
            sb.AppendLine();
            while (stack.Count > 0) sb.Append(stack.Pop());
            return sb.ToString();
        }

        /// <summary>
        /// Inserts an "except Exception:" block with "pass" after "try:" blocks
        /// that have no except/finally clause.
        /// </summary>
        private static string FixPythonTryExcept(string code)
        {
            // Finds try: lines whose block has no except or finally at the same indentation, and
            // schedules an "except Exception:" line with a "pass" line where the block ends.
            // Indentation is the count of leading whitespace characters.
            var lines = code.Split('\n').ToList();
            var insertions = new List<(int index, int indent)>();

            for (int i = 0; i < lines.Count; i++)
            {
                var trimmed = lines[i].TrimStart();
                if (!trimmed.StartsWith("try:")) continue;

                // Get the indent level of this try block
                var tryIndent = lines[i].Length - trimmed.Length;

                // Check if the next non-empty, non-comment line at the same indent
                // is an except/finally clause
                bool hasBlock = false;
                for (int j = i + 1; j < lines.Count; j++)
                {
                    var nextTrimmed = lines[j].TrimStart();
                    if (string.IsNullOrWhiteSpace(nextTrimmed) || nextTrimmed.StartsWith("#"))
                        continue;

                    var nextIndent = lines[j].Length - nextTrimmed.Length;
                    // The first significant line back at the try's indentation decides: a line
                    // starting with except or finally means the block is complete. Any other
                    // statement, a line indented less, or reaching the end means a handler is
                    // added. Blank and # lines are skipped.
                    if (nextIndent == tryIndent)
                    {
                        // Same indent — is it except/finally?
                        hasBlock = nextTrimmed.StartsWith("except") || nextTrimmed.StartsWith("finally");
                        break;
                    }
                    if (nextIndent < tryIndent)
                        break; // Dedented, try block is done
                }

                if (!hasBlock)
                {
                    // Find the end of the try block
                    int endIndex = lines.Count;
                    for (int j = i + 1; j < lines.Count; j++)
                    {
                        var t = lines[j].TrimStart();
                        if (string.IsNullOrWhiteSpace(t) || t.StartsWith("#")) continue;
                        var indent = lines[j].Length - t.Length;
                        // The insertion point is the first significant line indented at or below
                        // the try, or the end of the code.
                        if (indent <= tryIndent) { endIndex = j; break; }
                    }

                    insertions.Add((endIndex, tryIndent));
                }
            }

            // Insert in reverse order to not shift indices
            foreach (var ins in insertions.OrderByDescending(x => x.index))
            {
                // Insertions run from the highest index down so earlier positions stay valid. The
                // pass line is inserted first and the except line is then placed in front of it.
                // Example: a try at indent 4 whose next line at indent 4 is "return rows" gets an
                // except line at indent 4 and pass at indent 8 before that return.
                var indent = new string(' ', ins.indent);
                lines.Insert(ins.index, $"{indent}    pass");
                lines.Insert(ins.index, $"{indent}except Exception:");
            }

            return string.Join('\n', lines);
        }

        private static double CalculateConfidence(
            double reviewConfidence,
            ParserValidationResult testResult)
        {
            // An additive score: 0.15 base, 0.25 times the review score, 0.25 for a successful
            // run, and 0.25 for a passed balance check. Up to 0.1 more scales with transaction
            // count and is full at 20. Example: review 0.8, success, balance passed and 10
            // transactions give 0.15 + 0.20 + 0.25 + 0.25 + 0.05 = 0.90.
            double confidence = 0;

            // Base
            confidence += 0.15;

            // Review confidence
            confidence += reviewConfidence * 0.25;

            // Execution success
            if (testResult.Success)
                confidence += 0.25;

            // Balance validation
            if (testResult.BalancePassed)
                confidence += 0.25;

            // Transaction count bonus (more transactions = probably better)
            if (testResult.TransactionCount > 0)
                confidence += Math.Min(testResult.TransactionCount / 20.0, 1.0) * 0.1;

            // Rounded to two places and capped at 1.0. With every part at its maximum the sum is
            // exactly 1.0, while a failed run with a 0.4 review scores 0.15 + 0.10 = 0.25.
            return Math.Min(Math.Round(confidence, 2), 1.0);
        }
    }
}
