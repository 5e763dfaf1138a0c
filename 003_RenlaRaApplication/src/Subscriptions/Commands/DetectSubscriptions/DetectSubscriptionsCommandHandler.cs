/*
 * Finds recurring payments in the last twelve months of active transactions and brings the stored
 * detected subscriptions in line with them. Transactions are narrowed to active banking or credit
 * accounts, then transfers and interest are dropped, and optionally so are named categories with
 * their descendants. The detection service turns what is left into patterns. If an AI enrichment
 * service was injected, it may rename or flag each pattern. The patterns are then reconciled
 * against stored subscriptions. The results are added or updated and saved in one unit-of-work
 * call, and the method returns the number of Active subscriptions.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Subscriptions;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Subscriptions.AI;
using RenlaRa.Application.Subscriptions.Services;

namespace RenlaRa.Application.Subscriptions.Commands.DetectSubscriptions;

/// <summary>
/// Handler for running subscription detection analysis.
/// </summary>
public class DetectSubscriptionsCommandHandler : IRequestHandler<DetectSubscriptionsCommand, int>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IDetectedSubscriptionRepository _subscriptionRepository;
    private readonly ISubscriptionDetectionService _detectionService;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository _accountRepository;
    /// <summary>
    /// Null when no enrichment service is supplied to the constructor; the whole AI pass is then
    /// skipped.
    /// </summary>
    private readonly ISubscriptionAIEnrichmentService? _aiEnrichment;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DetectSubscriptionsCommandHandler> _logger;

    public DetectSubscriptionsCommandHandler(
        ITransactionRepository transactionRepository,
        IDetectedSubscriptionRepository subscriptionRepository,
        ISubscriptionDetectionService detectionService,
        ICategoryRepository categoryRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<DetectSubscriptionsCommandHandler> logger,
        ISubscriptionAIEnrichmentService? aiEnrichment = null)
    {
        _transactionRepository = transactionRepository;
        _subscriptionRepository = subscriptionRepository;
        _detectionService = detectionService;
        _categoryRepository = categoryRepository;
        _accountRepository = accountRepository;
        _aiEnrichment = aiEnrichment;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<int> Handle(DetectSubscriptionsCommand command, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting subscription detection run");

        // Load transactions for the last 12 months
        var endDate = DateOnly.FromDateTime(DateTime.Today);
        // AddMonths clamps the day to the target month's length, so a run on the last day of a
        // long month starts on the last day of the shorter month a year back.
        var startDate = endDate.AddMonths(-12);

        var transactions = await _transactionRepository.GetByDateRangeAsync(
            startDate, 
            endDate, 
            activeOnly: true,
            cancellationToken);

        _logger.LogInformation(
            "Loaded {Count} transactions for analysis ({Start} to {End})",
            transactions.Count, startDate, endDate);

        // This path returns 0 without counting stored Active subscriptions, and no reconcile or
        // save takes place.
        if (transactions.Count == 0)
        {
            _logger.LogInformation("No transactions found for subscription detection");
            return 0;
        }

        // Batch-fetch active account IDs in a single DB round-trip (avoid N+1)
        var allActiveAccounts = await _accountRepository.GetActiveAccountsAsync(cancellationToken);
        // Only active accounts are fetched, so transactions on inactive accounts are dropped along
        // with those on non-banking, non-credit ones; the hash set keeps each per-transaction
        // check cheap.
        var eligibleAccountIds = allActiveAccounts
            .Where(a => a.AccountType.IsBankingAccount() || a.AccountType.IsCreditAccount())
            .Select(a => a.Id.Value)
            .ToHashSet();

        var originalCount = transactions.Count;
        transactions = transactions
            .Where(t => eligibleAccountIds.Contains(t.AccountId.Value))
            .ToList();

        if (transactions.Count < originalCount)
        {
            _logger.LogInformation(
                "Excluded {Count} transactions from non-banking/credit accounts",
                originalCount - transactions.Count);
        }

        // Filter out transfers and interest-generated transactions
        var transferExcludedCount = transactions.Count;
        // A transaction goes if either its own flag or its code marks a transfer, so the two need
        // not agree.
        transactions = transactions
            .Where(t => !t.IsTransfer && !t.TransactionCode.IsTransfer())
            .Where(t => t.TransactionCode != Domain.Transactions.TransactionCode.Interest)
            .ToList();

        if (transactions.Count < transferExcludedCount)
        {
            _logger.LogInformation(
                "Excluded {Count} transfers and interest transactions",
                transferExcludedCount - transactions.Count);
        }

        // Filter out habitual spending categories
        if (command.ExcludedCategories is { Count: > 0 })
        {
            // A set, so a category listed twice or reached both by name and as a descendant is
            // added once; names with no matching category are skipped silently.
            var excludedCategoryIds = new HashSet<Guid>();
            foreach (var categoryName in command.ExcludedCategories)
            {
                // Costs one repository call per name plus one descendant lookup per name that is
                // found.
                var category = await _categoryRepository.GetByNameAsync(categoryName, cancellationToken);
                if (category is not null)
                {
                    excludedCategoryIds.Add(category.Id.Value);
                    // Include descendant categories
                    var descendants = await _categoryRepository.GetDescendantsAsync(category.Id, cancellationToken);
                    foreach (var descendant in descendants)
                    {
                        excludedCategoryIds.Add(descendant.Id.Value);
                    }
                }
            }

            // If no name resolved to a category, the list is left untouched and nothing is logged.
            if (excludedCategoryIds.Count > 0)
            {
                var categoryExcludedCount = transactions.Count;
                // Uncategorised transactions are always kept.
                transactions = transactions
                    .Where(t => t.CategoryId is null || !excludedCategoryIds.Contains(t.CategoryId.Value))
                    .ToList();
                // The second number is how many names were requested, not how many resolved.
                _logger.LogInformation(
                    "Excluded {Count} transactions from {Categories} habitual categories",
                    categoryExcludedCount - transactions.Count,
                    command.ExcludedCategories.Count);
            }
        }

        // Run detection analysis (rule-based first pass)
        var detectedPatterns = _detectionService.Detect(transactions);

        _logger.LogInformation(
            "Detected {Count} subscription patterns",
            detectedPatterns.Count);

        // Enrich detected patterns with AI (second pass)
        if (_aiEnrichment is not null && detectedPatterns.Count > 0)
        {
            _logger.LogInformation(
                "Enriching {Count} patterns using AI ({Provider})",
                detectedPatterns.Count,
                _aiEnrichment.GetProviderSummary());

            // Patterns are enriched one at a time, with one awaited call each.
            foreach (var pattern in detectedPatterns)
            {
                try
                {
                    // The raw payee falls back to the normalized name when absent; no category is
                    // passed.
                    var aiContext = new SubscriptionAIContext(
                        RawPayee: pattern.RawPayeeName ?? pattern.NormalizedPayeeName,
                        NormalizedPayee: pattern.NormalizedPayeeName,
                        Amount: pattern.AverageAmount,
                        CurrencyCode: pattern.CurrencyCode,
                        OccurrenceCount: pattern.OccurrenceCount,
                        AverageIntervalDays: pattern.AverageIntervalDays,
                        Category: null);

                    var aiResult = await _aiEnrichment.EnrichAsync(aiContext, cancellationToken);
                    // No AI answer keeps the rule-based proposal as it is.
                    if (aiResult is null)
                        continue;

                    if (aiResult.MerchantName is not null)
                    {
                        // A null merchant name leaves EnrichedPayeeName as the detection service
                        // set it.
                        pattern.EnrichedPayeeName = aiResult.MerchantName;
                    }

                    // If AI says it's not a subscription with high confidence, auto-dismiss
                    if (!aiResult.IsSubscription && aiResult.Confidence >= 0.7m)
                    {
                        pattern.ShouldDismiss = true;
                    }

                    // Set only when a result came back and no exception was thrown earlier in this
                    // block.
                    pattern.AISource = _aiEnrichment.GetProviderSummary();
                }
                catch (Exception ex)
                {
                    // Fields already set on the pattern before the exception stay as they are, and
                    // the loop goes on to the next pattern.
                    _logger.LogWarning(ex,
                        "AI enrichment failed for pattern {Payee}",
                        pattern.NormalizedPayeeName);
                }
            }

            // Counted over all patterns after the loop, so any pattern with EnrichedPayeeName
            // already set counts, even if its own AI call failed.
            var enrichedCount = detectedPatterns.Count(p => p.EnrichedPayeeName is not null);
            var dismissedCount = detectedPatterns.Count(p => p.ShouldDismiss);
            _logger.LogInformation(
                "AI enrichment complete: {Enriched} enriched, {Dismissed} marked for dismissal",
                enrichedCount, dismissedCount);
        }

        // Get existing subscriptions that need to be checked for updates
        var existingSubscriptions = (await _subscriptionRepository.GetForDetectionRefreshAsync(cancellationToken)).ToList();

        // Reconcile detected vs existing
        var result = _detectionService.Reconcile(detectedPatterns, existingSubscriptions);

        // Persist new subscriptions
        foreach (var subscription in result.NewSubscriptions)
        {
            // New entries arrive from Reconcile with PendingReview status, as the debug message
            // says.
            await _subscriptionRepository.AddAsync(subscription, cancellationToken);
            _logger.LogDebug("Created new subscription: {Payee} (PendingReview)", subscription.PayeeName);
        }

        // Persist updated subscriptions
        foreach (var subscription in result.UpdatedSubscriptions)
        {
            await _subscriptionRepository.UpdateAsync(subscription, cancellationToken);
            _logger.LogDebug("Updated existing subscription: {Payee}", subscription.PayeeName);
        }

        // Lifecycle changes go through the same UpdateAsync as refreshed subscriptions but are not
        // logged.
        foreach (var subscription in result.LifecycleChangedSubscriptions)
        {
            await _subscriptionRepository.UpdateAsync(subscription, cancellationToken);
        }

        // Save changes
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Return count of active subscriptions
        var activeCount = (await _subscriptionRepository.GetByStatusAsync(SubscriptionStatus.Active, cancellationToken)).Count();

        _logger.LogInformation(
            "Subscription detection complete. {Active} active subscriptions",
            activeCount);

        // Counted after the save, so it reflects this run's changes and every other stored Active
        // subscription.
        return activeCount;
    }

}
