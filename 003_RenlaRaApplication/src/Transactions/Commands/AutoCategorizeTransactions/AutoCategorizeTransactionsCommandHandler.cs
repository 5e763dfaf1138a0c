/*
 * Handles a MediatR command that asks an AI service to suggest categories for a batch of
 * uncategorized transactions, then applies, stores or reports each suggestion. Handle loads each
 * requested transaction and its account and builds a context record for each usable one. It sends
 * all contexts in one batch call and passes each returned suggestion, with its transaction, to
 * ProcessSuggestionAsync. That method sends transfer suggestions to
 * ProcessTransferSuggestionAsync, which pairs two transactions of opposite amount, and
 * new-category suggestions to ProcessNewCategorySuggestionAsync, which may create categories.
 * Every outcome, skips and errors included, becomes one result row, and changes are saved once at
 * the end before the change tracker is cleared.
 */
using MediatR;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.Common.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.AutoCategorizeTransactions;

/// <summary>
/// Handler for batch auto-categorization of transactions using AI.
/// </summary>
public class AutoCategorizeTransactionsCommandHandler
    : IRequestHandler<AutoCategorizeTransactionsCommand, AutoCategorizationResultDto>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// May hold null because the constructor takes the service as an optional argument; Handle
    /// checks for null before any AI call.
    /// </summary>
    private readonly IAICategorizationService _aiCategorizationService;
    /// <summary>
    /// Read only for AllowAIToCreateCategories, which decides whether a suggested category that
    /// does not exist yet may be created automatically.
    /// </summary>
    private readonly IChatAISettingsProvider _dbSettingsProvider;
    /// <summary>
    /// Supplies AutoAcceptThreshold, the default cutoff for applying a category without review, and
    /// MinConfidenceThreshold, the floor below which a suggestion is not stored on the transaction
    /// at all.
    /// </summary>
    private readonly AISettings _aiSettings;
    private readonly ILogger<AutoCategorizeTransactionsCommandHandler> _logger;

    public AutoCategorizeTransactionsCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        IChatAISettingsProvider dbSettingsProvider,
        ILogger<AutoCategorizeTransactionsCommandHandler> logger,
        IAICategorizationService? aiCategorizationService = null,
        IOptions<AISettings>? aiSettings = null)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _dbSettingsProvider = dbSettingsProvider;
        _logger = logger;
        _aiCategorizationService = aiCategorizationService!;
        // With no options registered, a default AISettings instance supplies both thresholds.
        _aiSettings = aiSettings?.Value ?? new AISettings();
    }

    public async Task<AutoCategorizationResultDto> Handle(
        AutoCategorizeTransactionsCommand command,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("[AutoCategorize] === BATCH AUTO-CATEGORIZATION START ===");
        _logger.LogInformation("[AutoCategorize] TransactionIds: {Count}, ApplyHighConfidence: {Apply}",
            command.TransactionIds.Count, command.ApplyHighConfidence);

        // Check if AI service is available
        if (_aiCategorizationService == null)
        {
            // On this path no transaction is loaded or saved; TotalProcessed is 0 while Failed
            // equals the number of requested ids, each with its own error row.
            _logger.LogError("[AutoCategorize] CRITICAL: AI categorization service is NULL!");
            return new AutoCategorizationResultDto
            {
                TotalProcessed = 0,
                SuggestionsGenerated = 0,
                AutoApplied = 0,
                Failed = command.TransactionIds.Count,
                Results = command.TransactionIds.Select(id => new TransactionCategorizationResultDto
                {
                    TransactionId = id,
                    HasSuggestion = false,
                    WasApplied = false,
                    Error = "AI categorization service is not available"
                }).ToList()
            };
        }

        _logger.LogDebug("[AutoCategorize] AI service is available");

        // A threshold on the command overrides the configured one. It is compared with suggestion
        // confidence on the same scale, so with 0.85 a suggestion at 0.9 can auto-apply but one at
        // 0.8 cannot; the P0 log format prints it as a percentage.
        var threshold = command.ConfidenceThreshold ?? _aiSettings.AutoAcceptThreshold;
        var results = new List<TransactionCategorizationResultDto>();
        // Keeps each transaction paired with its context, so the suggestion at position i of the
        // batch answer can be matched back to the transaction it belongs to.
        var contexts = new List<(Transaction Transaction, CategorizationContextDto Context)>();

        _logger.LogInformation("[AutoCategorize] Processing {Count} transactions with threshold {Threshold:P0}",
            command.TransactionIds.Count, threshold);

        // Load transactions and build contexts
        foreach (var transactionId in command.TransactionIds)
        {
            // The cancellation check sits outside the try block, so cancellation is not turned
            // into an error row; it leaves Handle before SaveChangesAsync runs.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var transactionIdVo = TransactionId.From(transactionId);
                var transaction = await _transactionRepository.GetByIdAsync(transactionIdVo, cancellationToken);

                // Missing, already categorized and account-less transactions get a row with Error
                // set, so they are counted in the Failed total at the end.
                if (transaction == null)
                {
                    results.Add(new TransactionCategorizationResultDto
                    {
                        TransactionId = transactionId,
                        HasSuggestion = false,
                        WasApplied = false,
                        Error = "Transaction not found"
                    });
                    continue;
                }

                // Skip if already categorized
                if (transaction.CategoryId != null)
                {
                    results.Add(new TransactionCategorizationResultDto
                    {
                        TransactionId = transactionId,
                        HasSuggestion = false,
                        WasApplied = false,
                        Error = "Transaction is already categorized"
                    });
                    continue;
                }

                // Get account info for context
                var account = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                if (account == null)
                {
                    results.Add(new TransactionCategorizationResultDto
                    {
                        TransactionId = transactionId,
                        HasSuggestion = false,
                        WasApplied = false,
                        Error = "Account not found"
                    });
                    continue;
                }

                // Only payee names, amount, date, memo and account data are sent to the AI; the
                // account type goes as its enum name.
                var context = new CategorizationContextDto
                {
                    PayeeName = transaction.PayeeDisplayName,
                    OriginalPayeeName = transaction.PayeeOriginalName,
                    Amount = transaction.Amount.Amount,
                    Date = transaction.Date,
                    Memo = transaction.Memo,
                    AccountType = account.AccountType.ToString(),
                    AccountId = account.Id.Value
                };

                contexts.Add((transaction, context));
            }
            catch (Exception ex)
            {
                // An exception for one id becomes an error row and the loop moves on to the next
                // id.
                _logger.LogError(ex, "Error loading transaction {TransactionId}", transactionId);
                results.Add(new TransactionCategorizationResultDto
                {
                    TransactionId = transactionId,
                    HasSuggestion = false,
                    WasApplied = false,
                    Error = $"Error loading transaction: {ex.Message}"
                });
            }
        }

        // Process batch with AI
        if (contexts.Count > 0)
        {
            // The list keeps the order of contexts, and the suggestions are read back by the same
            // index.
            var contextList = contexts.Select(c => c.Context).ToList();

            // Create progress adapter
            IProgress<(int Current, int Total, string Name, string Status)>? progressAdapter = null;
            if (command.Progress != null)
            {
                // Converts the service's tuple progress into AiCategorizationProgress for the
                // caller. Progress<T> runs the callback on the synchronization context captured
                // when it is created, if there is one.
                progressAdapter = new Progress<(int Current, int Total, string Name, string Status)>(p =>
                    command.Progress.Report(new AiCategorizationProgress(p.Current, p.Total, p.Name, p.Status)));
            }

            // One batched request covers all usable transactions instead of one call per
            // transaction.
            var suggestions = await _aiCategorizationService.GetBatchSuggestionsAsync(
                contextList,
                useFastProvidersOnly: false, // Every provider, cloud included
                progress: progressAdapter,
                ct: cancellationToken);

            // Apply suggestions to transactions
            for (var i = 0; i < contexts.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var (transaction, _) = contexts[i];
                // Indexing assumes the service returns exactly one suggestion per context, in the
                // same order as contextList.
                var suggestion = suggestions[i];

                try
                {
                    var result = await ProcessSuggestionAsync(
                        transaction,
                        suggestion,
                        command.ApplyHighConfidence,
                        threshold,
                        cancellationToken);

                    // Rows from the loading loop come first, so Results is not in the order of
                    // command.TransactionIds.
                    results.Add(result);
                }
                catch (Exception ex)
                {
                    // A failure while applying still reports what the AI suggested, so this row
                    // has Error set and may also have HasSuggestion true.
                    _logger.LogError(ex, "Error processing suggestion for transaction {TransactionId}",
                        transaction.Id.Value);
                    results.Add(new TransactionCategorizationResultDto
                    {
                        TransactionId = transaction.Id.Value,
                        HasSuggestion = suggestion.SuggestedCategoryId != null,
                        WasApplied = false,
                        SuggestedCategoryId = suggestion.SuggestedCategoryId,
                        SuggestedCategoryName = suggestion.SuggestedCategoryFullPath,
                        Confidence = suggestion.Confidence,
                        ProviderName = suggestion.ProviderName,
                        Error = $"Error applying suggestion: {ex.Message}"
                    });
                }
            }
        }

        // Save all changes
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Clear change tracker to free memory after large batch operations
        _unitOfWork.ClearChangeTracker();

        // The tallies come from the rows, not from the input. TotalProcessed counts every
        // requested id, skipped ones included. A row can count both as a suggestion and as failed,
        // as the catch above shows.
        var applied = results.Count(r => r.WasApplied);
        var suggestionsGenerated = results.Count(r => r.HasSuggestion);
        var failed = results.Count(r => r.Error != null);

        _logger.LogInformation(
            "Auto-categorization complete: {Processed} processed, {Suggestions} suggestions, {Applied} applied, {Failed} failed",
            command.TransactionIds.Count, suggestionsGenerated, applied, failed);

        return new AutoCategorizationResultDto
        {
            TotalProcessed = command.TransactionIds.Count,
            SuggestionsGenerated = suggestionsGenerated,
            AutoApplied = applied,
            Failed = failed,
            Results = results
        };
    }

    /// <summary>
    /// Decides what to do with one suggestion in a fixed order: a transfer with an account name
    /// first, then a new-category name without an id, then a plain category id. Only the
    /// category-id path and the new-category path use the threshold and the ApplyHighConfidence
    /// flag.
    /// </summary>
    private async Task<TransactionCategorizationResultDto> ProcessSuggestionAsync(
        Transaction transaction,
        CategorizationSuggestionDto suggestion,
        bool applyHighConfidence,
        decimal threshold,
        CancellationToken cancellationToken)
    {
        // Check for transfer suggestions
        if (suggestion.IsTransferSuggestion && !string.IsNullOrWhiteSpace(suggestion.TransferAccountName))
        {
            // The transfer path ignores the threshold and applyHighConfidence; a transfer flag
            // without an account name falls through to the category checks below.
            return await ProcessTransferSuggestionAsync(transaction, suggestion, cancellationToken);
        }

        // Normal category suggestions
        if (suggestion.IsNewCategorySuggestion && !string.IsNullOrWhiteSpace(suggestion.SuggestedCategoryName) && suggestion.SuggestedCategoryId == null)
        {
            // Below the auto-apply threshold or with auto-apply off, no category is created and the
            // name is stored for user review
            return await ProcessNewCategorySuggestionAsync(
                transaction, suggestion, applyHighConfidence && suggestion.Confidence >= threshold, cancellationToken);
        }

        // With no category id, and no usable new-category name, nothing is stored and the row only
        // records that there was no suggestion.
        if (!suggestion.SuggestedCategoryId.HasValue)
        {
            return new TransactionCategorizationResultDto
            {
                TransactionId = transaction.Id.Value,
                HasSuggestion = false,
                WasApplied = false
            };
        }

        CategoryId categoryId;
        // For example, with applyHighConfidence true, a threshold of 0.85 and confidence 0.92, the
        // category is applied; the same confidence with applyHighConfidence false goes to the
        // stored-suggestion branch.
        var shouldApply = applyHighConfidence && suggestion.Confidence >= threshold;
        var wasApplied = false;

        if (shouldApply)
        {
            categoryId = CategoryId.From(suggestion.SuggestedCategoryId.Value);

            // Verify category still exists
            if (await _categoryRepository.ExistsAsync(categoryId, cancellationToken))
            {
                // ExistsAsync runs first so a suggested id that does not match a stored category
                // is not written onto the transaction; in that case the row reports WasApplied
                // false.
                transaction.Categorize(categoryId, CategorySource.AI);

                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                wasApplied = true;

                _logger.LogDebug(
                    "Auto-applied category '{Category}' to transaction {TransactionId} (confidence: {Confidence})",
                    suggestion.SuggestedCategoryFullPath, transaction.Id.Value, suggestion.Confidence);
            }
            else
            {
                _logger.LogWarning(
                    "Category {CategoryId} not found, cannot apply suggestion",
                    suggestion.SuggestedCategoryId.Value);
            }
        }
        else if (suggestion.Confidence >= _aiSettings.MinConfidenceThreshold)
        {
            // Store as suggestion (pending user approval)
            categoryId = CategoryId.From(suggestion.SuggestedCategoryId.Value);

            if (await _categoryRepository.ExistsAsync(categoryId, cancellationToken))
            {
                // Reached when the suggestion is below the auto-apply cutoff, or auto-apply is
                // off, but at or above MinConfidenceThreshold; the category is kept as pending
                // rather than assigned.
                transaction.SetAiSuggestion(
                    categoryId,
                    suggestion.Confidence,
                    suggestion.ProviderName);

                await _transactionRepository.UpdateAsync(transaction, cancellationToken);

                _logger.LogDebug(
                    "Set AI suggestion '{Category}' for transaction {TransactionId} (confidence: {Confidence})",
                    suggestion.SuggestedCategoryFullPath, transaction.Id.Value, suggestion.Confidence);
            }
            else
            {
                _logger.LogWarning(
                    "Category {CategoryId} not found, cannot set AI suggestion for transaction {TransactionId}",
                    suggestion.SuggestedCategoryId.Value, transaction.Id.Value);
            }
        }

        // Shared by applied, stored-as-pending, missing-category and below-minimum outcomes; all
        // report HasSuggestion true, and only WasApplied tells them apart.
        return new TransactionCategorizationResultDto
        {
            TransactionId = transaction.Id.Value,
            HasSuggestion = true,
            WasApplied = wasApplied,
            SuggestedCategoryId = suggestion.SuggestedCategoryId,
            SuggestedCategoryName = suggestion.SuggestedCategoryFullPath,
            Confidence = suggestion.Confidence,
            ProviderName = suggestion.ProviderName
        };
    }

    /// <summary>
    /// Resolves the suggested account by name and looks there for the other side of the transfer.
    /// Links both transactions only when a match exists and neither is reconciled; otherwise it
    /// returns an unapplied row.
    /// </summary>
    private async Task<TransactionCategorizationResultDto> ProcessTransferSuggestionAsync(
        Transaction transaction,
        CategorizationSuggestionDto suggestion,
        CancellationToken cancellationToken)
    {
        // Find the target account by name
        var matchedAccount = await _accountRepository.GetByNameAsync(suggestion.TransferAccountName!, cancellationToken);

        if (matchedAccount == null)
        {
            _logger.LogDebug(
                "AI detected transfer to '{Account}' but account not found",
                suggestion.TransferAccountName);

            return new TransactionCategorizationResultDto
            {
                TransactionId = transaction.Id.Value,
                HasSuggestion = true,
                WasApplied = false,
                IsTransferSuggestion = true,
                TransferAccountName = suggestion.TransferAccountName,
                Confidence = suggestion.Confidence,
                ProviderName = suggestion.ProviderName
            };
        }

        // Find potential matching transaction in the target account
        var inverseAmount = -transaction.Amount.Amount;
        // The other side must carry the opposite amount, so a -45.00 payment looks for +45.00 in
        // the matched account, dated within 3 days of this transaction.
        var matchingTransaction = await _transactionRepository.FindMatchingTransferAsync(
            matchedAccount.Id,
            inverseAmount,
            transaction.Date,
            dateToleranceDays: 3,
            cancellationToken);

        if (matchingTransaction != null)
        {
            // Skip if either transaction is reconciled - reconciled transactions
            // should not have their status changed via transfer linking
            if (transaction.IsReconciled || matchingTransaction.IsReconciled)
            {
                _logger.LogDebug(
                    "Skipping transfer link — one or both transactions are reconciled: {FromId} ({FromStatus}), {ToId} ({ToStatus})",
                    transaction.Id.Value, transaction.Status,
                    matchingTransaction.Id.Value, matchingTransaction.Status);

                // This outcome reports HasSuggestion false with an Error, so it counts as failed
                // and not as a suggestion.
                return new TransactionCategorizationResultDto
                {
                    TransactionId = transaction.Id.Value,
                    HasSuggestion = false,
                    WasApplied = false,
                    Error = "Cannot link reconciled transactions as transfers"
                };
            }

            // Link the transfers
            transaction.LinkAsTransfer(matchingTransaction.Id);
            // Each transaction is linked to the other's id so the pair points both ways, and both
            // are updated.
            matchingTransaction.LinkAsTransfer(transaction.Id);

            await _transactionRepository.UpdateAsync(transaction, cancellationToken);
            await _transactionRepository.UpdateAsync(matchingTransaction, cancellationToken);

            _logger.LogDebug(
                "AI linked transfer: {FromId} ({FromAmount}) <-> {ToId} ({ToAmount})",
                transaction.Id.Value, transaction.Amount.Amount,
                matchingTransaction.Id.Value, matchingTransaction.Amount.Amount);

            return new TransactionCategorizationResultDto
            {
                TransactionId = transaction.Id.Value,
                HasSuggestion = true,
                WasApplied = true,
                IsTransferSuggestion = true,
                TransferAccountName = matchedAccount.Name,
                TransferPairedTransactionId = matchingTransaction.Id.Value,
                Confidence = suggestion.Confidence,
                ProviderName = suggestion.ProviderName
            };
        }

        // No matching transaction found - just return the suggestion without linking
        _logger.LogDebug(
            "AI detected transfer to '{Account}' but no matching transaction found (inverse: {Amount})",
            matchedAccount.Name, inverseAmount);

        // The account matched but no transaction did, so the row names the account and leaves
        // WasApplied false.
        return new TransactionCategorizationResultDto
        {
            TransactionId = transaction.Id.Value,
            HasSuggestion = true,
            WasApplied = false,
            IsTransferSuggestion = true,
            TransferAccountName = matchedAccount.Name,
            Confidence = suggestion.Confidence,
            ProviderName = suggestion.ProviderName
        };
    }

    /// <summary>
    /// Processes a suggestion for a new category that needs to be created.
    /// </summary>
    private async Task<TransactionCategorizationResultDto> ProcessNewCategorySuggestionAsync(
        Transaction transaction,
        CategorizationSuggestionDto suggestion,
        bool autoApply,
        CancellationToken cancellationToken)
    {
        // Check if we should auto-create categories
        var shouldAutoCreate = autoApply && _dbSettingsProvider.AllowAIToCreateCategories
            && suggestion.Confidence >= _aiSettings.MinConfidenceThreshold;

        // All three conditions must hold: the caller's auto-apply decision, the
        // AllowAIToCreateCategories setting, and confidence at or above MinConfidenceThreshold.
        if (shouldAutoCreate)
        {
            // Create the new category
            var newCategory = await CreateCategoryFromSuggestionAsync(
                suggestion.SuggestedCategoryName!,
                suggestion.SuggestedParentCategoryName,
                transaction.Amount.Amount,
                cancellationToken);

            // A null category means creation failed; control falls through to storing the name as
            // a suggestion instead.
            if (newCategory != null)
            {
                transaction.Categorize(newCategory.Id, CategorySource.AI);
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);

                _logger.LogInformation(
                    "Created and applied NEW category '{Category}' to transaction {TransactionId} (confidence: {Confidence})",
                    newCategory.GetFullPath(), transaction.Id.Value, suggestion.Confidence);

                return new TransactionCategorizationResultDto
                {
                    TransactionId = transaction.Id.Value,
                    HasSuggestion = true,
                    WasApplied = true,
                    SuggestedCategoryId = newCategory.Id.Value,
                    SuggestedCategoryName = newCategory.GetFullPath(),
                    Confidence = suggestion.Confidence,
                    ProviderName = suggestion.ProviderName,
                    IsNewCategorySuggestion = true
                };
            }

            _logger.LogWarning(
                "Failed to create category '{Category}', storing as suggestion for user review",
                suggestion.SuggestedCategoryFullPath);
        }

        // Store as AI suggestion for user review (either auto-create disabled or category creation failed)
        if (suggestion.Confidence >= _aiSettings.MinConfidenceThreshold)
        {
            // Stores the suggested name and parent name rather than an id, because no category
            // exists for them yet; below MinConfidenceThreshold nothing is stored, but the row is
            // still returned.
            transaction.SetAiSuggestionByName(
                suggestion.SuggestedCategoryName!,
                suggestion.SuggestedParentCategoryName,
                suggestion.Confidence,
                suggestion.ProviderName);

            await _transactionRepository.UpdateAsync(transaction, cancellationToken);

            _logger.LogDebug(
                "Set AI suggestion for NEW category '{Category}' on transaction {TransactionId} (confidence: {Confidence})",
                suggestion.SuggestedCategoryFullPath, transaction.Id.Value, suggestion.Confidence);
        }

        // No SuggestedCategoryId is set on this path because no category was created or assigned.
        return new TransactionCategorizationResultDto
        {
            TransactionId = transaction.Id.Value,
            HasSuggestion = true,
            WasApplied = false,
            SuggestedCategoryName = suggestion.SuggestedCategoryFullPath,
            Confidence = suggestion.Confidence,
            ProviderName = suggestion.ProviderName,
            IsNewCategorySuggestion = true
        };
    }

    /// <summary>
    /// Creates a new category from an AI suggestion, including parent if needed.
    /// </summary>
    private async Task<Category?> CreateCategoryFromSuggestionAsync(
        string categoryName,
        string? parentCategoryName,
        decimal transactionAmount,
        CancellationToken cancellationToken)
    {
        try
        {
            // Builds the colon-joined path used for lookup, so parent Food with name Coffee gives
            // "Food:Coffee", and no parent gives just "Coffee".
            var fullPath = string.IsNullOrEmpty(parentCategoryName)
                ? categoryName
                : $"{parentCategoryName}:{categoryName}";

            // An existing category at the full path is reused instead of creating a duplicate.
            var existing = await _categoryRepository.GetByPathAsync(fullPath, cancellationToken);
            if (existing != null)
            {
                _logger.LogDebug("Category '{Path}' already exists, using existing", fullPath);
                return existing;
            }

            var existingByName = await _categoryRepository.GetByNameAsync(categoryName, cancellationToken);
            // A match by bare name is reused only when no parent was suggested; with a parent, a
            // same-named category found by name is not reused here.
            if (existingByName != null && string.IsNullOrEmpty(parentCategoryName))
            {
                _logger.LogDebug("Category '{Name}' already exists, using existing", categoryName);
                return existingByName;
            }

            // Determine category type based on amount and name hints
            var categoryType = DetermineCategoryType(categoryName, transactionAmount);

            Category? parentCategory = null;

            // Create parent category first if specified
            if (!string.IsNullOrWhiteSpace(parentCategoryName))
            {
                // The parent is looked up by name alone. A new parent gets the type derived from
                // the child's name and amount, while an existing parent passes its own type down
                // to the child.
                parentCategory = await _categoryRepository.GetByNameAsync(parentCategoryName, cancellationToken);
                if (parentCategory == null)
                {
                    parentCategory = Category.CreateRoot(parentCategoryName, categoryType, CategoryUsageType.Either);
                    await _categoryRepository.AddAsync(parentCategory, cancellationToken);
                    _logger.LogInformation(
                        "Created parent category '{Name}'",
                        parentCategoryName);
                }
                else
                {
                    categoryType = parentCategory.Type;
                }
            }

            Category newCategory;
            if (parentCategory != null)
            {
                newCategory = Category.CreateChild(
                    categoryName,
                    parentCategory.Id,
                    categoryType,
                    CategoryUsageType.Either);
            }
            else
            {
                newCategory = Category.CreateRoot(categoryName, categoryType, CategoryUsageType.Either);
            }

            // The parent is added before the child, since the child holds the parent's id.
            await _categoryRepository.AddAsync(newCategory, cancellationToken);

            _logger.LogInformation(
                "AI created new category '{Name}' (type: {Type}, parent: {Parent})",
                categoryName, categoryType, parentCategoryName ?? "none");

            return newCategory;
        }
        catch (Exception ex)
        {
            // Any failure, including one after the parent was added, returns null so the caller
            // stores the suggestion for review instead.
            _logger.LogWarning(ex, "Failed to create category '{Name}'", categoryName);
            return null;
        }
    }

    /// <summary>
    /// Determines category type based on name hints and transaction amount.
    /// </summary>
    private static CategoryType DetermineCategoryType(string categoryName, decimal transactionAmount)
    {
        // Name hints win over the amount sign: "Tax Refund" is Income even for a negative amount,
        // "Groceries" at -30 is Expense, "Gifts" at +20 is Income, and an amount of 0 with no hint
        // gives Expense.
        var lowerName = categoryName.ToLowerInvariant();

        // Income indicators
        if (lowerName.Contains("income") || lowerName.Contains("salary") ||
            lowerName.Contains("revenue") || lowerName.Contains("interest earned") ||
            lowerName.Contains("dividend") || lowerName.Contains("refund"))
        {
            return CategoryType.Income;
        }

        // Amount-based determination
        if (transactionAmount > 0)
        {
            return CategoryType.Income;
        }

        return CategoryType.Expense;
    }
}
