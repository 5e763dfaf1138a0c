/*
 * Builds the review queue of bank activity for one account or for all accounts, as a flat list of
 * PendingTransactionDto. Imported bank rows and the user's own Pending or Excluded transactions
 * are loaded first. Category, payee, account, transfer-pair and tag names are then resolved into
 * in-memory dictionaries. Both sources go through the matching pipeline together against cleared
 * or reconciled transactions from the last 90 days. Each row becomes a DTO that uses those lookups
 * and match results, and a final pass copies a category onto uncategorized rows that share a payee
 * name with a categorized one.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Each request re-reads every source and re-runs matching, and no state is kept between calls
/// beyond the injected dependencies.
/// </summary>
public class GetPendingTransactionsQueryHandler : IRequestHandler<GetPendingTransactionsQuery, IReadOnlyList<PendingTransactionDto>>
{
    /// <summary>
    /// Source of the imported bank rows that make up the first half of the result list.
    /// </summary>
    private readonly IPendingBankTransactionRepository _pendingRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ITransactionMatchingPipeline _matchingPipeline;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly ITagRepository _tagRepository;
    /// <summary>
    /// Optional, so the handler can be built without logging, and every log call below is skipped
    /// when it is null.
    /// </summary>
    private readonly ILogger<GetPendingTransactionsQueryHandler>? _logger;

    /// <summary>
    /// The logger parameter defaults to null, so callers that omit it get a handler that logs
    /// nothing.
    /// </summary>
    public GetPendingTransactionsQueryHandler(
        IPendingBankTransactionRepository pendingRepository,
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IAccountRepository accountRepository,
        IPayeeMasterRepository payeeRepository,
        ITransactionMatchingPipeline matchingPipeline,
        IInvoicePaymentRepository invoicePaymentRepository,
        ITagRepository tagRepository,
        ILogger<GetPendingTransactionsQueryHandler>? logger = null)
    {
        _pendingRepository = pendingRepository;
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _accountRepository = accountRepository;
        _payeeRepository = payeeRepository;
        _matchingPipeline = matchingPipeline;
        _invoicePaymentRepository = invoicePaymentRepository;
        _tagRepository = tagRepository;
        _logger = logger;
    }

    /// <summary>
    /// Steps run in a fixed order because each later step reads dictionaries filled by the earlier
    /// ones: load, collect IDs, resolve names, match, build DTOs, then inherit categories by payee.
    /// </summary>
    public async Task<IReadOnlyList<PendingTransactionDto>> Handle(GetPendingTransactionsQuery request, CancellationToken cancellationToken)
    {
        var result = new List<PendingTransactionDto>();

        // Parse status filter
        PendingTransactionStatus? statusFilter = null;
        // A status string that is empty or fails to parse leaves the filter null, so an unknown
        // value such as "foo" behaves like no filter at all.
        if (!string.IsNullOrEmpty(request.Status) &&
            Enum.TryParse<PendingTransactionStatus>(request.Status, ignoreCase: true, out var parsed))
        {
            statusFilter = parsed;
        }

        // Include transactions from the Transactions table in review mode
        // when filtering for Pending (needs review), Ignored, or showing all
        var includeTransactions = statusFilter is null or PendingTransactionStatus.ForReview or PendingTransactionStatus.Excluded;

        // 1. Load pending bank transactions
        IEnumerable<PendingBankTransaction> pendingTransactions;
        // Only this branch passes the status filter to the repository, and the global branches
        // below handle it themselves.
        if (request.AccountId.HasValue)
        {
            var accountId = new AccountId(request.AccountId.Value);
            pendingTransactions = await _pendingRepository.GetByAccountAsync(accountId, statusFilter, cancellationToken);
        }
        else if (statusFilter is null || statusFilter is PendingTransactionStatus.ForReview or PendingTransactionStatus.Matched)
        {
            // GetForReviewAsync receives no status, so a Matched filter is not narrowed further
            // here and returns the same rows as ForReview.
            pendingTransactions = await _pendingRepository.GetForReviewAsync(ct: cancellationToken);
        }
        else
        {
            // Any other parsed status loads every imported row and filters in memory.
            pendingTransactions = await _pendingRepository.GetAllAsync(cancellationToken);
            if (statusFilter.HasValue)
            {
                pendingTransactions = pendingTransactions.Where(p => p.Status == statusFilter.Value);
            }
        }

        // Materialized once so the deferred Where above is not re-run by each later enumeration.
        var pendingList = pendingTransactions.ToList();

        // 2. Load user transactions (Uploaded, Categorizing and Excluded state)
        var userTransactions = new List<Transaction>();
        // A Matched filter leaves this false, so only imported rows appear for that filter.
        if (includeTransactions)
        {
            if (request.AccountId.HasValue)
            {
                var accountId = new AccountId(request.AccountId.Value);
                // Of the account's transactions, only those still Pending or already Excluded are
                // shown for review.
                var accountTransactions = await _transactionRepository.GetByAccountAsync(accountId, false, cancellationToken);
                userTransactions = accountTransactions
                    .Where(t => t.Status is TransactionStatus.Pending or TransactionStatus.Excluded)
                    .ToList();
            }
            else
            {
                // Global review queue - get all uncategorized/categorizing transactions with a large take
                var allTransactions = await _transactionRepository.GetAllAsync(10000, false, cancellationToken);
                // Same Pending-or-Excluded rule as the per-account branch, applied to whatever the
                // capped global call returned.
                userTransactions = allTransactions
                    .Where(t => t.Status is TransactionStatus.Pending or TransactionStatus.Excluded)
                    .ToList();
            }
        }

        // Collect all category IDs from both sources
        var categoryIds = pendingList
            .Where(p => p.AssignedCategoryId is not null)
            .Select(p => p.AssignedCategoryId!)
            .Concat(userTransactions
                .Where(t => t.CategoryId is not null)
                .Select(t => t.CategoryId!))
            .Concat(userTransactions
                .SelectMany(t => t.Splits)
                .Where(s => s.CategoryId is not null)
                .Select(s => s.CategoryId!))
            .Distinct()
            .ToList();

        // Collect matched payee IDs for name lookup
        var assignedPayeeIds = pendingList
            .Where(p => p.MatchedPayeeId is not null)
            .Select(p => p.MatchedPayeeId!)
            .Distinct()
            .ToList();

        // 3. Build category and account lookup maps
        var allCategories = await _categoryRepository.GetHierarchyAsync(true, cancellationToken);
        // Keyed by category ID so later lookups of full paths and AI-suggested IDs take one
        // dictionary probe; ToDictionary throws if the hierarchy yields a duplicate ID.
        var categoryMap = allCategories.ToDictionary(c => c.Id, c => c);
        // Holds full paths only for IDs gathered from the loaded rows, not for the whole tree.
        var categories = new Dictionary<CategoryId, string>();
        var categoryUsageTypes = new Dictionary<Guid, string>();
        var transferNames = new Dictionary<Guid, string>(); // qualified name "[Account]" for transfer categories

        // An ID found in the tree gets its full path and usage type. Any other ID is tried as an
        // account ID, which is how transfer categories are recognized, and an account named
        // "Savings" yields "[Savings]". An ID matching neither gets no name anywhere.
        foreach (var id in categoryIds)
        {
            if (categoryMap.TryGetValue(id, out var cat))
            {
                categories[id] = cat.GetFullPath();
                categoryUsageTypes[id.Value] = cat.UsageType.ToString();
            }
            else
            {
                // Not in category tree — resolve name only (might be a transfer category)
                var account = await _accountRepository.GetByIdAsync(new AccountId(id.Value), cancellationToken);
                if (account is not null)
                    transferNames[id.Value] = $"[{account.Name}]";
            }
        }

        // Build payee map
        var payeeMap = new Dictionary<PayeeId, string>();
        // One repository call per distinct payee ID, and payees that are not found simply have no
        // name in the output.
        foreach (var id in assignedPayeeIds)
        {
            var payee = await _payeeRepository.GetByIdAsync(id, cancellationToken);
            if (payee is not null)
                payeeMap[id] = payee.Name;
        }

        // 3b. Build reverse lookup for transfer transactions: pair account name + external ID
        var transferAccountNames = new Dictionary<Guid, string>(); // transaction ID -> other account name
        var transferAccountIds = new Dictionary<Guid, Guid>(); // transaction ID -> other account ID
        // For each transfer with a pair, the paired transaction's account is recorded against this
        // transaction's own ID. A missing pair records nothing, and a missing account records the
        // ID without a name.
        foreach (var t in userTransactions.Where(t => t.IsTransfer && t.TransferPairId is not null))
        {
            var pair = await _transactionRepository.GetByIdAsync(t.TransferPairId!, cancellationToken);
            if (pair is not null)
            {
                transferAccountIds[t.Id.Value] = pair.AccountId.Value;
                var account = await _accountRepository.GetByIdAsync(pair.AccountId, cancellationToken);
                if (account is not null)
                    transferAccountNames[t.Id.Value] = account.Name;
            }
        }

        // 4. Load existing cleared transactions for ML pipeline matching
        var sinceDate = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-90));
        IReadOnlyList<RenlaRa.Domain.Transactions.Transaction> allUserTransactions;
        // This is a separate load from step 2 because matching needs all statuses, not just
        // Pending or Excluded.
        if (request.AccountId.HasValue)
        {
            var accountId = new AccountId(request.AccountId.Value);
            allUserTransactions = await _transactionRepository.GetByAccountAsync(accountId, false, cancellationToken);
        }
        else
        {
            allUserTransactions = await _transactionRepository.GetAllAsync(10000, false, cancellationToken);
        }

        // The status pattern binds as a unit, so a row must be both recent and either Cleared or
        // Reconciled to be a match target.
        var existingTransactions = allUserTransactions
            .Where(t => t.Date >= sinceDate && t.Status is TransactionStatus.Cleared or TransactionStatus.Reconciled)
            .Select(t => new ExistingTransaction
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeOriginalName = t.PayeeOriginalName ?? t.PayeeDisplayName ?? string.Empty,
                PayeeDisplayName = t.PayeeDisplayName ?? string.Empty,
                ImportId = t.ImportId,
                CheckNumber = t.CheckNumber,
                Memo = t.Memo,
                CategoryId = t.CategoryId?.Value,
                ExternalTransactionId = t.ExternalTransactionId,
                IsTransfer = t.IsTransfer
            })
            .ToList();

        // Load invoice payment links for all existing transactions
        existingTransactions = (await existingTransactions.WithInvoicePaymentLinksAsync(
            _invoicePaymentRepository, cancellationToken)).ToList();

        // 5. Run the ML matching pipeline fresh for each request
        _logger?.LogInformation(
            "[GetPendingTransactions] Running FRESH matching for {PendingCount} pending transactions against {ExistingCount} existing transactions",
            pendingList.Count, existingTransactions.Count);

        // CandidateId is the GUID's string form, and step 6 looks results up with the same
        // ToString(), so both sides must keep the same format.
        var pendingCandidates = pendingList.Select(p => new MatchCandidate
        {
            CandidateId = p.Id.Value.ToString(),
            Date = DateOnly.FromDateTime(p.Date),
            Amount = p.Amount,
            PayeeName = p.PayeeName,
            Memo = p.MerchantName,
            ImportId = p.ExternalTransactionId,
            ExternalTransactionId = p.ExternalTransactionId,
            Source = "PendingReview"
        }).ToList();

        // Excluded transactions are not sent to matching, so their DTOs never carry match fields.
        var userCandidates = userTransactions
            .Where(t => t.Status != TransactionStatus.Excluded)
            .Select(t => new MatchCandidate
            {
                CandidateId = t.Id.Value.ToString(),
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeName = t.PayeeOriginalName ?? t.PayeeDisplayName ?? string.Empty,
                Memo = t.Memo,
                ImportId = t.ImportId,
                ExternalTransactionId = t.ExternalTransactionId,
                Source = "DownloadedTransaction",
                IsTransfer = t.IsTransfer
            }).ToList();

        var allCandidates = new List<MatchCandidate>();
        allCandidates.AddRange(pendingCandidates);
        allCandidates.AddRange(userCandidates);

        // With no existing transactions the pipeline is not called and every row ends up
        // unmatched.
        var matchResults = existingTransactions.Count > 0
            ? await _matchingPipeline.FindMatchesAsync(allCandidates, existingTransactions, MatchingOptions.Default, cancellationToken)
            : new Dictionary<string, TransactionMatchResult>();

        _logger?.LogInformation(
            "[GetPendingTransactions] Fresh matching complete: {MatchCount}/{TotalCount} pending transactions matched",
            matchResults.Count, pendingList.Count);

        // Build dedup lookup: existing transaction ID -> category ID (from ML pipeline)
        var existingCategoryLookup = existingTransactions
            .Where(t => t.CategoryId.HasValue)
            .ToDictionary(t => t.Id, t => t.CategoryId!.Value);

        // Load account names for ML-matched transactions
        var accountNames = new Dictionary<Guid, string>();
        // Account names are only loaded for the global queue, so with an account filter every
        // AccountName in the result is null.
        if (!request.AccountId.HasValue)
        {
            var allAccounts = await _accountRepository.GetAllAsync(cancellationToken);
            foreach (var account in allAccounts)
            {
                accountNames[account.Id.Value] = account.Name;
            }
        }

        // 6. Convert pending bank transactions to DTOs
        foreach (var ph in pendingList)
        {
            var phId = ph.Id.Value;
            var phIdStr = phId.ToString();
            // A result exists for any pipeline hit, but only a confidence of exactly 100 changes
            // the displayed status, and 99 keeps the stored status while still filling the match
            // fields.
            var hasMatch = matchResults.TryGetValue(phIdStr, out var matchResult);
            var isConfident = hasMatch && matchResult!.ConfidencePercent == 100;
            // For an assigned ID that resolves to account "Savings", AssignedCategoryName is
            // "[Savings]", IsTransfer is true and TransferAccountName is "Savings" after the
            // brackets are trimmed; a tree category leaves IsTransfer false.
            result.Add(new PendingTransactionDto
            {
                Id = ph.Id.Value,
                AccountId = ph.InternalAccountId.Value,
                AccountName = accountNames.TryGetValue(ph.InternalAccountId.Value, out var acctName) ? acctName : null,
                LinkedAccountId = ph.LinkedAccountId.Value,
                Date = ph.Date,
                Amount = ph.Amount,
                PayeeName = ph.PayeeName,
                MerchantName = ph.MerchantName,
                BankCategory = ph.PlaidCategory,
                Status = isConfident
                    ? "Matched"
                    : ph.Status.ToString(),
                AssignedCategoryId = ph.AssignedCategoryId?.Value,
                AssignedCategoryName = ph.AssignedCategoryId is not null
                    ? categories.TryGetValue(ph.AssignedCategoryId, out var assignedName) ? assignedName
                      : transferNames.TryGetValue(ph.AssignedCategoryId.Value, out var transferName) ? transferName
                      : null
                    : null,
                CategoryUsageType = ph.AssignedCategoryId is not null && categoryUsageTypes.TryGetValue(ph.AssignedCategoryId.Value, out var usageType)
                    ? usageType : null,
                MatchedPayeeId = ph.MatchedPayeeId?.Value,
                MatchedPayeeName = ph.MatchedPayeeId is not null && payeeMap.TryGetValue(ph.MatchedPayeeId, out var payeeName)
                    ? payeeName : null,
                MatchedTransactionId = hasMatch ? matchResult!.MatchedTransactionId : null,
                MatchConfidencePercent = hasMatch ? matchResult!.ConfidencePercent : null,
                MatchType = hasMatch ? matchResult!.MatchType : null,
                MatchReason = hasMatch ? string.Join("; ", matchResult!.MatchReasons) : null,
                Memo = ph.Memo,
                IsPending = ph.IsPending,
                ImportedAt = ph.ImportedAt,
                IsTransfer = ph.AssignedCategoryId is not null && transferNames.ContainsKey(ph.AssignedCategoryId.Value),
                TransferAccountId = ph.AssignedCategoryId is not null && transferNames.ContainsKey(ph.AssignedCategoryId.Value)
                    ? ph.AssignedCategoryId.Value : null,
                TransferAccountName = ph.AssignedCategoryId is not null && transferNames.TryGetValue(ph.AssignedCategoryId.Value, out var tfName)
                    ? tfName.TrimStart('[').TrimEnd(']') : null,
            });
        }

        // 7. Convert user transactions to pending review DTOs
        // Load tags for all user transactions in bulk
        var transactionIds = userTransactions.Select(t => t.Id.Value).ToList();
        // Tag IDs are fetched in one bulk call keyed by transaction ID, then names are resolved
        // below.
        var tagsLookup = await _transactionRepository.GetTagIdsForTransactionsAsync(transactionIds, cancellationToken);

        // Build tag name lookup
        var tagNameLookup = new Dictionary<Guid, string>();
        // One repository call per distinct tag, and tags that are not found are dropped from
        // TagNames rather than shown blank.
        foreach (var tagId in tagsLookup.Values.SelectMany(ids => ids).Distinct())
        {
            var tag = await _tagRepository.GetByIdAsync(TagId.From(tagId), cancellationToken);
            if (tag is not null)
                tagNameLookup[tagId] = tag.Name;
        }

        foreach (var t in userTransactions)
        {
            var tId = t.Id.Value;
            var tIdStr = tId.ToString();
            var hasMatch = matchResults.TryGetValue(tIdStr, out var matchResult);
            // Same exact-100 rule as for imported rows.
            var isMlConfident = hasMatch && matchResult!.ConfidencePercent == 100;

            // If ML match is found and is high confidence, show as "Matched" status
            var displayStatus = t.Status == TransactionStatus.Excluded ? "Excluded"
                : isMlConfident ? "Matched"
                : "ForReview";

            // Use ML-suggested category as fallback when transaction has no category
            Guid? assignedCategoryId = t.CategoryId?.Value;
            // Tree path first, then the bracketed account name for transfer categories, otherwise
            // null.
            string? assignedCategoryName = t.CategoryId is not null && categories.TryGetValue(t.CategoryId, out var n) ? n
                : t.CategoryId is not null && transferNames.TryGetValue(t.CategoryId.Value, out var tn) ? tn : null;

            // The first fallback takes the category of whichever existing transaction the pipeline
            // matched, at any confidence. Its name is filled only if that ID was among the IDs
            // collected earlier; otherwise the ID is set and the name stays null.
            if (assignedCategoryId is null && hasMatch && existingCategoryLookup.TryGetValue(matchResult!.MatchedTransactionId, out var mlCatGuid))
            {
                assignedCategoryId = mlCatGuid;
                if (categories.TryGetValue(new CategoryId(mlCatGuid), out var mlCatName))
                    assignedCategoryName = mlCatName;
            }

            // The second fallback uses the AI-suggested category ID, only if it exists in the
            // loaded tree.
            if (assignedCategoryId is null && t.AiSuggestedCategoryId is not null && categoryMap.TryGetValue(t.AiSuggestedCategoryId, out var aiCat))
            {
                assignedCategoryId = aiCat.Id.Value;
                assignedCategoryName = aiCat.GetFullPath();
            }

            // AI name-based category fallback
            if (assignedCategoryId is null && !string.IsNullOrEmpty(t.AiSuggestedCategoryName))
            {
                // Matches the bare category name case-insensitively, and if several categories
                // share a name the first in hierarchy order wins.
                var matchByName = allCategories.FirstOrDefault(c => c.Name.Equals(t.AiSuggestedCategoryName, StringComparison.OrdinalIgnoreCase));
                if (matchByName is not null)
                {
                    assignedCategoryId = matchByName.Id.Value;
                    assignedCategoryName = matchByName.GetFullPath();
                }
            }

            // User transactions follow the imported rows in the result list, which matters for the
            // payee-inheritance pass below.
            result.Add(new PendingTransactionDto
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                AccountName = accountNames.TryGetValue(t.AccountId.Value, out var txnAcctName) ? txnAcctName : null,
                LinkedAccountId = t.LinkedAccountId?.Value ?? Guid.Empty,
                Date = t.Date.ToDateTime(TimeOnly.MinValue),
                Amount = t.Amount.Amount,
                PayeeName = t.PayeeOriginalName ?? t.PayeeDisplayName ?? string.Empty,
                MerchantName = t.PayeeDisplayName,
                BankCategory = null,
                Status = displayStatus,
                AssignedCategoryId = assignedCategoryId,
                AssignedCategoryName = assignedCategoryName,
                CategoryUsageType = assignedCategoryId is not null && categoryUsageTypes.TryGetValue(assignedCategoryId.Value, out var catUsageType)
                    ? catUsageType : null,
                MatchedPayeeId = t.PayeeId?.Value,
                MatchedPayeeName = null,
                MatchedTransactionId = hasMatch ? matchResult!.MatchedTransactionId : null,
                MatchConfidencePercent = hasMatch ? matchResult!.ConfidencePercent : null,
                MatchType = hasMatch ? matchResult!.MatchType : null,
                MatchReason = hasMatch ? string.Join("; ", matchResult!.MatchReasons) : null,
                Memo = t.Memo,
                IsPending = t.Status != TransactionStatus.Excluded,
                ImportedAt = t.ImportedAt ?? t.CreatedAt,
                Splits = t.Splits.Select(s => new TransactionSplitDto
                {
                    Id = s.Id.Value,
                    CategoryId = s.CategoryId?.Value,
                    CategoryName = s.CategoryId is not null && categories.TryGetValue(s.CategoryId, out var sn) ? sn : null,
                    CategoryUsageType = s.CategoryId is not null && categoryUsageTypes.TryGetValue(s.CategoryId.Value, out var su) ? su : null,
                    Amount = s.Amount.Amount,
                    Memo = s.Memo,
                    DisplayOrder = s.DisplayOrder
                }).OrderBy(s => s.DisplayOrder).ToList(),
                TagNames = tagsLookup.TryGetValue(t.Id.Value, out var tagIds)
                    ? tagIds.Where(id => tagNameLookup.ContainsKey(id)).Select(id => tagNameLookup[id]).ToList()
                    : new List<string>(),
                IsTransfer = t.IsTransfer,
                TransferAccountId = transferAccountIds.TryGetValue(t.Id.Value, out var transferAcctId) ? transferAcctId : null,
                TransferAccountName = transferAccountNames.TryGetValue(t.Id.Value, out var transferAcct) ? transferAcct : null,
                AiSuggestedCategoryName = t.AiSuggestedCategoryName,
                CategorySource = MapCategorySourceToString(t.CategorySource),
                AmazonOrderId = t.AmazonOrderId?.Value,
                TransactionCode = (int)t.TransactionCode
            });
        }

        // Inherit AssignedCategoryId from existing transactions with the same payee name
        var payeeCategoryMap = new Dictionary<string, (Guid CategoryId, string? CategoryName, string? CategorySource)>(StringComparer.OrdinalIgnoreCase);
        foreach (var dto in result)
        {
            if (dto.AssignedCategoryId is not null && !string.IsNullOrEmpty(dto.PayeeName))
            {
                payeeCategoryMap.TryAdd(dto.PayeeName, (dto.AssignedCategoryId.Value, dto.AssignedCategoryName, dto.CategorySource));
            }
        }

        // A second pass is needed because the map must be complete before any row reads it.
        // Example: a categorized "ACME" row lets a later uncategorized "acme" row take its ID,
        // name and source, while a row with an empty payee is never changed.
        for (int i = 0; i < result.Count; i++)
        {
            if (result[i].AssignedCategoryId is null && !string.IsNullOrEmpty(result[i].PayeeName)
                && payeeCategoryMap.TryGetValue(result[i].PayeeName, out var inherited))
            {
                // The DTO is replaced with a copy via a with expression rather than mutated, which
                // requires the DTO to be a record.
                result[i] = result[i] with
                {
                    AssignedCategoryId = inherited.CategoryId,
                    AssignedCategoryName = inherited.CategoryName,
                    CategorySource = inherited.CategorySource
                };
            }
        }

        return result;
    }

    /// <summary>
    /// None, and any enum value not listed, map to null so the DTO shows no source.
    /// </summary>
    private static string? MapCategorySourceToString(CategorySource source) => source switch
    {
        CategorySource.None => null,
        CategorySource.Manual => "Manual",
        CategorySource.Rule => "Rule",
        CategorySource.Recent => "Recent",
        CategorySource.AI => "AI",
        CategorySource.UserCleared => "UserCleared",
        _ => null
    };
}
