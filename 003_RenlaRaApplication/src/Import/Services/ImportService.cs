/*
 * Builds a preview of a bank-file import into one account, then carries out the import from the
 * same file. Both paths pick a parser by file extension, load the target account and parse the
 * stream. The preview then matches payees to PayeeMaster records in memory, asks optional AI
 * services for friendly names and categories, flags duplicates, and returns one item per valid
 * row. The import parses the file again and applies the user's row selection and category
 * overrides. It then re-checks duplicates, decides each row's sign and transaction code, queues
 * new transactions and commits them with one unit-of-work save at the end. The preview path calls
 * no Add or save method.
 */
using System.Diagnostics;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Settings;
using RenlaRa.Application.Import.Commands.ExecuteImport;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Application.Payees;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Import.Services;

/// <summary>
/// Implementation of the import service.
/// </summary>
public class ImportService : IImportService
{
    /// <summary>
    /// Parsers are tried in enumeration order, and the first whose CanParse accepts the extension
    /// wins. If two parsers claim the same extension, their registration order decides which one is
    /// used.
    /// </summary>
    private readonly IEnumerable<IFileParser> _parsers;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly IDuplicateResolutionRepository _duplicateResolutionRepository;
    /// <summary>
    /// The three nullable services are optional. Each stage that needs one checks for null and
    /// skips itself, so the preview still works without AI categorization, friendly-name extraction
    /// or the matching pipeline.
    /// </summary>
    private readonly IAICategorizationService? _aiCategorizationService;
    private readonly IFriendlyNameExtractor? _friendlyNameExtractor;
    private readonly ITransactionMatchingPipeline? _matchingPipeline;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ImportService> _logger;
    /// <summary>
    /// This field is never null, because the constructor falls back to a default-constructed
    /// AISettings. The preview reads MinConfidenceThreshold from it to drop weak AI suggestions.
    /// </summary>
    private readonly AISettings _aiSettings;

    /// <summary>
    /// Minimum confidence score (0-100) for a transaction to be considered a duplicate.
    /// </summary>
    private const int DuplicateConfidenceThreshold = 70;

    /// <summary>
    /// The settings and the three services default to null, so the service can be built where none
    /// of them is registered. All other dependencies are required and are stored as given.
    /// </summary>
    public ImportService(
        IEnumerable<IFileParser> parsers,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository,
        IPayeeMasterRepository payeeMasterRepository,
        IDuplicateResolutionRepository duplicateResolutionRepository,
        IUnitOfWork unitOfWork,
        ILogger<ImportService> logger,
        IOptions<AISettings>? aiSettings = null,
        IAICategorizationService? aiCategorizationService = null,
        IFriendlyNameExtractor? friendlyNameExtractor = null,
        ITransactionMatchingPipeline? matchingPipeline = null)
    {
        _parsers = parsers;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
        _payeeMasterRepository = payeeMasterRepository;
        _duplicateResolutionRepository = duplicateResolutionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
        // Without supplied options, a fresh AISettings carries the default threshold, so later
        // reads of _aiSettings need no null check.
        _aiSettings = aiSettings?.Value ?? new AISettings();
        _aiCategorizationService = aiCategorizationService;
        _friendlyNameExtractor = friendlyNameExtractor;
        _matchingPipeline = matchingPipeline;
    }

    /// <summary>
    /// Produces a read-only picture of what an import would do. Nothing here decides what
    /// ImportAsync actually inserts, because ImportAsync parses the stream again and repeats its
    /// own checks. Row numbers from the parser are the key that ties preview items to the
    /// selectedRows and categoryOverrides later passed to ImportAsync.
    /// </summary>
    public async Task<ImportPreviewDto> PreviewAsync(
        Stream stream,
        string fileName,
        Guid accountId,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("=== IMPORT PREVIEW START ===");
        _logger.LogInformation("File: {FileName}, AccountId: {AccountId}", fileName, accountId);
        _logger.LogDebug("Options: AutoCategorize={AutoCategorize}, DetectDuplicates={DetectDuplicates}, FlipSigns={FlipSigns}",
            options.AutoCategorize, options.DetectDuplicates, options.FlipSigns);

        if (options.FlipSigns)
            _logger.LogInformation("Sign flip enabled - amounts will be negated");

        // Find appropriate parser based on file extension
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        // The extension keeps its leading dot and is lowercased first, so a file named "Bank.OFX"
        // is looked up as ".ofx". A name without an extension yields an empty string, and the
        // parsers decide whether they accept that.
        var parser = GetParser(extension);

        // With no parser, the method returns at once with zero records and one file-level error.
        // No account lookup or parsing takes place.
        if (parser is null)
        {
            _logger.LogWarning("Unsupported file extension: {Extension}", extension);
            return new ImportPreviewDto
            {
                FileName = fileName,
                FileFormat = "Unknown",
                TotalRecords = 0,
                Errors = [ImportErrorDto.ForFile($"Unsupported file extension: {extension}")]
            };
        }

        _logger.LogDebug("Using parser: {ParserName}", parser.ParserName);

        // The raw Guid is wrapped once and reused for the account lookup and for the duplicate
        // queries further down.
        var parsedAccountId = new AccountId(accountId);
        var account = await _accountRepository.GetByIdAsync(parsedAccountId, cancellationToken);
        // The parser is already known here, so the error result reports its name as the format
        // rather than "Unknown".
        if (account is null)
        {
            _logger.LogWarning("Account not found: {AccountId}", accountId);
            return new ImportPreviewDto
            {
                FileName = fileName,
                FileFormat = parser.ParserName,
                TotalRecords = 0,
                Errors = [ImportErrorDto.ForFile($"Account not found: {accountId}")]
            };
        }

        _logger.LogDebug("Account found: {AccountName}", account.Name);

        // Parse the file
        _logger.LogInformation("Parsing file with {ParserName}...", parser.ParserName);
        var parseStopwatch = Stopwatch.StartNew();
        // The stream is consumed by this single call. Everything after this works on the returned
        // list, whose rows carry IsValid, RowNumber and the parsed fields.
        var parsedTransactions = await parser.ParseAsync(stream, options, cancellationToken);
        parseStopwatch.Stop();

        _logger.LogInformation("Parsed {Count} transactions in {ElapsedMs}ms",
            parsedTransactions.Count, parseStopwatch.ElapsedMilliseconds);

        // Items collects one entry per valid row. Errors collects parse errors for invalid rows.
        var items = new List<ImportPreviewItemDto>();
        var errors = new List<ImportErrorDto>();
        var duplicateCount = 0;

        // =====================================================================
        // IN-MEMORY PAYEEMASTER MATCHING
        // =====================================================================
        // Load all PayeeMasters at once instead of 2 DB queries per transaction
        // =====================================================================
        var payeeMasterMatches = new Dictionary<int, (PayeeMaster PayeeMaster, string OriginalPayee)>();
        _logger.LogInformation("Looking up PayeeMaster matches for {Count} transactions...", parsedTransactions.Count);

        var pmStopwatch = Stopwatch.StartNew();
        var pmMatchCount = 0;
        var pmWithCategoryCount = 0;

        // Load all PayeeMasters into memory (single DB batch query using GetAllWithPatternsAsync)
        var allPayeeMastersWithPatterns = await _payeeMasterRepository.GetAllWithPatternsAsync(cancellationToken);
        _logger.LogDebug("Loaded {Count} PayeeMasters for in-memory matching", allPayeeMastersWithPatterns.Count);

        // Both dictionaries ignore case. The first PayeeMaster to claim a normalized name or
        // pattern keeps it, and later ones with the same key are ignored, so the repository's
        // order decides ties.
        var patternLookup = new Dictionary<string, PayeeMaster>(StringComparer.OrdinalIgnoreCase);
        var nameLookup = new Dictionary<string, PayeeMaster>(StringComparer.OrdinalIgnoreCase);

        foreach (var pm in allPayeeMastersWithPatterns)
        {
            // Add to name lookup
            if (!nameLookup.ContainsKey(pm.NormalizedName))
                nameLookup[pm.NormalizedName] = pm;

            // Add all patterns to pattern lookup
            foreach (var pattern in pm.Patterns)
            {
                // A pattern shared by two PayeeMasters maps to whichever was enumerated first.
                if (!patternLookup.ContainsKey(pattern.NormalizedPattern))
                    patternLookup[pattern.NormalizedPattern] = pm;
            }
        }

        // Look up each transaction's payee in memory
        foreach (var parsed in parsedTransactions.Where(p => p.IsValid && !string.IsNullOrWhiteSpace(p.Payee)))
        {
            // The raw payee is normalized with PayeeMaster.NormalizeName before lookup. The lookup
            // runs through four steps, stopping at the first hit: exact pattern, exact name, a
            // pattern that is a prefix of the input or has the input as its prefix, and finally a
            // name with the same prefix relation, preferring the highest UsageCount. For example,
            // an input of "STEAM" with only a pattern key "STEAM GAMES" is caught by the third
            // step.
            var normalizedInput = PayeeMaster.NormalizeName(parsed.Payee!);
            PayeeMaster? matchedPm = null;

            // Try pattern match first (faster, more accurate)
            if (!patternLookup.TryGetValue(normalizedInput, out matchedPm))
            {
                // Try name match (for payees without patterns)
                if (!nameLookup.TryGetValue(normalizedInput, out matchedPm))
                {
                    // Try StartsWith match for patterns only
                    var patternMatch = patternLookup.Keys
                        .Where(k => k.StartsWith(normalizedInput) || normalizedInput.StartsWith(k))
                        .Select(k => patternLookup[k])
                        .FirstOrDefault();

                    // The prefix pattern step takes the first qualifying key in dictionary order
                    // and does not weigh usage. Only the name fallback orders by UsageCount. The
                    // StartsWith calls here use the default comparison, not the case-insensitive
                    // comparer of the dictionaries. If normalization ever yields an empty string,
                    // every key starts with it, so the first pattern key would match.
                    if (patternMatch is not null)
                    {
                        matchedPm = patternMatch;
                    }
                    else
                    {
                        // Try partial name match (fallback)
                        matchedPm = nameLookup.Keys
                            .Where(k => k.StartsWith(normalizedInput) || normalizedInput.StartsWith(k))
                            .Select(k => nameLookup[k])
                            .OrderByDescending(pm => pm.UsageCount)
                            .FirstOrDefault();
                    }
                }
            }

            // Matches are keyed by RowNumber. A later row carrying the same number would replace
            // the earlier entry.
            if (matchedPm is not null)
            {
                payeeMasterMatches[parsed.RowNumber] = (matchedPm, parsed.Payee!);
                pmMatchCount++;
                if (matchedPm.DefaultCategoryId is not null)
                    pmWithCategoryCount++;

                _logger.LogDebug(
                    "PayeeMaster match for row {Row}: '{RawPayee}' → '{FriendlyName}' (CategoryId: {CategoryId})",
                    parsed.RowNumber, parsed.Payee, matchedPm.Name, matchedPm.DefaultCategoryId?.Value);
            }
        }

        pmStopwatch.Stop();
        _logger.LogInformation("PayeeMaster lookup complete: {HitCount} matches ({WithCategory} with category) " +
            "in {ElapsedMs}ms (batch loaded {TotalPM} PayeeMasters)",
            pmMatchCount, pmWithCategoryCount, pmStopwatch.ElapsedMilliseconds, allPayeeMastersWithPatterns.Count);

        // =====================================================================
        // BATCH FRIENDLY NAME EXTRACTION (for transactions without PayeeMaster)
        // =====================================================================
        // Use AI to extract friendly names from raw bank descriptions.
        // Example: "PAYPAL *STEAM PURCHASE" → "Steam"
        var friendlyNameMap = new Dictionary<int, string>();

        // Friendly-name extraction depends only on whether an extractor is registered, not on
        // AutoCategorize. It covers valid rows with a payee that found no PayeeMaster.
        if (_friendlyNameExtractor != null)
        {
            // Get transactions without PayeeMaster matches
            var unmatchedPayeeTransactions = parsedTransactions
                .Where(p => p.IsValid && !string.IsNullOrWhiteSpace(p.Payee) && !payeeMasterMatches.ContainsKey(p.RowNumber))
                .ToList();

            if (unmatchedPayeeTransactions.Count > 0)
            {
                _logger.LogInformation(
                    "Extracting friendly names for {Count} transactions without PayeeMaster match...",
                    unmatchedPayeeTransactions.Count);

                var friendlyNameStopwatch = Stopwatch.StartNew();

                // Get unique raw payees for extraction
                var uniqueRawPayees = unmatchedPayeeTransactions
                    .Select(p => p.Payee!)
                    .Distinct()
                    .ToList();

                // Only distinct raw payee strings are sent, compared with case. Ten rows with the
                // same description cost one entry, and each row then reads its result back by that
                // same raw string.
                var extractedNames = await _friendlyNameExtractor.ExtractFriendlyNamesAsync(
                    uniqueRawPayees,
                    progress: null,
                    cancellationToken);

                // Map extracted names back to transaction rows
                foreach (var parsed in unmatchedPayeeTransactions)
                {
                    // A row whose payee is missing from the result, or maps to null, gets no
                    // friendly name and later keeps a null SuggestedPayeeName.
                    if (extractedNames.TryGetValue(parsed.Payee!, out var friendlyName) && friendlyName is not null)
                    {
                        friendlyNameMap[parsed.RowNumber] = friendlyName;
                    }
                }

                friendlyNameStopwatch.Stop();
                _logger.LogInformation(
                    "Friendly name extraction complete: {ExtractedCount}/{TotalCount} names extracted in {ElapsedMs}ms",
                    friendlyNameMap.Count, unmatchedPayeeTransactions.Count, friendlyNameStopwatch.ElapsedMilliseconds);
            }
        }

        // =====================================================================
        // AI CATEGORIZATION (BATCH)
        // =====================================================================
        var aiSuggestions = new Dictionary<int, CategorizationSuggestionDto>();

        _logger.LogDebug("AI Categorization: AutoCategorize={AutoCategorize}, Service={ServiceStatus}",
            options.AutoCategorize,
            _aiCategorizationService != null ? "available" : "not configured");

        // AI categorization needs both the AutoCategorize option and a registered service.
        // Transfers and invalid rows are never sent. Rows whose PayeeMaster supplies a default
        // category are also left out.
        if (options.AutoCategorize && _aiCategorizationService != null)
        {
            // Only send transactions WITHOUT PayeeMaster category to AI
            // PayeeMaster transactions already have reliable categories
            var transactionsNeedingAi = parsedTransactions
                .Where(p => p.IsValid && !p.IsTransfer)
                .Where(p => !payeeMasterMatches.TryGetValue(p.RowNumber, out var match) || match.PayeeMaster.DefaultCategoryId is null)
                .ToList();

            // The skipped figure is the count of valid non-transfer rows minus those sent. For
            // example, 10 valid non-transfers of which 3 have a PayeeMaster category give 7 sent
            // and 3 skipped.
            _logger.LogInformation("AI categorization needed for {Count} transactions ({Skipped} have PayeeMaster with category)",
                transactionsNeedingAi.Count,
                parsedTransactions.Count(p => p.IsValid && !p.IsTransfer) - transactionsNeedingAi.Count);

            if (transactionsNeedingAi.Count > 0)
            {
                // Contexts are built in the same order as transactionsNeedingAi, and the loop
                // below pairs results with rows by position. Keeping that order is what ties each
                // suggestion to its row. A matched PayeeMaster without a category still lends its
                // clean name, while the raw payee goes along as OriginalPayeeName.
                var contexts = transactionsNeedingAi.Select(p =>
                {
                    // Use PayeeMaster name if available, otherwise original
                    var effectivePayeeName = payeeMasterMatches.TryGetValue(p.RowNumber, out var match)
                        ? match.PayeeMaster.Name
                        : p.Payee;

                    // The amount is sign-flipped the same way the preview item shows it, so the AI
                    // sees the amount in the account's own sign convention.
                    return new CategorizationContextDto
                    {
                        PayeeName = effectivePayeeName,
                        OriginalPayeeName = p.Payee,
                        Amount = ApplySignFlip(p.Amount!.Value, options.FlipSigns),
                        Date = p.Date!.Value,
                        Memo = p.Memo,
                        AccountId = accountId
                    };
                }).ToList();

                _logger.LogInformation("Sending {Count} transactions to AI for categorization...", contexts.Count);
                var aiStopwatch = Stopwatch.StartNew();

                var batchSuggestions = await _aiCategorizationService.GetBatchSuggestionsAsync(contexts, cancellationToken);

                aiStopwatch.Stop();
                _logger.LogInformation("AI categorization complete: {Count} suggestions in {ElapsedMs}ms",
                    batchSuggestions.Count, aiStopwatch.ElapsedMilliseconds);

                // Map suggestions back to row numbers, filtering by confidence threshold
                var rowNumbers = transactionsNeedingAi.Select(p => p.RowNumber).ToList();
                var matchCount = 0;
                var skippedLowConfidence = 0;

                // Track provider tier distribution for diagnostics
                var tierCounts = new Dictionary<int, int>();

                // Suggestions are paired with rows by index only. If the service returns fewer
                // suggestions than contexts, the trailing rows get none. Any extra suggestions are
                // ignored.
                for (var i = 0; i < batchSuggestions.Count && i < rowNumbers.Count; i++)
                {
                    var suggestion = batchSuggestions[i];

                    // Enforce minimum confidence threshold
                    if (suggestion.Confidence < _aiSettings.MinConfidenceThreshold)
                    {
                        // Confidence and the threshold are logged with the P0 format, so both are
                        // fractions. For example, with a threshold of 0.6, a suggestion at 0.55 is
                        // counted here and dropped.
                        skippedLowConfidence++;
                        _logger.LogDebug(
                            "Skipping low-confidence suggestion for row {Row}: {Category} ({Confidence:P0} < {Threshold:P0})",
                            rowNumbers[i], suggestion.SuggestedCategoryName, suggestion.Confidence, _aiSettings.MinConfidenceThreshold);
                        continue;
                    }

                    // A suggestion that clears the threshold is kept only if it names an existing
                    // category id or proposes a new category. A new-category suggestion can
                    // therefore be kept with a null SuggestedCategoryId.
                    if (suggestion.SuggestedCategoryId.HasValue || suggestion.IsNewCategorySuggestion)
                    {
                        aiSuggestions[rowNumbers[i]] = suggestion;
                        matchCount++;

                        // Track tier usage
                        var tierKey = suggestion.ProviderTier;
                        // GetValueOrDefault returns 0 for a tier not yet seen, so the first
                        // suggestion of a tier stores 1.
                        tierCounts[tierKey] = tierCounts.GetValueOrDefault(tierKey) + 1;
                    }
                }

                _logger.LogInformation(
                    "Categorization results: {MatchCount}/{TotalCount} categorized, {BelowThreshold} below threshold ({Threshold:P0})",
                    matchCount, contexts.Count, skippedLowConfidence, _aiSettings.MinConfidenceThreshold);

                // Log tier distribution
                foreach (var (tier, count) in tierCounts.OrderBy(x => x.Key))
                {
                    _logger.LogDebug("  Tier {Tier}: {Count} transactions", tier, count);
                }
            }
        }
        else if (options.AutoCategorize && _aiCategorizationService == null)
        {
            _logger.LogWarning("Auto-categorization requested but no AI service is configured");
        }

        // Check for existing transactions to detect duplicates
        IReadOnlyList<ExistingTransaction>? existingTransactions = null;

        _logger.LogInformation("Duplicate detection: DetectDuplicates={DetectDuplicates}, MatchingPipeline={PipelineStatus}",
            options.DetectDuplicates, _matchingPipeline != null ? "available" : "NULL");

        // Existing transactions are loaded once, before the row loop. They are converted only when
        // a pipeline exists. Otherwise existingTransactions stays null and every row uses the
        // repository query in the fallback branch below.
        if (options.DetectDuplicates)
        {
            _logger.LogDebug("Loading existing transactions for duplicate detection...");
            var existingFromDb = await _transactionRepository.GetByAccountAsync(parsedAccountId, false, cancellationToken);
            _logger.LogInformation("Loaded {Count} existing transactions from database for duplicate detection", existingFromDb.Count);

            // Convert to ExistingTransaction format for the matching pipeline
            if (_matchingPipeline != null)
            {
                existingTransactions = existingFromDb.ToExistingTransactions();
                _logger.LogDebug("Converted to {Count} ExistingTransaction models for matching pipeline", existingTransactions.Count);
            }
        }

        // Invalid rows become Parse errors and produce no item. Every other row yields exactly one
        // preview item, whether or not it is a duplicate.
        foreach (var parsed in parsedTransactions)
        {
            if (!parsed.IsValid)
            {
                errors.Add(ImportErrorDto.ForRow(
                    parsed.RowNumber,
                    "Parse",
                    parsed.ErrorMessage ?? "Unknown parsing error"));
                continue;
            }

            // Check for duplicates
            var isDuplicate = false;
            string? duplicateReason = null;
            Guid? matchedTransactionId = null;

            // Only check duplicates if enabled and we have all required data
            if (options.DetectDuplicates && parsed.Date.HasValue && parsed.Amount.HasValue && parsed.Payee is not null)
            {
                // The search amount is sign-flipped, so existing rows are compared in the sign
                // convention they were stored with. For example, a file amount of 25.00 with
                // FlipSigns on is searched as -25.00.
                var searchAmount = ApplySignFlip(parsed.Amount.Value, options.FlipSigns);
                _logger.LogDebug(
                    "Checking duplicate for row {Row}: Date={Date}, Amount={Amount} (search={SearchAmount}), Payee='{Payee}'",
                    parsed.RowNumber, parsed.Date.Value, parsed.Amount.Value, searchAmount, parsed.Payee);

                // Method 1: Use matching pipeline (if available)
                // This is the PRIMARY duplicate detection - include ALL imports to catch re-imports and duplicates
                if (_matchingPipeline != null && existingTransactions is { Count: > 0 })
                {
                    // The row number as a string is the candidate's id. ImportId, CheckNumber and
                    // Memo are passed along for the pipeline to use alongside date, amount and
                    // payee.
                    var candidate = new MatchCandidate
                    {
                        CandidateId = parsed.RowNumber.ToString(),
                        Date = parsed.Date.Value,
                        Amount = searchAmount,
                        PayeeName = parsed.Payee,
                        ImportId = parsed.ImportId,
                        CheckNumber = parsed.CheckNumber,
                        Memo = parsed.Memo,
                        Source = "Import"
                    };

                    // All existing transactions are checked (including re-imports), with the default options
                    var matchResult = await _matchingPipeline.FindMatchAsync(
                        candidate,
                        existingTransactions,
                        options: null,
                        cancellationToken);

                    // The threshold is inclusive: a pipeline result at 70% marks the row as a
                    // duplicate, while one at 69% is only logged and the row stays selectable.
                    if (matchResult is not null && matchResult.ConfidencePercent >= DuplicateConfidenceThreshold)
                    {
                        isDuplicate = true;
                        matchedTransactionId = matchResult.MatchedTransactionId;
                        var confidencePercent = matchResult.ConfidencePercent;
                        duplicateReason = $"{matchResult.MatchType} match ({confidencePercent}% confidence)";
                        duplicateCount++;
                        _logger.LogDebug(
                            "  → DUPLICATE by Pipeline: Id={Id}, Type={Type}, Confidence={Confidence}%",
                            matchResult.MatchedTransactionId, matchResult.MatchType, confidencePercent);
                    }
                    else if (matchResult is not null)
                    {
                        _logger.LogDebug(
                            "  → Potential match found but below threshold: {Confidence}% < {Threshold}%",
                            matchResult.ConfidencePercent, DuplicateConfidenceThreshold);
                    }
                    else
                    {
                        _logger.LogDebug("  → No match found by matching pipeline");
                    }
                }
                // Method 2: Check against database (fallback if no matching pipeline)
                else if (_matchingPipeline == null || existingTransactions is null || existingTransactions.Count == 0)
                {
                    // Use the search amount (flipped sign) for duplicate detection
                    var existing = await _transactionRepository.FindDuplicateAsync(
                        parsedAccountId,
                        parsed.Date.Value,
                        searchAmount,
                        parsed.Payee,
                        cancellationToken);

                    // The repository fallback gives no confidence figure, so any hit counts as a
                    // duplicate with a fixed reason text.
                    if (existing is not null)
                    {
                        isDuplicate = true;
                        matchedTransactionId = existing.Id.Value;
                        duplicateReason = "Similar transaction (date, amount, payee)";
                        duplicateCount++;
                        _logger.LogDebug(
                            "  → DUPLICATE by Repository: Id={Id}, Date={Date}, Amount={Amount}, Payee='{Payee}'",
                            existing.Id.Value, existing.Date, existing.Amount.Amount, existing.PayeeOriginalName);
                    }
                    else
                    {
                        _logger.LogDebug("  → No duplicate found");
                    }
                }
            }

            // Check for saved duplicate resolution
            bool hasSavedResolution = false;
            string? savedResolutionType = null;
            string? savedResolutionNote = null;
            var autoSelectDuplicate = false; // Will be true if user previously chose MakeNew

            // Saved resolutions are looked up only for rows already flagged as duplicates. A
            // non-duplicate row keeps HasSavedResolution false even if a pattern exists for it.
            if (isDuplicate && parsed.Payee is not null && parsed.Amount.HasValue)
            {
                var normalizedPayee = PayeeMaster.NormalizeName(parsed.Payee);
                var searchAmount = ApplySignFlip(parsed.Amount.Value, options.FlipSigns);

                // The saved pattern is keyed by the account's raw Guid, the normalized payee and
                // the signed, flipped amount. A resolution saved for -40.00 therefore does not
                // apply to 40.00.
                var savedResolution = await _duplicateResolutionRepository.FindByPatternAsync(
                    accountId, normalizedPayee, searchAmount, cancellationToken);

                if (savedResolution is not null)
                {
                    hasSavedResolution = true;
                    savedResolutionType = savedResolution.Resolution.ToString();
                    savedResolutionNote = savedResolution.Note;
                    // Only a saved Allow (import as new) preselects a duplicate. Any other saved
                    // resolution leaves it unselected.
                    autoSelectDuplicate = savedResolution.Resolution == DuplicateResolutionType.Allow;

                    _logger.LogDebug(
                        "  → Saved resolution found: {Resolution} (previously applied {Count} times)",
                        savedResolutionType, savedResolution.AppliedCount);
                }
            }

            // Determine suggested category using PayeeMaster lookup or AI suggestion
            Guid? suggestedCategoryId = null;
            string? categoryName = null;
            string? suggestedPayeeName = null;
            Guid? payeeMasterId = null;

            // Confidence metadata tracking
            decimal categorizationConfidence = 0m;
            string? categorizationProvider = null;
            int categorizationTier = 0;
            string? categorizationReasoning = null;
            bool isNewCategorySuggestion = false;
            string? suggestedParentCategoryName = null;

            // First check PayeeMaster match (iBank-style learning)
            if (payeeMasterMatches.TryGetValue(parsed.RowNumber, out var pmMatch))
            {
                // A matched PayeeMaster always supplies its id and clean name, even when it has no
                // default category.
                var payeeMaster = pmMatch.PayeeMaster;
                payeeMasterId = payeeMaster.Id.Value;
                suggestedPayeeName = payeeMaster.Name;

                if (payeeMaster.DefaultCategoryId is not null)
                {
                    suggestedCategoryId = payeeMaster.DefaultCategoryId.Value;

                    // The category is loaded for each matched row. Its display name is the full
                    // path, falling back to Name. If the category no longer exists, the id is
                    // still suggested but the name stays null.
                    var lookedUpCategory = await _categoryRepository.GetByIdAsync(payeeMaster.DefaultCategoryId, cancellationToken);
                    categoryName = lookedUpCategory?.GetFullPath() ?? lookedUpCategory?.Name;
                    // This confidence is a fixed figure, not computed from the match.
                    categorizationConfidence = 0.95m;  // High confidence - learned from user patterns
                    categorizationProvider = "PayeeMaster";
                    categorizationTier = 0;  // Tier 0: Pattern match
                    categorizationReasoning = $"Learned from previous transactions with '{payeeMaster.Name}'";
                }
            }

            // If no PayeeMaster match, check AI suggestions
            if (!suggestedCategoryId.HasValue && aiSuggestions.TryGetValue(parsed.RowNumber, out var suggestion))
            {
                // This branch runs only when the PayeeMaster gave no category. A row whose
                // PayeeMaster has no category can therefore carry the PayeeMaster's name together
                // with an AI category. For a new-category suggestion, the id stays null and the
                // name and parent name describe what would be created.
                suggestedCategoryId = suggestion.SuggestedCategoryId;
                categoryName = suggestion.SuggestedCategoryFullPath ?? suggestion.SuggestedCategoryName;

                // Track confidence metadata
                categorizationConfidence = suggestion.Confidence;
                categorizationProvider = suggestion.ProviderName;
                categorizationTier = suggestion.ProviderTier;
                categorizationReasoning = suggestion.Reasoning;
                isNewCategorySuggestion = suggestion.IsNewCategorySuggestion;
                suggestedParentCategoryName = suggestion.SuggestedParentCategoryName;
            }

            // If we have a payee name but no friendly name was set, check friendly name extraction
            if (suggestedPayeeName is null && friendlyNameMap.TryGetValue(parsed.RowNumber, out var aiFriendlyName))
            {
                // FriendlyNameMap only holds rows without a PayeeMaster match, so this fills the
                // name only for those rows. A PayeeMaster name is never replaced.
                suggestedPayeeName = aiFriendlyName;
            }

            // Auto-select if: not a duplicate, OR duplicate with saved "MakeNew" resolution
            var autoSelect = !isDuplicate || autoSelectDuplicate;

            // The null-forgiving reads rely on valid rows carrying a date and an amount. The
            // amount shown is the flipped one, the same value used in the duplicate searches.
            items.Add(new ImportPreviewItemDto
            {
                RowNumber = parsed.RowNumber,
                Date = parsed.Date!.Value,
                Amount = ApplySignFlip(parsed.Amount!.Value, options.FlipSigns),
                Payee = parsed.Payee,
                Memo = parsed.Memo,
                CheckNumber = parsed.CheckNumber,
                ImportId = parsed.ImportId,
                IsDuplicate = isDuplicate,
                DuplicateReason = duplicateReason,
                MatchedTransactionId = matchedTransactionId,
                HasSavedResolution = hasSavedResolution,
                SavedResolutionType = savedResolutionType,
                SavedResolutionNote = savedResolutionNote,
                IsSelected = autoSelect,
                SuggestedCategoryId = suggestedCategoryId,
                SuggestedCategoryName = categoryName,
                SuggestedPayeeName = suggestedPayeeName,
                PayeeMasterId = payeeMasterId,
                TransactionType = parsed.TransactionType,
                IsTransfer = parsed.IsTransfer,
                TransferAccountName = parsed.TransferAccountName,
                // Confidence metadata
                CategorizationConfidence = categorizationConfidence,
                CategorizationProvider = categorizationProvider,
                CategorizationTier = categorizationTier,
                CategorizationReasoning = categorizationReasoning,
                IsNewCategorySuggestion = isNewCategorySuggestion,
                SuggestedParentCategoryName = suggestedParentCategoryName
            });
        }

        // Calculate summary statistics
        var validRecords = items.Count(i => !i.IsDuplicate);
        // Each count is taken from the built items rather than from running counters. Valid
        // records exclude duplicates, so total = valid + duplicates + errors. For example, 12
        // parsed rows with 2 invalid and 3 duplicates give 7 valid.
        var duplicateRecords = items.Count(i => i.IsDuplicate);
        var errorRecords = errors.Count;
        var transferRecords = items.Count(i => i.IsTransfer);

        // ============================================================
        // SUMMARY LOGGING
        // ============================================================
        _logger.LogInformation("=== IMPORT PREVIEW COMPLETE ===");
        _logger.LogInformation("Results: {TotalRecords} total, {ValidRecords} valid, {DuplicateCount} duplicates, {ErrorCount} errors",
            parsedTransactions.Count, validRecords, duplicateRecords, errorRecords);

        // Min, Max and Sum over an empty list would either throw or mislead, so the date-range log
        // and the summary fields below are filled only when at least one item exists.
        if (items.Count > 0)
        {
            _logger.LogDebug("Date range: {StartDate} to {EndDate}",
                items.Min(i => i.Date), items.Max(i => i.Date));
            _logger.LogDebug("Total amount: {TotalAmount:C}",
                items.Sum(i => i.Amount));
        }

        return new ImportPreviewDto
        {
            FileName = fileName,
            FileFormat = parser.ParserName,
            TotalRecords = parsedTransactions.Count,
            ValidRecords = validRecords,
            DuplicateRecords = duplicateRecords,
            ErrorRecords = errorRecords,
            TransferRecords = transferRecords,
            StartDate = items.Count > 0 ? items.Min(i => i.Date) : null,
            EndDate = items.Count > 0 ? items.Max(i => i.Date) : null,
            TotalAmount = items.Count > 0 ? items.Sum(i => i.Amount) : null,
            Items = items,
            Errors = errors
        };
    }

    /// <summary>
    /// Does not reuse preview results. It parses the stream again, and the selected row numbers and
    /// per-row category overrides must refer to the RowNumber values this parse produces. Rows are
    /// added one by one, and a single save at the end commits them all.
    /// </summary>
    public async Task<ImportResultDto> ImportAsync(
        Stream stream,
        string fileName,
        Guid accountId,
        ImportOptionsDto options,
        IReadOnlyList<int>? selectedRows = null,
        IReadOnlyDictionary<int, CategoryOverrideDto>? categoryOverrides = null,
        string? accountNumberFromFile = null,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();

        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        var parser = GetParser(extension);

        if (parser is null)
        {
            // Guid.Empty with Success false tells the caller that no import session began and
            // nothing was written.
            return new ImportResultDto(
                ImportSessionId: Guid.Empty,
                Success: false,
                ImportedCount: 0,
                SkippedCount: 0,
                ErrorCount: 1,
                ImportedTransactionIds: [],
                Errors: [ImportErrorDto.ForFile($"Unsupported file extension: {extension}")],
                Duration: stopwatch.Elapsed,
                BatchId: null);
        }

        var parsedAccountId = new AccountId(accountId);
        var account = await _accountRepository.GetByIdAsync(parsedAccountId, cancellationToken);

        if (account is null)
        {
            return new ImportResultDto(
                Guid.Empty, false, 0, 0, 1, [], [ImportErrorDto.ForFile($"Account not found: {accountId}")],
                stopwatch.Elapsed, null);
        }

        // Parsing happens before account-number validation, because the number can come from the
        // parsed rows.
        var parsedTransactions = await parser.ParseAsync(stream, options, cancellationToken);

        // ---- ACCOUNT NUMBER VALIDATION ----
        // Cross-check the account number found in the file against the target account
        // to prevent importing transactions into the wrong account:
        //   1. Present and different from the target → block the import with a clear error
        //   2. Present and matching the target → proceed
        //   3. Missing (CSV, or file without one) → proceed with the account the user selected
        var fileAccountNumber = accountNumberFromFile
            ?? parsedTransactions.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.InferredAccountNumber))?.InferredAccountNumber;

        // An explicit accountNumberFromFile takes precedence. Otherwise the first parsed row with
        // a non-blank InferredAccountNumber supplies it, and later rows are not consulted.
        if (!string.IsNullOrWhiteSpace(fileAccountNumber))
        {
            var parsedAccountNumber = new AccountNumber(fileAccountNumber);
            var normalizedParsed = parsedAccountNumber.LastFourDigits;
            var normalizedTarget = account.AccountNumber?.LastFourDigits;

            _logger.LogDebug(
                "Account number validation: File={FileAccountNumber} (normalized={NormalizedFile}) vs Target={TargetAccountNumber} (normalized={NormalizedTarget})",
                parsedAccountNumber.MaskedNumber, normalizedParsed, account.AccountNumber?.MaskedNumber, normalizedTarget);

            // Only the last four digits are compared, so formatting differences alone do not block
            // the import, and a target account without a number does not either. Any real mismatch
            // returns before anything is written.
            if (normalizedTarget is not null && normalizedParsed != normalizedTarget)
            {
                _logger.LogWarning(
                    "IMPORT ACCOUNT NUMBER MISMATCH: File account={FileAcct}, Target account={TargetAcct}. Blocking import.",
                    parsedAccountNumber.MaskedNumber, account.AccountNumber.MaskedNumber);

                // The mismatch error returns before any row is processed or saved.
                return new ImportResultDto(
                    ImportSessionId: Guid.Empty,
                    Success: false,
                    ImportedCount: 0,
                    SkippedCount: 0,
                    ErrorCount: 1,
                    ImportedTransactionIds: [],
                    Errors: [
                        ImportErrorDto.ForFile(
                            $"Account number mismatch! This file contains account '{parsedAccountNumber.MaskedNumber}' " +
                            $"but you're importing into '{account.Name}' ({account.AccountNumber.MaskedNumber}). " +
                            $"Please select the correct account or verify this is the right file.")
                    ],
                    Duration: stopwatch.Elapsed,
                    BatchId: null);
            }
        }
        else
        {
            // No account number in file (CSV). Import proceeds silently — the user explicitly
            // chose this account from the UI, so there's no ambiguity about intent.
            _logger.LogDebug("No account number in file — import proceeds silently with selected account '{AccountName}'", account.Name);
        }
        // ---- END VALIDATION ----

        _logger.LogDebug("Executing import: File={FileName}, Account={AccountId}, AutoCategorize={AutoCategorize}, DetectDuplicates={DetectDuplicates}",
            fileName, accountId, options.AutoCategorize, options.DetectDuplicates);

        // Filter to selected rows if specified
        IEnumerable<ParsedTransaction> transactionsToImport = parsedTransactions;
        // A null or empty selection imports every parsed row, not none.
        if (selectedRows is { Count: > 0 })
        {
            var selectedSet = selectedRows.ToHashSet();
            // The filter is lazy and is applied as the loop below enumerates, using a HashSet for
            // constant-time row checks.
            transactionsToImport = parsedTransactions.Where(p => selectedSet.Contains(p.RowNumber));
        }

        var importedIds = new List<Guid>();
        var errors = new List<ImportErrorDto>();
        var skipped = 0;
        var payeesMatched = 0;

        foreach (var parsed in transactionsToImport)
        {
            // Rows must be valid and carry both a date and an amount. Anything else becomes a
            // Validation error, which later makes Success false.
            if (!parsed.IsValid || parsed.Date is null || parsed.Amount is null)
            {
                errors.Add(ImportErrorDto.ForRow(
                    parsed.RowNumber,
                    "Validation",
                    parsed.ErrorMessage ?? "Invalid transaction data"));
                continue;
            }

            // Resolve payee - store identified name in PayeeOriginalName AND link to PayeeMaster
            PayeeId? payeeId = null;
            string? payeeOriginalName = parsed.Payee; // Keep the identified payee/description
            PayeeMaster? matchedPayeeMaster = null;

            // Look up PayeeMaster via patterns (this is tracking/linking for reporting, NOT for overriding the payee name)
            if (!string.IsNullOrWhiteSpace(parsed.Payee))
            {
                // Unlike the preview's in-memory four-step lookup, this asks the repository's
                // FindByPatternAsync for each row. How a payee matches here depends on that
                // method. A match links the row to the PayeeMaster and counts toward
                // payeesMatched.
                matchedPayeeMaster = await _payeeMasterRepository.FindByPatternAsync(
                    PayeeMaster.NormalizeName(parsed.Payee), cancellationToken);

                if (matchedPayeeMaster is not null)
                {
                    payeeId = matchedPayeeMaster.Id;
                    payeesMatched++;
                }
            }

            // ========================================
            // APPLY PAYEEMASTER CATEGORY
            // Respect user's "Auto-Categorize" toggle in the import dialog.
            // ========================================
            CategoryId? categoryId = null;
            // A PayeeMaster's default category is applied here only when AutoCategorize is on.
            if (options.AutoCategorize && matchedPayeeMaster?.DefaultCategoryId is not null)
            {
                // Look up the category LIVE by ID (not cached - category might have been deleted/renamed)
                var category = await _categoryRepository.GetByIdAsync(
                    matchedPayeeMaster.DefaultCategoryId,
                    cancellationToken);

                // A missing category leaves categoryId null instead of pointing at a stale id.
                if (category is not null)
                {
                    categoryId = category.Id;
                    _logger.LogDebug(
                        "  → Applied PayeeMaster category '{CategoryName}' to transaction",
                        category.GetFullPath());
                }
                else
                {
                    _logger.LogWarning(
                        "  → PayeeMaster '{PayeeName}' has CategoryId but category not found! CategoryId: {CategoryId}",
                        matchedPayeeMaster.Name, matchedPayeeMaster.DefaultCategoryId);
                }
            }

            // Apply the category chosen by the user in the preview
            if (categoryOverrides is not null &&
                categoryOverrides.TryGetValue(parsed.RowNumber, out var categoryOverride) &&
                categoryOverride.CategoryId is not null)
            {
                // An override with a CategoryId replaces any PayeeMaster category. An override
                // whose CategoryId is null leaves the earlier result in place, so it cannot clear
                // a category.
                categoryId = new CategoryId(categoryOverride.CategoryId.Value);
                _logger.LogDebug(
                    "  → Applied category override: {CategoryId}",
                    categoryOverride.CategoryId.Value);
            }

            // ========================================
            // DUPLICATE RE-CHECK BEFORE INSERT
            // ========================================
            Transaction? existingTransaction = null;

            // This is the first of two duplicate checks at insert time. It is an exact repository
            // query on account, date, flipped amount and raw payee.
            if (options.DetectDuplicates && parsed.Date.HasValue && parsed.Amount.HasValue)
            {
                var checkAmount = ApplySignFlip(parsed.Amount.Value, options.FlipSigns);

                // Check for an existing matching transaction
                existingTransaction = await _transactionRepository.FindDuplicateAsync(
                    parsedAccountId,
                    parsed.Date.Value,
                    checkAmount,
                    parsed.Payee,
                    cancellationToken);

                if (existingTransaction is not null)
                {
                    _logger.LogDebug(
                        "  → DUPLICATE FOUND AT INSERT TIME: Id={Id}, Date={Date}, Amount={Amount}, Payee='{Payee}'",
                        existingTransaction.Id.Value, existingTransaction.Date,
                        existingTransaction.Amount.Amount, parsed.Payee);
                }
            }

            if (existingTransaction is not null)
            {
                // A duplicate is never inserted; the row counts as skipped.
                skipped++;
                _logger.LogDebug("  → SKIPPED: duplicate");
                continue;
            }

            // Check for category reassignment via PayeeMaster learning
            if (options.DetectDuplicates && categoryId == null && parsed.Payee != null)
            {
                // This block is reached even with AutoCategorize off, so enabling DetectDuplicates
                // alone lets a PayeeMaster supply its default category.
                var payeeMaster = matchedPayeeMaster;

                // Because categoryId must still be null here, this only applies when the
                // AutoCategorize path gave nothing, typically with AutoCategorize off. Unlike that
                // path, the stored id is used without loading the category.
                if (payeeMaster is not null)
                {
                    Guid? reassignedCategoryId = null;

                    // First check PayeeMaster.DefaultCategoryId (stored on PayeeMaster)
                    if (payeeMaster.DefaultCategoryId is not null)
                    {
                        reassignedCategoryId = payeeMaster.DefaultCategoryId.Value;
                    }

                    // If we found a category reassignment, apply it
                    if (reassignedCategoryId is not null)
                    {
                        categoryId = new CategoryId(reassignedCategoryId.Value);
                        _logger.LogDebug(
                            "  → CATEGORY REASSIGNED via PayeeMaster '{PayeeName}' to Category Id={CategoryId}",
                            payeeMaster.Name, reassignedCategoryId.Value);
                    }
                }
            }

            // Determine the correct transaction type and sign
            decimal flippedAmount;
            // Set in the else branch below to Payment, Deposit or Transfer, depending on isExpense
            // and whether the row is a transfer.
            TransactionCode gnuCashTransType;

            // No payee pattern carries a "respect file amount as-is" flag, so the sign is always
            // decided below.
            var shouldRespectFileAmount = false;

            // Determine transaction type: Payment (expense) vs Deposit (income)
            // Priority: 1) File TransactionType, 2) Amount sign
            bool isExpense;

            // The transaction type is decided in this order: PAYMENT or DEPOSIT from the file,
            // then the sign of the amount. Other file types such as DEBIT fall through to the
            // amount sign.
            if (!string.IsNullOrWhiteSpace(parsed.TransactionType) &&
                (parsed.TransactionType.Equals("PAYMENT", StringComparison.OrdinalIgnoreCase) ||
                 parsed.TransactionType.Equals("DEPOSIT", StringComparison.OrdinalIgnoreCase)))
            {
                // PRIORITY 1: File TransactionType
                isExpense = parsed.TransactionType.Equals("PAYMENT", StringComparison.OrdinalIgnoreCase);

                // A file type of PAYMENT makes the row an expense whatever the file's sign. For
                // example, a PAYMENT read as +12.00 is stored as -12.00.
                _logger.LogDebug(
                    "  → TRANSACTION TYPE: {Type} (from file)",
                    isExpense ? "EXPENSE/DEBIT" : "INCOME/CREDIT");
            }
            else
            {
                // PRIORITY 2: Use amount sign (file is source of truth)
                isExpense = ApplySignFlip(parsed.Amount ?? 0m, options.FlipSigns) < 0;

                // Without a usable file type, the sign of the flipped amount decides. For example,
                // -30.00 with FlipSigns on becomes 30.00 and is treated as income. A zero amount
                // counts as income.
                _logger.LogDebug(
                    "  → TRANSACTION TYPE: {Type} (from amount sign: {Amount})",
                    isExpense ? "EXPENSE/DEBIT" : "INCOME/CREDIT", parsed.Amount);
            }

            // Check if this is a transfer transaction
            var isTransferTransaction = parsed.IsTransfer && !string.IsNullOrWhiteSpace(parsed.TransferAccountName);

            if (shouldRespectFileAmount)
            {
                // Pattern explicitly says "respect file amount as-is" - trust the CSV/file amount sign
                flippedAmount = ApplySignFlip(parsed.Amount ?? 0m, options.FlipSigns);
                gnuCashTransType = isTransferTransaction
                    ? TransactionCode.Transfer
                    : (flippedAmount >= 0 ? TransactionCode.Deposit : TransactionCode.Payment);
                _logger.LogInformation(
                    "  → RESPECTING FILE AMOUNT AS-IS (OverrideAmountSign=true): Amount = {Amount} (from file/CSV), Type = {Type}",
                    flippedAmount,
                    isTransferTransaction ? "Transfer" :
                    (flippedAmount >= 0 ? "Deposit/Income" : "Payment/Expense"));
            }
            else
            {
                // Normal sign-based determination
                flippedAmount = isExpense
                    ? -Math.Abs(ApplySignFlip(parsed.Amount ?? 0m, options.FlipSigns))  // Negative for expenses
                    : Math.Abs(ApplySignFlip(parsed.Amount ?? 0m, options.FlipSigns));   // Positive for income

                // Expense = negative amount = Payment (money leaving), income = positive amount = Deposit
                gnuCashTransType = isTransferTransaction
                    ? TransactionCode.Transfer
                    : isExpense
                        ? TransactionCode.Payment
                        : TransactionCode.Deposit;

                // FlippedAmount takes its magnitude from the file and its sign from isExpense
                // alone. A DEPOSIT row read as -50.00 is stored as 50.00, and a row without a type
                // read as 20.00 with FlipSigns on becomes -20.00.
                var signLabel = flippedAmount >= 0 ? "Income/Deposit" : "Expense/Payment";

                _logger.LogDebug(
                    "  → TYPE={Type}, AMOUNT={Amount} ({Label})",
                    isTransferTransaction ? "Transfer" :
                    (gnuCashTransType == TransactionCode.Deposit ? "Deposit" : "Payment"),
                    flippedAmount,
                    signLabel);
            }

            // Clean the payee name (remove POS/SIG card noise such as "SIG 5/13 VISA #4418")
            var cleanPayee = parsed.Payee != null ? PayeeNoisePatterns.StripBankNoise(parsed.Payee) : null;
            // finalAmount is the flipped file amount with its sign unchanged. It is used for the
            // log, while flippedAmount is what gets stored and what the fuzzy search compares.
            var finalAmount = ApplySignFlip(parsed.Amount!.Value, options.FlipSigns);

            // The log shows the raw and cleaned payee. The stored original name stays raw, while
            // the display name uses the cleaned form.
            _logger.LogDebug(
                "  Creating transaction for row {Row}: Payee='{Payee}' → '{CleanPayee}', Amount={Amount}, Account={Account}",
                parsed.RowNumber, parsed.Payee, cleanPayee, finalAmount, account.Name);

            // ========================================
            // FUZZY DUPLICATE CHECK
            // Check for EXISTING transactions with the same payee and amount close in date
            // ========================================
            if (options.DetectDuplicates && parsed.Date.HasValue && parsed.Amount.HasValue)
            {
                // The second check reloads all of the account's transactions for every row that
                // reaches it. It compares against the computed stored amount, not the raw file
                // amount.
                _logger.LogDebug(
                    "  Searching for existing transaction: Account={Acct}, Date={Date}, Amount={Amount}, Payee='{Payee}'",
                    parsedAccountId.Value, parsed.Date.Value, finalAmount, parsed.Payee ?? cleanPayee);

                // Get ALL transactions for this account (including from other imports)
                var existingTransactions = await _transactionRepository.GetByAccountAsync(
                    parsedAccountId, false, cancellationToken);

                _logger.LogDebug(
                    "  Found {Count} total transactions for account {AccountId}",
                    existingTransactions.Count, parsedAccountId.Value);

                // Find transactions with:
                // 1. Same payee (by PayeeMaster ID, PayeeOriginalName, or exact name match - case insensitive)
                // 2. Same amount as will be stored (sign included, so a refund is not a repeat of its payment)
                // 3. Within 6 days (under a week, so a weekly payment is not a repeat of last week's)
                var normalizedSearchPayee = parsed.Payee?.ToLowerInvariant() ?? "";

                // A match needs the same payee (by PayeeMaster id, original name or payee name,
                // ignoring case), the same stored amount, and a date within 6 days either side,
                // inclusive. For example, -40.00 on the 1st matches -40.00 anywhere from 6 days
                // before to 6 days after, but not 40.00 or the -40.00 a week later.
                var matches = existingTransactions.Where(t =>
                    (
                        // Match by PayeeMasterId (best)
                        (payeeId != null && t.PayeeId == payeeId) ||
                        // Match by PayeeOriginalName (normalized, case-insensitive)
                        (normalizedSearchPayee != "" && t.PayeeOriginalName?.ToLowerInvariant() == normalizedSearchPayee) ||
                        // Match by exact payee name (case-insensitive)
                        (normalizedSearchPayee != "" && t.PayeeDisplayName?.ToLowerInvariant() == normalizedSearchPayee)
                    ) &&
                    // Match the amount this row would be stored with
                    t.Amount.Amount == flippedAmount &&
                    // Match within 6-day window (broader to catch offset posting dates)
                    t.Date >= parsed.Date.Value.AddDays(-6) &&
                    t.Date <= parsed.Date.Value.AddDays(6))
                    .ToList();

                // Only the first match is used. Which one that is follows the repository's
                // ordering.
                _logger.LogDebug(
                    "  Pattern match search: payee='{Payee}', amount={Amount}, found {Count} matches",
                    normalizedSearchPayee, finalAmount, matches.Count);

                if (matches.Count > 0)
                {
                    existingTransaction = matches.First(); // Use the first match
                    _logger.LogDebug(
                        "  → FOUND EXISTING: Id={Id}, Date={Date}, Amount={Amount}, Payee='{Payee}'",
                        existingTransaction.Id.Value, existingTransaction.Date,
                        existingTransaction.Amount.Amount, parsed.Payee ?? cleanPayee);
                }
            }

            if (existingTransaction is not null)
            {
                // This is a duplicate - don't insert
                skipped++;
                _logger.LogDebug(
                    "  → Existing transaction found. Skipping insert.");
                continue;
            }

            // No existing transaction found - check if we should INSERT
            // Skip if no category and either:
            // 1. AutoCategorize is ON but no category came through, or
            // 2. CreateUncategorizedTransactions is OFF
            if (categoryId is null && (options.AutoCategorize || !options.CreateUncategorizedTransactions))
            {
                // For example, with AutoCategorize on and no category found, the row is skipped
                // even if CreateUncategorizedTransactions is on. With AutoCategorize off and
                // CreateUncategorizedTransactions on, it is inserted uncategorized. These rows
                // count as skipped, not as errors.
                skipped++;
                _logger.LogDebug(
                    "  → SKIPPING: No category assigned (AutoCategorize={AutoCat}, CreateUncategorizedTransactions={CreateUncat}). Transaction will not be created.",
                    options.AutoCategorize, options.CreateUncategorizedTransactions);
            }
            else
            {
                // Transfers take one of two paths: a balanced pair when a different destination
                // account is found by name, otherwise a single transfer-coded row. Other rows
                // become ordinary imported transactions.
                _logger.LogDebug(
                    "  → INSERTING new transaction: Category={Category}",
                    categoryId?.Value.ToString() ?? "none");

                Transaction transaction;
                if (isTransferTransaction)
                {
                    // Find the destination account by name
                    var transferAccounts = await _accountRepository.GetAllAsync(cancellationToken);
                    // All accounts are loaded for each transfer row, and the destination is the
                    // first whose name equals TransferAccountName, ignoring case.
                    Account? transferToAccount = null;

                    if (!string.IsNullOrWhiteSpace(parsed.TransferAccountName))
                    {
                        transferToAccount = transferAccounts.FirstOrDefault(a =>
                            string.Equals(a.Name, parsed.TransferAccountName,
                                StringComparison.OrdinalIgnoreCase));

                        if (transferToAccount is null)
                        {
                            errors.Add(ImportErrorDto.ForRow(
                                parsed.RowNumber,
                                "Transfer",
                                $"Transfer destination account not found: {parsed.TransferAccountName}"));
                            // An unknown destination turns the row into a Transfer error rather
                            // than a skip, so the result's Success becomes false.
                            continue;
                        }
                    }

                    // A destination equal to the importing account falls through to the single-row
                    // path, so no pair is created against the same account.
                    if (transferToAccount is not null && transferToAccount.Id != account.Id)
                    {
                        // Both sides are created as a balanced pair; money leaves the account on
                        // the negative side.
                        var transferAmount = Money.Create(Math.Abs(flippedAmount), account.Currency);
                        // The sign picks the direction. At -100.00, this account is the source and
                        // the destination receives 100.00. At +100.00, the destination is the
                        // source and this account receives. Both sides carry the absolute amount
                        // in the importing account's currency.
                        var (from, to) = flippedAmount < 0
                            ? Transaction.CreateTransfer(parsedAccountId, transferToAccount.Id, parsed.Date.Value, transferAmount, account.Name, transferToAccount.Name, parsed.Memo)
                            : Transaction.CreateTransfer(transferToAccount.Id, parsedAccountId, parsed.Date.Value, transferAmount, transferToAccount.Name, account.Name, parsed.Memo);
                        // The side belonging to the importing account becomes transaction, which
                        // gets the import id and any category below. The other side is added here
                        // as it came from CreateTransfer, and its id is not listed in importedIds.
                        transaction = flippedAmount < 0 ? from : to;
                        await _transactionRepository.AddAsync(flippedAmount < 0 ? to : from, cancellationToken);
                        transaction.SetImportId(parsed.ImportId ?? GenerateImportId(parsed), parser.ParserName);
                    }
                    else
                    {
                        // No other account to pair with: a single transfer-coded row
                        transaction = Transaction.CreateFromImport(
                            accountId: parsedAccountId,
                            date: parsed.Date.Value,
                            amount: Money.Create(flippedAmount, account.Currency),
                            originalPayeeName: parsed.Payee ?? string.Empty,
                            displayPayeeName: cleanPayee ?? parsed.Payee ?? string.Empty,
                            importId: parsed.ImportId ?? GenerateImportId(parsed),
                            importSource: parser.ParserName,
                            code: gnuCashTransType,
                            memo: parsed.Memo);
                    }
                }
                else
                {
                    // Unlike the transfer paths, this keeps payeeOriginalName and links a matched
                    // PayeeMaster, keeping the display name chosen at creation.
                    transaction = Transaction.CreateFromImport(
                        accountId: parsedAccountId, // Use account from UI, not from file
                        date: parsed.Date.Value,
                        amount: Money.Create(flippedAmount, account.Currency),
                        originalPayeeName: payeeOriginalName ?? string.Empty,
                        displayPayeeName: cleanPayee ?? payeeOriginalName ?? string.Empty,
                        importId: parsed.ImportId ?? GenerateImportId(parsed),
                        importSource: parser.ParserName,
                        code: gnuCashTransType,
                        memo: parsed.Memo);
                    if (payeeId is not null)
                    {
                        transaction.LinkPayee(payeeId, transaction.PayeeDisplayName);
                    }
                }

                if (categoryId is not null)
                {
                    transaction.Categorize(categoryId);
                }

                // Nothing is persisted until the single SaveChangesAsync after the loop. If that
                // save throws, all the inserts are lost together.
                await _transactionRepository.AddAsync(transaction, cancellationToken);
                // Only the importing account's side is recorded, so ImportedCount counts one per
                // row even for a transfer pair.
                importedIds.Add(transaction.Id.Value);
            }
        }

        // Persist the new and updated transactions
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The duration covers parsing, validation, every per-row query and the final save.
        stopwatch.Stop();

        _logger.LogInformation(
            "=== IMPORT COMPLETE === Results: Imported={Imported}, Skipped={Skipped}, Errors={Errors}, PayeesMatched={PayeesMatched}, Duration={Duration}ms",
            importedIds.Count, skipped, errors.Count, payeesMatched,
            stopwatch.ElapsedMilliseconds);

        // Success depends only on row errors. Skipped rows, duplicates included, do not make an
        // import fail. Each call gets a fresh session id.
        return new ImportResultDto(
            ImportSessionId: Guid.NewGuid(),
            Success: errors.Count == 0,
            ImportedCount: importedIds.Count,
            SkippedCount: skipped,
            ErrorCount: errors.Count,
            ImportedTransactionIds: importedIds.AsReadOnly(),
            Errors: errors,
            Duration: stopwatch.Elapsed);
    }

    public IReadOnlyList<string> GetSupportedExtensions()
    {
        // Extensions are merged across all parsers without repeats, so two parsers sharing ".csv"
        // list it once.
        return _parsers.SelectMany(p => p.SupportedExtensions).Distinct().ToList();
    }

    public IReadOnlyList<ImportFormatDto> GetSupportedFormats()
    {
        // One entry per parser, in registration order, with no merging even if extensions overlap.
        return _parsers.Select(p => new ImportFormatDto(
            p.ParserName,
            p.SupportedExtensions,
            p.Description)).ToList();
    }

    public bool IsSupported(string fileName)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        // Uses the same lowercased extension and CanParse test as GetParser, so this returns true
        // exactly when GetParser would find a parser.
        return _parsers.Any(p => p.CanParse(extension));
    }

    private IFileParser? GetParser(string extension)
    {
        return _parsers.FirstOrDefault(p => p.CanParse(extension));
    }

    /// <summary>
    /// An import id match takes precedence. For example, a row whose bank id was already imported
    /// is found even if its amount or payee now differs. Only without an id, or without a hit, does
    /// it fall back to the date, amount and payee query.
    /// </summary>
    private async Task<Transaction?> FindDuplicateAsync(
        AccountId accountId,
        DateOnly date,
        decimal amount,
        string? payeeName,
        string? importId,
        CancellationToken cancellationToken)
    {
        // First, check by import ID
        if (!string.IsNullOrEmpty(importId))
        {
            var existing = await _transactionRepository.FindByImportIdAsync(accountId, importId, cancellationToken);
            if (existing is not null)
                return existing;
        }

        // Fallback: check by date, amount, and payee
        return await _transactionRepository.FindDuplicateAsync(
            accountId, date, amount, payeeName, cancellationToken);
    }

    private static string GenerateImportId(ParsedTransaction parsed)
    {
        // The id joins the date as yyyyMMdd, the absolute amount with two decimals and the row
        // number. For example, -12.5 on row 7 ends in "-12.50-7". The sign is dropped, so only the
        // row number separates a charge from its refund on the same day. Reordered rows produce
        // different ids. The prefix is fixed whatever parser produced the row, and the formatting
        // follows the current culture.
        return $"CSV-{parsed.Date:yyyyMMdd}-{Math.Abs(parsed.Amount ?? 0):F2}-{parsed.RowNumber}";
    }

    private static TransactionCode? DetermineTransactionCode(ParsedTransaction parsed)
    {
        // Check for check number first
        if (!string.IsNullOrEmpty(parsed.CheckNumber))
            return TransactionCode.Check;

        // Check parsed transaction type
        if (!string.IsNullOrEmpty(parsed.TransactionType))
        {
            // A check number wins over any type. Otherwise the type is matched after invariant
            // uppercasing, so "xfer" maps to Transfer, several short and long spellings share a
            // code, and any unlisted type returns null.
            return parsed.TransactionType.ToUpperInvariant() switch
            {
                "DEBIT" => TransactionCode.Debit,
                "CREDIT" => TransactionCode.Credit,
                "CHECK" => TransactionCode.Check,
                "XFER" or "TRANSFER" => TransactionCode.Transfer,
                "ATM" => TransactionCode.ATM,
                "POS" => TransactionCode.POS,
                "FEE" => TransactionCode.Fee,
                "PAYMENT" => TransactionCode.Payment,
                "DEP" or "DEPOSIT" => TransactionCode.Deposit,
                "DIRECTDEP" => TransactionCode.DirectDeposit,
                "INTEREST" or "INT" => TransactionCode.Interest,
                "DIVIDEND" or "DIV" => TransactionCode.Dividend,
                "SRVCHG" => TransactionCode.ServiceCharge,
                "CASH" => TransactionCode.Cash,
                "OTHER" => TransactionCode.Other,
                _ => null
            };
        }

        return null;
    }

    private static decimal ApplySignFlip(decimal amount, bool flipSigns)
    {
        // The flip is a plain negation, so applying it twice restores the original amount and zero
        // stays zero.
        return flipSigns ? -amount : amount;
    }

    /// <summary>
    /// Find existing category or create a new one.
    /// Handles hierarchical categories (parent/child).
    /// </summary>
    private async Task<Category?> FindOrCreateCategoryAsync(
        string categoryName,
        string? parentCategoryName,
        CancellationToken cancellationToken)
    {
        // First, try to find existing category by path
        var existingCategory = await _categoryRepository.GetByPathAsync(categoryName, cancellationToken);
        // The name is first looked up as a full path, so "Food:Dining" can hit an existing child
        // before anything is created.
        if (existingCategory is not null)
        {
            return existingCategory;
        }

        // If not found and we have a parent, try to find parent and create child
        Category? parentCategory = null;
        // A missing parent is not created. The new category then becomes a root with the given
        // name.
        if (!string.IsNullOrEmpty(parentCategoryName))
        {
            parentCategory = await _categoryRepository.GetByPathAsync(parentCategoryName, cancellationToken);
        }

        // Determine category type (default to expense)
        var categoryType = DetermineCategoryType(categoryName);

        // Create new category
        try
        {
            // The category type is guessed from the name, and usage is always Either.
            Category newCategory;

            if (parentCategory is not null)
            {
                newCategory = Category.CreateChild(
                    name: categoryName,
                    parentId: parentCategory.Id,
                    type: categoryType,
                    usageType: CategoryUsageType.Either);
            }
            else
            {
                newCategory = Category.CreateRoot(
                    name: categoryName,
                    type: categoryType,
                    usageType: CategoryUsageType.Either);
            }

            // The category is added to the repository but not saved here. It is persisted only if
            // a later unit-of-work save runs.
            await _categoryRepository.AddAsync(newCategory, cancellationToken);

            _logger.LogInformation("Created new category '{CategoryName}' (type: {Type}, parent: {Parent})",
                categoryName, categoryType, parentCategoryName ?? "none");

            return newCategory;
        }
        catch (Exception ex)
        {
            // Any failure during creation or add is logged and turned into null. Callers must
            // treat null as "no category" rather than expect an exception.
            _logger.LogWarning(ex, "Failed to create category '{CategoryName}'", categoryName);
            return null;
        }
    }

    /// <summary>
    /// Determine category type from name heuristics.
    /// </summary>
    private static CategoryType DetermineCategoryType(string categoryName)
    {
        // Matching is by lowercase substring. "Dividend Reinvestment" counts as Income, while
        // "Interest Paid" stays Expense because only the phrase "interest earned" is recognized.
        // Every unmatched name, including an empty one, is Expense.
        var lowerName = categoryName.ToLowerInvariant();

        // Income categories
        if (lowerName.Contains("income") ||
            lowerName.Contains("salary") ||
            lowerName.Contains("revenue") ||
            lowerName.Contains("interest earned") ||
            lowerName.Contains("dividend"))
        {
            return CategoryType.Income;
        }

        // Default to expense
        return CategoryType.Expense;
    }

    /// <summary>
    /// Payee master match confidence (iBank-style rule matching).
    /// </summary>
    private static readonly decimal PayeeMasterConfidence = 0.95m;
}
