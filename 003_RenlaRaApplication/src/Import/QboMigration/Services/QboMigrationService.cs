namespace RenlaRa.Application.Import.QboMigration.Services;

using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Stages;
using RenlaRa.Application.Transactions.Commands.AutoCategorizeTransactions;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

/// <summary>
/// Orchestrates QBO migration by delegating to specialized stage services
/// </summary>
public class QboMigrationService
{
    private readonly IMediator _mediator;
    private readonly IUnitOfWork _unitOfWork;
    private readonly QboTransactionDetailAnalyzer _transactionDetailAnalyzer;
    private readonly IFileParser _transactionDetailParser;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountBalanceService _accountBalanceService;
    private readonly IQboAccountCreationStage _accountCreationStage;
    private readonly IQboCategoryCreationStage _categoryCreationStage;
    private readonly IQboTransactionImportStage _transactionImportStage;
    private readonly ILogger<QboMigrationService> _logger;

    public QboMigrationService(
        IMediator mediator,
        IUnitOfWork unitOfWork,
        QboTransactionDetailAnalyzer transactionDetailAnalyzer,
        IEnumerable<IFileParser> parsers,
        ITransactionRepository transactionRepository,
        IAccountBalanceService accountBalanceService,
        IQboAccountCreationStage accountCreationStage,
        IQboCategoryCreationStage categoryCreationStage,
        IQboTransactionImportStage transactionImportStage,
        ILogger<QboMigrationService> logger)
    {
        _mediator = mediator;
        _unitOfWork = unitOfWork;
        _transactionDetailAnalyzer = transactionDetailAnalyzer;
        // Throws InvalidOperationException at construction when no registered parser has this
        // exact ParserName, so the service cannot be resolved without it.
        _transactionDetailParser = parsers.First(p => p.ParserName == "QBO Transaction Detail");
        _transactionRepository = transactionRepository;
        _accountBalanceService = accountBalanceService;
        _accountCreationStage = accountCreationStage;
        _categoryCreationStage = categoryCreationStage;
        _transactionImportStage = transactionImportStage;
        _logger = logger;
    }

    /// <summary>
    /// Analyze a Transaction Detail report (both transaction file and accounts list file)
    /// </summary>
    public Task<QboMigrationAnalysisDto> AnalyzeTransactionDetailFileAsync(
        string transactionsFilePath,
        string accountsFilePath,
        CancellationToken cancellationToken = default)
    {
        return _transactionDetailAnalyzer.AnalyzeFileAsync(transactionsFilePath, accountsFilePath, cancellationToken);
    }

    /// <summary>
    /// Get existing accounts for matching
    /// </summary>
    public async Task<IReadOnlyList<ExistingAccountDto>> GetExistingAccountsAsync(CancellationToken cancellationToken = default)
    {
        var accounts = await _mediator.Send(new GetAllAccountsQuery(), cancellationToken);
        return accounts.Select(a => new ExistingAccountDto
        {
            Id = a.Id,
            Name = a.Name,
            AccountTypeName = a.AccountType
        }).ToList();
    }

    /// <summary>
    /// Create default account mappings from the analysis, using accounts from Transaction Detail file
    /// CRITICAL: Only creates mappings for accounts that use the Account column (not DistributionAccount as category)
    /// </summary>
    public async Task<IReadOnlyList<AccountMappingDto>> CreateDefaultAccountMappingsAsync(
        QboMigrationAnalysisDto analysis,
        IReadOnlyList<QboExportedAccountInfo>? exportedAccounts = null,
        CancellationToken cancellationToken = default)
    {
        var existingAccounts = await GetExistingAccountsAsync(cancellationToken);
        var mappings = new List<AccountMappingDto>();

        // Create lookup dictionary for exported accounts
        var exportedLookup = exportedAccounts?.ToDictionary(a => a.AccountName, a => a, StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, QboExportedAccountInfo>();

        // Add AccountName variations to the lookup
        // This handles cases where transactions use a numbered name (e.g., "Checking-1234") but the accounts list has a plain name
        // CRITICAL: Never add duplicate keys - if two accounts have the same base name,
        // tracking becomes ambiguous and balances get mixed up
        foreach (var account in exportedAccounts ?? [])
        {
            // Add AccountName as an alias
            if (!exportedLookup.ContainsKey(account.AccountName))
            {
                exportedLookup[account.AccountName] = account;
            }

            // Extract base name from Description (e.g., "Bank Checking" from "Bank Checking-1234")
            var description = account.Description ?? account.AccountName;
            // LastIndexOf splits at the final hyphen, so "A-B-1234" gives base name "A-B". A
            // hyphen at index 0 yields no base name.
            var hyphenIndex = description.LastIndexOf('-');
            if (hyphenIndex > 0)
            {
                var baseName = description[..hyphenIndex];
                // Only add the base name if it doesn't already exist with a DIFFERENT account
                // This prevents the service from overwriting specific mappings with generic ones
                if (!exportedLookup.ContainsKey(baseName))
                {
                    // Also store the SPECIFIC description key (e.g., "Bank Checking-1234")
                    // This ensures each unique account has its own key
                    var specificKey = description;
                    if (!exportedLookup.ContainsKey(specificKey))
                    {
                        exportedLookup[specificKey] = account;
                    }
                    // The first account to claim a base name keeps it; later accounts with the
                    // same base are reachable only through their full description.
                    exportedLookup[baseName] = account;
                    _logger.LogDebug("Added mapping: {BaseName} -> {AccountName} (Description: {Desc}, SpecificKey: {SpecificKey})",
                        baseName, account.AccountName, description, specificKey);
                }
                else
                {
                    // Base name already exists - store specific description key to avoid ambiguity
                    var specificKey = description;
                    if (!exportedLookup.ContainsKey(specificKey))
                    {
                        exportedLookup[specificKey] = account;
                    }
                    _logger.LogInformation("Base name '{BaseName}' already mapped, storing specific key '{SpecificKey}' for AccountName -> {AccountName}",
                        baseName, specificKey, account.AccountName);
                }
            }
        }

        // Filter to only consider accounts that appear in the Account column
        // Accounts that only appear in DistributionAccount are categories, not separate accounts to import
        foreach (var accountInfo in analysis.Accounts)
        {
            var inferredCategory = accountInfo.InferredCategory;

            // Skip ExpenseOrIncome accounts (they're categories, not accounts to create)
            if (inferredCategory == QboAccountCategory.ExpenseOrIncome)
            {
                continue;
            }

            // Skip accounts that don't appear in the Account column (they're category-only entries)
            // This prevents duplicate account/category conflicts like "Income:Interest Income"
            if (!accountInfo.AppearsInAccountColumn)
            {
                _logger.LogDebug("Skipping {Account} from account mapping - only appears in DistributionAccount (as category), not Account column",
                    accountInfo.QboAccountName);
                continue;
            }

            // Try to find EXACT match in exported accounts only
            // CRITICAL: No fuzzy matching or reverse substring matching here!
            // Account names must be EXACT match (case-insensitive)
            // This prevents a checking account from matching "Savings" or other accounts
            var exportedAccount = exportedLookup.GetValueOrDefault(accountInfo.QboAccountName);
            // An exported account's category overrides the inferred one; without one, the inferred
            // category stays.
            var category = exportedAccount?.GetCategory() ?? accountInfo.InferredCategory;

            // CRITICAL FIX: If we have an exported account from the Accounts List, ALWAYS use the parsed
            // category regardless of whether the account has transactions. The category determines the
            // account type and whether the sign should be flipped.
            //
            // Previously: Skipped accounts with 0 imported transactions could have wrong types
            // For example: "Sample AmEx Credit Card" in Accounts List as Credit Card but no CC
            // transactions imported -> showed as Checking instead of Credit Card
            bool canSkip = exportedAccount != null
                ? (category is QboAccountCategory.ExpenseOrIncome or QboAccountCategory.Equity or
                               QboAccountCategory.None or QboAccountCategory.NonPosting)
                : accountInfo.CanSkip;

            // Debits are income flows for cash accounts (deposits), don't mark them as primary
            // Primary accounts should be ones with significant withdrawals (payments, purchases, etc.)
            bool isPrimary = !(category is QboAccountCategory.ExpenseOrIncome or
                            QboAccountCategory.Equity or
                            QboAccountCategory.None or
                            QboAccountCategory.NonPosting or
                            QboAccountCategory.Debit or  // Debits are income flows, not primary accounts
                            QboAccountCategory.Loan);

            // Determine account type using enhanced logic that considers account name
            var accountType = QboAccountTypeMapper.DetermineAccountType(category, accountInfo.QboAccountName, exportedAccount);

            // Try to find matching existing account
            var matchingAccount = _accountCreationStage.FindMatchingAccount(accountInfo, existingAccounts);

            // QBO migrations typically include historical transactions that already have balances
            // Users don't need an opening balance adjustment - just do a straight import
            // Exclude ExpenseOrIncome, Equity, None, and NonPosting account types (system accounts)
            // By default, keep accounts with transactions unselected so users can review/select deliberately
            var ignoreCategories = new[] { QboAccountCategory.ExpenseOrIncome, QboAccountCategory.Equity, QboAccountCategory.None, QboAccountCategory.NonPosting };
            // Only accounts with at least one transaction and a non-system category start
            // selected; every other account must be chosen by hand.
            bool shouldBeSelected = accountInfo.TransactionCount > 0 &&
                                    !ignoreCategories.Contains(category);

            _logger.LogDebug(
                "Creating mapping for {Account}: Category={Category}, Action={Action}, Type={Type}, Selected={Selected}, IsPrimary={IsPrimary}",
                accountInfo.QboAccountName,
                category,
                matchingAccount != null ? AccountMappingAction.MapToExisting : AccountMappingAction.CreateNew,
                accountType,
                shouldBeSelected,
                isPrimary);

            var mapping = new AccountMappingDto
            {
                QboAccountName = accountInfo.QboAccountName,
                AccountInfo = accountInfo with
                {
                    InferredCategory = category,
                    SuggestedAccountType = accountType,
                    CanSkip = canSkip,
                    IsPrimaryAccount = isPrimary,
                    ExportedBalance = exportedAccount?.Balance
                },
                IsSelected = shouldBeSelected,
                Action = matchingAccount != null ? AccountMappingAction.MapToExisting : AccountMappingAction.CreateNew,
                NewAccountName = accountInfo.QboAccountName,
                NewAccountType = accountType,
                TransactionCountToImport = accountInfo.TransactionsInAccountColumn, // Only Account column transactions
                OpeningBalance = decimal.Zero,
                FlipSign = false // Will be determined when importing based on account type
            };

            if (matchingAccount != null)
            {
                mapping.ExistingAccountId = matchingAccount.Id;
                mapping.ExistingAccountName = matchingAccount.Name;
            }
            else
            {
                // A new account opens on its first transaction date, or today when the analysis
                // found none.
                mapping.OpeningDate = accountInfo.FirstTransactionDate ?? DateOnly.FromDateTime(DateTime.Today);
            }

            mappings.Add(mapping);
        }

        return mappings;
    }

    /// <summary>
    /// Create default category mappings from the analysis
    /// </summary>
    public async Task<IReadOnlyList<CategoryMappingDto>> CreateDefaultCategoryMappingsAsync(
        QboMigrationAnalysisDto analysis,
        CancellationToken cancellationToken = default)
    {
        var existingCategories = await _categoryCreationStage.GetExistingCategoriesAsync(cancellationToken);
        var analyzer = new QboCategoryAnalyzer();
        return analyzer.CreateMappings(analysis.Categories, existingCategories);
    }

    /// <summary>
    /// Generate migration preview for Transaction Detail report
    /// </summary>
    public async Task<MigrationPreviewDto> GenerateTransactionDetailPreviewAsync(
        string transactionsFilePath,
        string accountsFilePath,
        IReadOnlyList<AccountMappingDto> accountMappings,
        IReadOnlyList<CategoryMappingDto> categoryMappings,
        PayeeOptionsDto payeeOptions,
        CancellationToken cancellationToken = default)
    {
        var analysis = await AnalyzeTransactionDetailFileAsync(
            transactionsFilePath,
            accountsFilePath,
            cancellationToken);

        var selectedAccounts = accountMappings.Where(a => a.IsSelected).ToList();
        var newAccounts = selectedAccounts.Count(a => a.Action == AccountMappingAction.CreateNew);
        var existingAccounts = selectedAccounts.Count(a => a.Action == AccountMappingAction.MapToExisting);

        var newCategories = categoryMappings.Count(c => c.Action == CategoryMappingAction.CreateNew);
        var existingCategories = categoryMappings.Count(c => c.Action == CategoryMappingAction.MapToExisting);

        var totalTransactions = selectedAccounts.Sum(a => a.TransactionCountToImport);

        var accountPreviews = selectedAccounts.Select(a =>
        {
            // Get raw balance and fields from source
            var credits = a.AccountInfo.TotalDebits;  // Raw credits (deposits)
            var debits = a.AccountInfo.TotalCredits;  // Raw debits (spending)
            var balance = a.AccountInfo.ExportedBalance ?? a.AccountInfo.SignCorrectedBalance;

            // CRITICAL: Swap fields to match actual transaction storage after flip
            if ((a.AccountInfo.InferredCategory is QboAccountCategory.CreditCard or QboAccountCategory.Loan) != a.FlipSign)
            {
                (credits, debits) = (debits, credits);
                balance = -balance;
            }

            return new AccountPreviewDto
            {
                QboAccountName = a.QboAccountName,
                RenlaRaAccountName = a.Action == AccountMappingAction.MapToExisting
                    ? a.ExistingAccountName ?? a.QboAccountName
                    : a.NewAccountName!,
                IsNewAccount = a.Action == AccountMappingAction.CreateNew,
                TransactionCount = a.TransactionCountToImport,
                TotalDeposits = credits,
                TotalWithdrawals = debits,
                Balance = balance,
                FlipSign = a.FlipSign
            };
        }).ToList();

        // Get actual sample transactions for preview
        var sampleTransactions = await GetSampleTransactionDetailTransactionsAsync(
            transactionsFilePath, selectedAccounts, 5, cancellationToken);

        var validator = new QboMigrationValidator();
        var issues = validator.Validate(accountMappings, categoryMappings, analysis);

        return new MigrationPreviewDto
        {
            StartDate = analysis.StartDate,
            EndDate = analysis.EndDate,
            TotalTransactions = totalTransactions,
            DuplicateCount = 0, // Duplicate detection happens during import based on Import IDs
            NewAccountCount = newAccounts,
            ExistingAccountCount = existingAccounts,
            NewCategoryCount = newCategories,
            ExistingCategoryCount = existingCategories,
            NewPayeeCount = payeeOptions.AutoCreatePayees ? analysis.UniquePayeeCount : 0,
            AccountPreviews = accountPreviews,
            SampleTransactions = sampleTransactions,
            ValidationIssues = issues
        };
    }

    /// <summary>
    /// Execute the migration for Transaction Detail report format
    /// </summary>
    public async Task<MigrationResultDto> ExecuteTransactionDetailMigrationAsync(
        string transactionsFilePath,
        string accountsFilePath,
        IReadOnlyList<AccountMappingDto> accountMappings,
        IReadOnlyList<CategoryMappingDto> categoryMappings,
        PayeeOptionsDto payeeOptions,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Starting QBO migration");
        ReportProgress(progress, MigrationPhase.CreatingAccounts, 0, "Creating accounts...");

        var startTime = DateTime.UtcNow;
        var errors = new List<string>();
        var accountsCreated = new List<CreatedAccountDto>();
        var categoriesCreated = new List<CreatedCategoryDto>();
        var accountResults = new List<AccountImportResultDto>();

        try
        {
            // Step 1: Create accounts using COA sub-service
            var accountCreationResult = await _accountCreationStage.CreateAccountsAsync(accountMappings, progress, cancellationToken);
            var accountIdMap = accountCreationResult.AccountIdMap;
            accountsCreated.AddRange(accountCreationResult.AccountsCreated);

            ReportProgress(progress, MigrationPhase.CreatingCategories, 20, "Creating categories...");

            // Step 2: Create categories using COA sub-service
            var categoryCreationResult = await _categoryCreationStage.CreateCategoriesAsync(categoryMappings, progress, cancellationToken);
            var categoryIdMap = categoryCreationResult.CategoryIdMap;
            categoriesCreated.AddRange(categoryCreationResult.CategoriesCreated);

            // Step 2.5: Create payees if auto-create is enabled
            int payeesCreated = 0;
            if (payeeOptions.AutoCreatePayees)
            {
                ReportProgress(progress, MigrationPhase.CreatingPayees, 30, "Creating payees...");

                // Re-analyze file to get unique payees
                var analysis = await _transactionDetailAnalyzer.AnalyzeFileAsync(transactionsFilePath, accountsFilePath, cancellationToken);

                // Create payees using Import sub-service
                payeesCreated = await _transactionImportStage.CreatePayeesAsync(analysis.Payees, categoryIdMap, payeeOptions, progress, cancellationToken);
            }

            // Step 2.6: Get AI-categorized category names (for transactions without QBO category)
            var aiCategorizedCategoryNames = categoryMappings
                .Where(m => m.Action == CategoryMappingAction.UseAI)
                .Select(m => m.QboCategoryName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            _logger.LogInformation("AI Categorization Mode: {Count} categories marked for AI out of {Total}. Transactions without a QBO category will {UseAI} use AI.",
                aiCategorizedCategoryNames.Count,
                categoryMappings.Count,
                aiCategorizedCategoryNames.Count > 0 ? "also" : "NOT");

            ReportProgress(progress, MigrationPhase.ImportingTransactions, 40, "Importing transactions...");

            // Step 3: Import transactions from Transaction Detail file
            // Use categories not marked for AI
            var (results, transactionsForAI, transactionsToSetCleared, transactionsToSetReconciled, transferPairsToLink) = await ImportTransactionDetailTransactionsAsync(
                transactionsFilePath, accountMappings, accountIdMap, categoryIdMap, aiCategorizedCategoryNames, progress, cancellationToken);

            // Step 3.5: Run AI categorization if any transactions have AI fallback
            if (transactionsForAI.Count > 0)
            {
                ReportProgress(progress, MigrationPhase.ImportingTransactions, 85,
                    $"AI categorizing {transactionsForAI.Count} transactions...",
                    isAiProcessing: true,
                    aiProviderStatus: "Starting AI categorization...",
                    aiCurrentItem: 0,
                    aiTotalItems: transactionsForAI.Count);

                try
                {
                    // Create progress reporter for AI categorization
                    var aiProgress = new Progress<AiCategorizationProgress>(p =>
                    {
                        ReportProgress(progress, MigrationPhase.ImportingTransactions,
                            85 + (p.TotalItems > 0 ? p.CurrentItem * 4 / p.TotalItems : 0), // 85-89% range for AI categorization
                            "AI categorizing transactions...",
                            isAiProcessing: true,
                            aiProviderStatus: p.ProviderName ?? "AI Processing",
                            aiCurrentItem: p.CurrentItem,
                            aiTotalItems: p.TotalItems,
                            aiCurrentPayee: p.PayeeName);
                    });

                    var autoCatCommand = new AutoCategorizeTransactionsCommand(
                        TransactionIds: transactionsForAI.Keys.ToList(),
                        Progress: aiProgress);

                    await _mediator.Send(autoCatCommand, cancellationToken);

                    _logger.LogInformation("AI categorized {Count} transactions", transactionsForAI.Count);

                    // Clear change tracker so AI's context doesn't interfere
                    _unitOfWork.ClearChangeTracker();

                    _logger.LogInformation("Skipping QBO fallback categories - user selected 'Let AI Categorize'. " +
                        "Uncategorized transactions will have AI suggestions for manual review.");

                    ReportProgress(progress, MigrationPhase.ImportingTransactions, 89,
                        $"AI categorization complete for {transactionsForAI.Count} transactions");
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "AI categorization failed for some transactions");
                    errors.Add($"AI categorization partially failed: {ex.Message}");
                }
            }

            // Step 3.7: Apply transaction status (Cleared, Reconciled)
            var reconciledCount = transactionsToSetReconciled.Values.Sum(list => list.Count);
            if (transactionsToSetCleared.Count > 0 || reconciledCount > 0)
            {
                _logger.LogInformation("Applying transaction status: {Cleared} cleared, {Reconciled} reconciled",
                    transactionsToSetCleared.Count, reconciledCount);
                ReportProgress(progress, MigrationPhase.ImportingTransactions, 89,
                    $"Applying transaction status ({transactionsToSetCleared.Count} cleared, {reconciledCount} reconciled)...");

                var statusUpdateCount = 0;

                // Set Cleared status
                foreach (var txnId in transactionsToSetCleared)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        var transaction = await _transactionRepository.GetByIdAsync(txnId, cancellationToken);
                        if (transaction != null)
                        {
                            transaction.Clear();
                            statusUpdateCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to set Cleared status for transaction {TransactionId}", txnId.Value);
                    }
                }

                // Set Reconciled status
                foreach (var (accountId, txnIds) in transactionsToSetReconciled)
                {
                    foreach (var txnId in txnIds)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        try
                        {
                            var transaction = await _transactionRepository.GetByIdAsync(txnId, cancellationToken);
                            if (transaction != null)
                            {
                                // Reconcile transitions from Pending directly to Reconciled
                                transaction.Reconcile();
                                statusUpdateCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to set Reconciled status for transaction {TransactionId}", txnId.Value);
                        }
                    }
                }

                // Save status updates
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                _logger.LogInformation("Applied status updates to {Count} transactions", statusUpdateCount);
            }

            // Step 4: Recalculate all account balances after import to ensure correct state
            ReportProgress(progress, MigrationPhase.FinalizingBalances, 90, "Recalculating account balances...");
            _logger.LogInformation("Recalculating all account balances after import");

            // Balances are recalculated after status changes and links, so the per-account
            // balances below read final stored data.
            var recalculatedCount = await _accountBalanceService.RecalculateAllBalancesAsync(cancellationToken);
            _logger.LogInformation("Updated balances for {Count} accounts", recalculatedCount);

            // Step 5: Build results
            ReportProgress(progress, MigrationPhase.FinalizingBalances, 95, "Building results...");

            foreach (var mapping in accountMappings.Where(m => m.IsSelected))
            {
                // TransactionImportResult names come from selected mappings, so a missing result
                // reports zeros.
                var result = results.FirstOrDefault(r => r.AccountName == mapping.QboAccountName);
                var accountId = accountIdMap.GetValueOrDefault(mapping.QboAccountName);

                decimal calculatedBalance = default;
                // Guid.Empty marks an account that never received an id; its final balance stays
                // 0.
                if (accountId != Guid.Empty)
                {
                    calculatedBalance = await _accountBalanceService.CalculateBalanceAsync(new AccountId(accountId), cancellationToken);
                }

                accountResults.Add(new AccountImportResultDto
                {
                    AccountName = mapping.Action == AccountMappingAction.MapToExisting
                        ? mapping.ExistingAccountName ?? mapping.QboAccountName
                        : mapping.NewAccountName!,
                    AccountId = accountId,
                    IsNewAccount = mapping.Action == AccountMappingAction.CreateNew,
                    TransactionsImported = result?.TransactionsImported ?? 0,
                    DuplicatesSkipped = result?.DuplicatesSkipped ?? 0,
                    Errors = result?.Errors ?? 0,
                    FinalBalance = calculatedBalance
                });
            }

            ReportProgress(progress, MigrationPhase.Complete, 100, "Import complete!");
            _logger.LogInformation("QBO migration completed successfully");

            return new MigrationResultDto
            {
                Success = true,
                TransactionsImported = accountResults.Sum(r => r.TransactionsImported),
                DuplicatesSkipped = accountResults.Sum(r => r.DuplicatesSkipped),
                ErrorCount = errors.Count + accountResults.Sum(r => r.Errors),
                AccountsCreated = accountsCreated,
                CategoriesCreated = categoriesCreated,
                PayeesCreated = payeesCreated,
                AccountResults = accountResults,
                Errors = errors,
                Duration = DateTime.UtcNow - startTime
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Transaction Detail migration failed");
            ReportProgress(progress, MigrationPhase.Failed, 0, $"Failed: {ex.Message}");

            return new MigrationResultDto
            {
                Success = false,
                Errors = [ex.Message],
                Duration = DateTime.UtcNow - startTime
            };
        }
    }

    /// <summary>
    /// Import transactions from a Transaction Detail report format file
    /// </summary>
    private async Task<(List<TransactionImportResult> Results, Dictionary<Guid, string> TransactionsForAI, List<TransactionId> TransactionsToSetCleared, Dictionary<Guid, List<TransactionId>> TransactionsToSetReconciled, List<(TransactionId First, TransactionId Second)> TransactionsPairsToLink)> ImportTransactionDetailTransactionsAsync(
        string transactionsFilePath,
        IReadOnlyList<AccountMappingDto> accountMappings,
        Dictionary<string, Guid> accountIdMap,
        Dictionary<string, Guid> categoryIdMap,
        IReadOnlySet<string> useAiCategories,
        IProgress<MigrationProgressDto>? progress,
        CancellationToken cancellationToken)
    {
        // Invoice rows are dropped before import.
        var excludedTransactionTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Invoice"
        };

        var results = new Dictionary<string, TransactionImportResult>(StringComparer.OrdinalIgnoreCase);
        var transactionsForAI = new Dictionary<Guid, string>(); // transactionId -> QBO category name
        // Transactions are imported only for selected accounts, matched case-insensitively against
        // the parser's AccountName.
        var selectedAccountNames = accountMappings.Where(m => m.IsSelected).Select(m => m.QboAccountName).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Build set of account names that can have transfers (based on Account column type)
        // Include both BankAccount AND CreditCard types
        var transferableAccountTypes = new HashSet<QboAccountCategory>
        {
            QboAccountCategory.BankAccount,
            QboAccountCategory.CreditCard
        };
        var allAccountNames = accountMappings
            .Where(m => transferableAccountTypes.Contains(m.AccountInfo.InferredCategory))
            .Select(m => m.QboAccountName)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        _logger.LogInformation("Importing from {Count} selected Bank/CC accounts: {Accounts}",
            selectedAccountNames.Count, string.Join(", ", selectedAccountNames.Take(10)));
        _logger.LogInformation("Transfer detection using {Count} Bank/Credit Card accounts: {Accounts}",
            allAccountNames.Count, string.Join(", ", allAccountNames.Take(15)));

        ReportProgress(progress, MigrationPhase.ImportingTransactions, 40, "Parsing transaction file...");

        // Parse the transaction file using the existing parser
        await using var stream = File.OpenRead(transactionsFilePath);

        var options = new ImportOptionsDto
        {
            DetectDuplicates = true,
            AutoCategorize = false, // We handle categorization ourselves
        };

        var parsedTransactions = await _transactionDetailParser.ParseAsync(stream, options, cancellationToken);

        // Filter to only Bank and Credit Card accounts that are selected for import
        // Use AccountName since the Transaction Detail parser sets that instead of QboAccountName
        var validTransactions = parsedTransactions
            .Where(t => t.IsValid &&
                       t.Date.HasValue &&
                       !string.IsNullOrWhiteSpace(t.AccountName) &&
                       selectedAccountNames.Contains(t.AccountName) &&
                       !excludedTransactionTypes.Contains(t.TransactionType ?? ""))
            .ToList();

        // Diagnostic logging: count accounts that were filtered out
        var filteredOutByAccount = parsedTransactions
            .Where(t => t.IsValid && t.Date.HasValue && !string.IsNullOrWhiteSpace(t.AccountName))
            .Count(t => !selectedAccountNames.Contains(t.AccountName!));

        var filteredOutByType = parsedTransactions
            .Count(t => excludedTransactionTypes.Contains(t.TransactionType ?? ""));

        _logger.LogInformation("IMPORT: {Total} parsed, {Valid} valid, {ExcludedAccount} excluded (not Bank/CC), {ExcludedType} excluded (Invoice type)",
            parsedTransactions.Count, validTransactions.Count, filteredOutByAccount, filteredOutByType);

        var total = validTransactions.Count;
        _logger.LogInformation("BATCH IMPORT: Processing {Count} transactions in batches of {BatchSize}", total, 500);
        ReportProgress(progress, MigrationPhase.ImportingTransactions, 42, $"Found {total:N0} transactions to import...");

        // Initialize results for each account
        foreach (var accountName in selectedAccountNames)
        {
            results[accountName] = new TransactionImportResult { AccountName = accountName };
        }

        // Initialize account progress
        var accountProgress = accountMappings
            .Where(m => m.IsSelected)
            .Select(a => new AccountProgressDto
            {
                AccountName = a.QboAccountName,
                TotalTransactions = a.TransactionCountToImport,
                TransactionsImported = 0,
                IsComplete = false
            })
            .ToList();

        // Validate that all accounts exist in the mapping
        ReportProgress(progress, MigrationPhase.ImportingTransactions, 43, "Validating accounts...");
        // Accounts whose mapped id no longer resolves are dropped here, and every row for them is
        // skipped without counting as imported.
        var validAccountIds = new HashSet<Guid>();
        foreach (var kvp in accountIdMap)
        {
            var existing = await _mediator.Send(new GetAccountByIdQuery(kvp.Value), cancellationToken);
            if (existing != null)
            {
                validAccountIds.Add(kvp.Value);
            }
            else
            {
                _logger.LogWarning("Account {Name} (ID: {Id}) not found in database - transactions will be skipped", kvp.Key, kvp.Value);
            }
        }
        _logger.LogInformation("Validated {Count}/{Total} accounts exist in database", validAccountIds.Count, accountIdMap.Count);

        // OPTIMIZATION: Bulk import ID check - query existing IDs once per account instead of once per transaction
        ReportProgress(progress, MigrationPhase.ImportingTransactions, 44, "Checking for duplicates...");
        var existingImportIdsByAccount = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var accountName in selectedAccountNames)
        {
            // Selected accounts without an id get no cache entry; their rows are skipped later at
            // the map lookup.
            if (accountIdMap.TryGetValue(accountName, out var accountId))
            {
                var importIdsForAccount = validTransactions
                    .Where(t => t.AccountName?.Equals(accountName, StringComparison.OrdinalIgnoreCase) == true &&
                               !string.IsNullOrWhiteSpace(t.ImportId))
                    .Select(t => t.ImportId!)
                    .ToList();

                if (importIdsForAccount.Count > 0)
                {
                    var existingIds = await _transactionRepository.GetExistingImportIdsAsync(
                        new AccountId(accountId), importIdsForAccount, cancellationToken);
                    existingImportIdsByAccount[accountName] = new HashSet<string>(existingIds, StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    existingImportIdsByAccount[accountName] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        // Track transactions needing AI categorization (keep entity reference, not just ID)
        var batchAiTransactions = new List<(Transaction txn, string? qboFallbackCategory)>();

        // BATCH OPTIMIZATION: Accumulate transactions and save in bulk
        const int BATCH_SIZE = 500; // Save every 500 transactions
        var batch = new List<Transaction>(BATCH_SIZE);
        var processed = 0;
        var batchNumber = 0;

        // Track transfers for linking - use amount-based matching instead of TransferId reference
        // Store by account + date + abs(amount) to match the opposite-sign transaction in the other account
        var pendingTransferLinks = new Dictionary<string, List<(TransactionId txnId, Guid accountId)>>(StringComparer.OrdinalIgnoreCase);
        var transferKeyPairCount = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); // Track how many transfer pairs matched per key
        var transferPairsToLink = new List<(TransactionId First, TransactionId Second)>();

        // Track transactions that need Cleared status (applied after save)
        var transactionsToSetCleared = new List<TransactionId>();
        // Track transactions that need Reconciled status (applied after save, per account)
        var transactionsToSetReconciled = new Dictionary<Guid, List<TransactionId>>();

        foreach (var parsed in validTransactions)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var accountName = parsed.AccountName!; // Already filtered to non-null names in LINQ query

            // Skipped rows still advance processed so the progress percentage reaches its end
            // value.
            if (!accountIdMap.TryGetValue(accountName, out var accountId))
            {
                _logger.LogDebug("[SKIP] Account not in map: Account={Account}, Date={Date}, Amount={Amount:C}",
                    accountName, parsed.Date, parsed.Amount);
                processed++;
                continue;
            }

            // Skip if account wasn't successfully created/found in the database
            if (!validAccountIds.Contains(accountId))
            {
                _logger.LogDebug("Skipping transaction - account {Name} not in database", accountName);
                processed++;
                continue;
            }

            // Present because results were seeded for every selected name, which is the same set
            // validTransactions was filtered on.
            var result = results[accountName];

            // Get the signed amount (should already be negative for debits, positive for credits)
            var amount = parsed.Amount ?? 0m;

            // Flip sign for CreditCard and Loan accounts per user's configured flip setting
            // Users set FlipSign=true to indicate their CSV has opposite sign convention
            // Business logic (migration service, analyzer) uses RenlaRa convention:
            //   Spending/Withdrawal = NEGATIVE, Deposit/Credit = POSITIVE
            var mapping = accountMappings.FirstOrDefault(m => m.QboAccountName.Equals(accountName, StringComparison.OrdinalIgnoreCase));
            var accountCategory = mapping?.AccountInfo.InferredCategory;
            var needsFlip = accountCategory is QboAccountCategory.CreditCard or QboAccountCategory.Loan;

            // If user's flip setting differs from the default for this account, flip the sign
            // Default: CreditCard=true (needs flip), BankAccount/Wallet=false (no flip)
            // User setting FlipSign=true means they want the flip applied
            if (needsFlip != (mapping?.FlipSign ?? false))
            {
                amount = -amount;
            }

            // Skip transactions with zero amounts (e.g., checks that were never cashed)
            if (amount == 0m)
            {
                _logger.LogDebug("[SKIP] Zero-amount transaction: Account={Account}, Date={Date}, Payee={Payee}",
                    accountName, parsed.Date, parsed.Payee);
                // Zero amounts are counted in DuplicatesSkipped, so that figure includes both
                // zero-amount rows and true duplicates.
                result.DuplicatesSkipped++;
                processed++;
                continue;
            }

            // Check for duplicate using cached import IDs (much faster than individual queries)
            if (!string.IsNullOrWhiteSpace(parsed.ImportId) &&
                existingImportIdsByAccount.TryGetValue(accountName, out var accountImportIds) &&
                accountImportIds.Contains(parsed.ImportId))
            {
                _logger.LogDebug("[SKIP] Duplicate import ID: Account={Account}, Date={Date}, Amount={Amount:C}, ImportId={ImportId}",
                    accountName, parsed.Date, amount, parsed.ImportId);
                result.DuplicatesSkipped++;
                processed++;
                continue;
            }

            // Check if this is a transfer - detect by comparing category to account names
            // This is more reliable than checking the "Transfer" flag which may be unreliable due to CSV column offsets
            var isTransfer = false;
            var transferDestAccount = parsed.TransferAccountName;

            // Primary detection: Check if CategoryPath matches an account name
            // In QBO/QuickBooks CSVs, transfers are indicated by: Account=X, Category=Y
            if (!string.IsNullOrWhiteSpace(parsed.CategoryPath))
            {
                // Check if the category value matches an account name (case-insensitive)
                if (allAccountNames.Contains(parsed.CategoryPath))
                {
                    isTransfer = true;
                    transferDestAccount = parsed.CategoryPath;
                    _logger.LogDebug("[TRANSFER DETECTED] Category '{Category}' matches account - this is a transfer",
                        parsed.CategoryPath);
                }
            }
            else if (parsed.IsTransfer && !string.IsNullOrWhiteSpace(parsed.TransferAccountName))
            {
                // Fallback: Trust parser's IsTransfer flag when category is empty
                // This handles formats where transfer info is in the TransferAccount field
                isTransfer = true;
                transferDestAccount = parsed.TransferAccountName;
            }

            // Build transfer tracking key for linking
            // Key is based on source account + destination account (normalized) + date + abs(amount)
            // This matches both sides of a transfer even though they have opposite signs
            // Example: both sides of a Checking/Savings transfer produce "Checking|Savings|20260102|6000.00"
            string? transferKey = null;
            TransactionId? transferPairId = null;

            if (isTransfer && !string.IsNullOrWhiteSpace(transferDestAccount))
            {
                // Normalize account pair (alphabetically ordered) so both directions produce same key
                var acct1 = accountName;
                var acct2 = transferDestAccount;
                // Ordering the two account names (OrdinalIgnoreCase) makes both sides produce the
                // same key: Checking->Savings and Savings->Checking both give "Checking|Savings".
                // Date and absolute amount with two decimals complete it, e.g.
                // "Checking|Savings|20260102|6000.00".
                var normalizedPair = string.Compare(acct1, acct2, StringComparison.OrdinalIgnoreCase) < 0
                    ? $"{acct1}|{acct2}"
                    : $"{acct2}|{acct1}";
                transferKey = $"{normalizedPair}|{parsed.Date:yyyyMMdd}|{Math.Abs(amount):F2}";

                // Check if matching transfer already created (from opposite account)
                if (pendingTransferLinks.TryGetValue(transferKey, out var pendingList))
                {
                    // Get the next available pending transaction from a DIFFERENT account
                    // This ensures we only match cross-account transfers, not same-account pairs
                    var availablePending = pendingList.FirstOrDefault(p => p.accountId != accountId);

                    // A default tuple from FirstOrDefault has a null txnId, meaning every pending
                    // entry under this key belongs to the current account; this side is then
                    // queued as another pending entry below.
                    if (availablePending.txnId != null)
                    {
                        transferPairId = availablePending.txnId;
                        // Each pending side is consumed once, so three equal transfers on the same
                        // day pair one-to-one in file order instead of all linking to the first.
                        pendingList.Remove(availablePending); // Mark as consumed

                        // Clean up empty lists
                        if (pendingList.Count == 0)
                        {
                            pendingTransferLinks.Remove(transferKey);
                        }

                        // TryGetValue leaves pairNum at 0 for a new key, so the first matched pair
                        // is logged as #1.
                        transferKeyPairCount.TryGetValue(transferKey, out var pairNum);
                        transferKeyPairCount[transferKey] = pairNum + 1;

                        _logger.LogDebug("[TRANSFER] Found cross-account pair #{PairNum}: {Account} <-> {DestAccount}, Date={Date}, Amount={Amount:C}",
                            pairNum + 1, accountName, transferDestAccount, parsed.Date, amount);
                    }
                    else
                    {
                        // All pending transactions are from the same account - wait for opposite side
                        _logger.LogDebug("[TRANSFER] Same-account pending exists, waiting for cross-account side: {Account}, Date={Date}, Amount={Amount:C} (pending count: {Count})",
                            accountName, parsed.Date, amount, pendingList.Count);
                    }
                }
                else
                {
                    _logger.LogDebug("[TRANSFER] First side: {Account} -> {DestAccount}, Date={Date}, Amount={Amount:C}",
                        accountName, transferDestAccount, parsed.Date, amount);
                }
            }

            // Look up category
            CategoryId? categoryId = null;
            bool shouldUseAI = false; // Track if this transaction needs AI categorization
            string? qboFallbackCategory = null; // Store QBO category for fallback if AI doesn't categorize

            if (!isTransfer)
            {
                var categoryPath = parsed.CategoryPath;
                var hasCategoryPath = !string.IsNullOrWhiteSpace(categoryPath);
                var categoryIsAiCategorized = hasCategoryPath && useAiCategories.Contains(categoryPath!);

                // Store the QBO category for fallback
                qboFallbackCategory = categoryPath;

                // Determine if this transaction should use AI:
                // - If category exists AND is marked for AI → AI
                // - If NO category exists AND any category is marked for AI → AI (user said "Let AI Categorize")
                if (categoryIsAiCategorized || (!hasCategoryPath && useAiCategories.Count > 0))
                {
                    shouldUseAI = true;
                    // Don't set categoryId - leave uncategorized for AI processing
                }
                else if (hasCategoryPath)
                {
                    // Category is NOT marked for AI → use QBO category directly
                    var categoryIdValue = QboCategoryMatcher.FindWithFlexibleMatch(categoryIdMap, categoryPath!);

                    // If still not found, create category on-the-fly (QBO-as-source philosophy - never lose user data)
                    if (categoryIdValue == null)
                    {
                        // A category missing from the map is created on demand; the stage may add
                        // it to categoryIdMap, and when the result is still null the transaction
                        // stays uncategorized.
                        categoryIdValue = await _transactionImportStage.CreateCategoryOnTheFlyAsync(categoryIdMap, categoryPath!, cancellationToken);
                    }

                    if (categoryIdValue != null)
                    {
                        categoryId = new CategoryId(categoryIdValue.Value);
                    }
                }
            }
            // For transfers, don't set a category - transfers use TransferAccountId instead

            // Build payee name - prefer actual Payee, fall back to Memo or transaction type
            var payeeName = GetBestPayeeName(parsed);

            // Use the parsed import ID or generate one
            var importId = parsed.ImportId ?? $"QBO-{parsed.Date:yyyyMMdd}-{Guid.NewGuid():N}";

            // Display name: for transfers, show the transfer description; otherwise the payee
            var displayPayeeName = payeeName;
            if (isTransfer && !string.IsNullOrWhiteSpace(transferDestAccount))
            {
                // Sign after any flip decides direction: negative reads as money leaving toward
                // the destination account.
                displayPayeeName = amount < 0
                    ? $"Transfer to {transferDestAccount}"
                    : $"Transfer from {transferDestAccount}";
            }

            _logger.LogDebug("[TXN CREATE] AccountName={AccountName}, AccountId={AccountId}, Date={Date}, Amount={Amount:C}, Payee={Payee}",
                accountName, accountId, parsed.Date, amount, displayPayeeName);

            // Create transaction from the imported data
            var transaction = Transaction.CreateFromImport(
                new AccountId(accountId),
                parsed.Date!.Value,
                Money.USD(amount),
                payeeName,              // payeeOverride
                displayPayeeName,       // displayPayee
                importId,               // importId
                "QBO-Migration",        // importSource
                isTransfer ? (TransactionCode?)TransactionCode.Transfer : null,
                parsed.Memo
            );

            // Track transfer for linking after entity has ID
            if (isTransfer && !string.IsNullOrWhiteSpace(transferKey))
            {
                if (transferPairId != null)
                {
                    // This transaction completes a transfer pair
                    transferPairsToLink.Add((transferPairId, transaction.Id));
                    _logger.LogDebug("[TRANSFER PAIR QUEUED] {TxnId} <-> {PairId}", transaction.Id.Value, transferPairId.Value);
                }
                else
                {
                    // This is the first side - store it for potential matching
                    if (!pendingTransferLinks.TryGetValue(transferKey, out var list))
                    {
                        list = [];
                        pendingTransferLinks[transferKey] = list;
                    }
                    list.Add((transaction.Id, accountId));
                }
                // TransferAccountId will be set after linking via LinkAsTransfer()
            }
            else if (categoryId != null)
            {
                // Non-transfer with category - set inline
                transaction.Categorize(categoryId, CategorySource.Manual);
            }

            // Set check number if available
            if (!string.IsNullOrWhiteSpace(parsed.CheckNumber))
            {
                transaction.SetCheckNumber(parsed.CheckNumber);
            }

            // Handle cleared status from QBO export
            // Queue status updates to be applied after SaveChangesAsync (transaction may not have ID yet)
            if (!string.IsNullOrWhiteSpace(parsed.ClearedStatus))
            {
                var status = parsed.ClearedStatus.Trim();
                if (status.Equals("Cleared", StringComparison.OrdinalIgnoreCase) ||
                    status.Equals("C", StringComparison.OrdinalIgnoreCase) ||
                    status.Equals("Clr", StringComparison.OrdinalIgnoreCase))
                {
                    // Status ids are only queued; they are applied after import because the change
                    // tracker is cleared after each batch.
                    transactionsToSetCleared.Add(transaction.Id);
                    _logger.LogDebug("[STATUS] Transaction {TxnId} marked for Cleared status (QBO value: '{Status}')",
                        transaction.Id.Value, status);
                }
                else if (status.Equals("Reconciled", StringComparison.OrdinalIgnoreCase) ||
                         status.Equals("R", StringComparison.OrdinalIgnoreCase) ||
                         status.Equals("Rec", StringComparison.OrdinalIgnoreCase))
                {
                    if (!transactionsToSetReconciled.TryGetValue(accountId, out var txnList))
                    {
                        txnList = [];
                        transactionsToSetReconciled[accountId] = txnList;
                    }
                    txnList.Add(transaction.Id);
                    _logger.LogDebug("[STATUS] Transaction {TxnId} marked for Reconciled status (QBO value: '{Status}')",
                        transaction.Id.Value, status);
                }
                else if (!status.Equals("Uncleared", StringComparison.OrdinalIgnoreCase) &&
                         !status.Equals("U", StringComparison.OrdinalIgnoreCase) &&
                         !status.Equals("P", StringComparison.OrdinalIgnoreCase) &&
                         !status.Equals("Pending", StringComparison.OrdinalIgnoreCase))
                {
                    // Any value not recognized as cleared, reconciled, or pending logs a warning
                    // and leaves the default status.
                    _logger.LogWarning("[STATUS] Unknown ClearedStatus value '{Status}' for transaction {TxnId}, defaulting to Pending",
                        status, transaction.Id.Value);
                }
                // Uncleared/Pending/U/P/empty = leave as Pending (default)
            }

            // Add to batch instead of saving immediately
            batch.Add(transaction);

            // Track if transaction needs AI categorization
            if (shouldUseAI)
            {
                batchAiTransactions.Add((transaction, qboFallbackCategory));
            }

            // Update import ID cache with new import ID
            if (!string.IsNullOrWhiteSpace(parsed.ImportId))
            {
                // Adding the id after use makes a repeated ImportId later in the same file count
                // as a duplicate. Accounts without a cache entry are skipped by the
                // null-conditional.
                existingImportIdsByAccount.GetValueOrDefault(accountName)?.Add(parsed.ImportId);
            }

            result.TransactionsImported++;
            result.FinalBalance += amount;
            processed++;

            // Save batch when we reach BATCH_SIZE
            if (batch.Count >= BATCH_SIZE)
            {
                batchNumber++;
                // Runs after the import ID cache and result counters are updated, so a thrown
                // batch error aborts the whole import with earlier batches already committed.
                await SaveBatchAsync(batch, batchAiTransactions, transactionsForAI, cancellationToken);

                // Update progress
                var overallProgress = 45 + (40 * processed / Math.Max(1, total));
                UpdateAccountProgress(accountProgress, results);
                ReportProgress(progress, MigrationPhase.ImportingTransactions, overallProgress,
                    $"Saved batch {batchNumber} ({processed:N0}/{total:N0} transactions)",
                    processed, total, accountProgress);

                batch.Clear();
                batchAiTransactions.Clear();
            }

            // Clear per-transaction variables for next iteration
            transferKey = null;
            transferPairId = null;
            categoryId = null;
            qboFallbackCategory = null;
        } // End of foreach

        // Save any remaining transactions in the final batch
        if (batch.Count > 0)
        {
            batchNumber++;
            await SaveBatchAsync(batch, batchAiTransactions, transactionsForAI, cancellationToken);

            UpdateAccountProgress(accountProgress, results);
            // The final batch reports 85 directly, since a partial batch never reaches the in-loop
            // progress update.
            ReportProgress(progress, MigrationPhase.ImportingTransactions, 85,
                $"Saved final batch ({processed:N0}/{total:N0} transactions)",
                processed, total, accountProgress);
        }

        _logger.LogInformation("BATCH IMPORT COMPLETE: {Imported} transactions in {Batches} batches",
            results.Values.Sum(r => r.TransactionsImported), batchNumber);

        // Link transfer pairs after all transactions are saved
        if (transferPairsToLink.Count > 0)
        {
            _logger.LogInformation("Linking {Count} transfer pairs...", transferPairsToLink.Count);
            ReportProgress(progress, MigrationPhase.ImportingTransactions, 87, $"Linking {transferPairsToLink.Count} transfer pairs...");

            foreach (var (firstId, secondId) in transferPairsToLink)
            {
                try
                {
                    // Both entities are reloaded since batch saves detached them; one failed pair
                    // is logged and does not stop the other links.
                    var first = await _transactionRepository.GetByIdAsync(firstId, cancellationToken);
                    var second = await _transactionRepository.GetByIdAsync(secondId, cancellationToken);

                    if (first != null && second != null)
                    {
                        first.LinkAsTransfer(secondId);
                        second.LinkAsTransfer(firstId);
                        _logger.LogDebug("[TRANSFER LINKED] {First} <-> {Second}", firstId.Value, secondId.Value);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to link transfer pair {First} <-> {Second}", firstId.Value, secondId.Value);
                }
            }

            // A single save commits every link, including pairs where only one side could be
            // loaded and updated.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            _logger.LogInformation("Transfer pairs linked successfully");
        }

        return (results.Values.ToList(), transactionsForAI, transactionsToSetCleared, transactionsToSetReconciled, transferPairsToLink);
    }

    /// <summary>
    /// Save a batch of transactions to the database
    /// </summary>
    private async Task SaveBatchAsync(
        List<Transaction> batch,
        List<(Transaction txn, string? fallbackCategory)> aiTransactions,
        Dictionary<Guid, string> transactionsForAI,
        CancellationToken cancellationToken)
    {
        // Callers already guard against empty batches; the return keeps an empty call from hitting
        // the database.
        if (batch.Count == 0) return;

        try
        {
            // Save entire batch at once
            await _transactionRepository.AddRangeAsync(batch, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // Track AI transactions after save (IDs are now populated)
            foreach (var (txn, fallback) in aiTransactions)
            {
                // Ids are read only after SaveChangesAsync; the fallback may be null when the
                // transaction had no category path, despite the non-null dictionary value type.
                transactionsForAI[txn.Id.Value] = fallback!;
            }

            // Clear change tracker to prevent memory buildup
            _unitOfWork.ClearChangeTracker();
        }
        catch (Exception ex)
        {
            // Log sample transaction details
            foreach (var sample in batch.Take(5))
            {
                _logger.LogError("Sample transaction in failed batch: AccountId={AccountId}, CategoryId={CategoryId}, Date={Date}, Amount={Amount}, Payee={Payee}",
                    sample.AccountId.Value,
                    sample.CategoryId?.Value,
                    sample.Date,
                    sample.Amount.Amount,
                    sample.PayeeDisplayName);
            }

            // Wraps and rethrows so the outer migration catch reports failure; partially saved
            // earlier batches are not rolled back.
            throw new InvalidOperationException($"Failed to save batch of {batch.Count} transactions", ex);
        }
    }

    /// <summary>
    /// Update account progress from results
    /// </summary>
    private static void UpdateAccountProgress(
        List<AccountProgressDto> accountProgress,
        Dictionary<string, TransactionImportResult> results)
    {
        for (int i = 0; i < accountProgress.Count; i++)
        {
            var prog = accountProgress[i];
            if (results.TryGetValue(prog.AccountName, out var result))
            {
                accountProgress[i] = prog with
                {
                    TransactionsImported = result.TransactionsImported,
                    IsComplete = result.TransactionsImported >= prog.TotalTransactions
                };
            }
        }
    }

    /// <summary>
    /// Get sample transactions for preview from Transaction Detail file
    /// </summary>
    private async Task<List<TransactionPreviewDto>> GetSampleTransactionDetailTransactionsAsync(
        string transactionsFilePath,
        IReadOnlyList<AccountMappingDto> selectedAccounts,
        int count,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = File.OpenRead(transactionsFilePath);

            var options = new ImportOptionsDto();

            var parsedTransactions = await _transactionDetailParser.ParseAsync(stream, options, cancellationToken);

            var selectedAccountNames = selectedAccounts.Select(a => a.QboAccountName).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Build lookup by account name for flip sign determination
            var accountLookup = selectedAccounts.ToDictionary(a => a.QboAccountName, a => a, StringComparer.OrdinalIgnoreCase);

            // Parses the whole file but keeps only the first count matching rows in file order,
            // not a spread across accounts.
            return parsedTransactions
                .Where(t => t.IsValid && t.Date.HasValue && selectedAccountNames.Contains(t.AccountName ?? ""))
                .Take(count)
                .Select(t =>
                {
                    // Get the signed amount (should already be negative for debits)
                    var amount = t.Amount ?? 0m;

                    // Flip sign for CreditCard and Loan accounts per user's configured flip setting
                    // Users set FlipSign=true to indicate their CSV has opposite sign convention
                    // Business logic (migration service, analyzer) uses RenlaRa convention:
                    //   Spending/Withdrawal = NEGATIVE, Deposit/Credit = POSITIVE
                    if (accountLookup.TryGetValue(t.AccountName ?? "", out var mapping))
                    {
                        var accountCategory = mapping.AccountInfo.InferredCategory;
                        var needsFlip = accountCategory is QboAccountCategory.CreditCard or QboAccountCategory.Loan;

                        // If user's flip setting differs from the default for this account, flip the sign
                        if (needsFlip != mapping.FlipSign)
                        {
                            amount = -amount;
                        }
                    }

                    return new TransactionPreviewDto
                    {
                        Date = t.Date!.Value,
                        AccountName = t.AccountName ?? "Unknown",
                        Payee = t.Payee ?? "Unknown",
                        Amount = amount,
                        Category = t.CategoryPath,
                        Memo = t.Memo
                    };
                })
                .ToList();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get sample transactions");
            return [];
        }
    }

    private class TransactionImportResult
    {
        public required string AccountName { get; init; }
        public int TransactionsImported { get; set; }
        public int DuplicatesSkipped { get; set; }
        public int Errors { get; set; }
        public decimal FinalBalance { get; set; }
    }

    /// <summary>
    /// Report progress
    /// </summary>
    private void ReportProgress(
        IProgress<MigrationProgressDto>? progress,
        MigrationPhase phase,
        int overallProgress,
        string operation,
        int itemsProcessed = 0,
        int totalItems = 0,
        IReadOnlyList<AccountProgressDto>? accountProgress = null,
        string? currentAccountName = null,
        bool isAiProcessing = false,
        string? aiProviderStatus = null,
        int aiCurrentItem = 0,
        int aiTotalItems = 0,
        string? aiCurrentPayee = null)
    {
        progress?.Report(new MigrationProgressDto
        {
            Phase = phase,
            OverallProgress = overallProgress,
            PhaseProgress = totalItems > 0 ? (itemsProcessed * 100 / totalItems) : 0,
            CurrentOperation = operation,
            ItemsProcessed = itemsProcessed,
            TotalItems = totalItems,
            AccountProgress = accountProgress ?? [],
            CurrentAccountName = currentAccountName,
            IsAiProcessing = isAiProcessing,
            AiProviderStatus = aiProviderStatus,
            AiCurrentItem = aiCurrentItem,
            AiTotalItems = aiTotalItems,
            AiCurrentPayee = aiCurrentPayee
        });
    }

    /// <summary>
    /// Get the best available payee name for a transaction, prioritizing:
    /// 1. Payee field (if available)
    /// 2. Memo field (stripped of extra details)
    /// 3. Last category segment (e.g., "Leasing" from "Transportation:Auto:Leasing")
    /// 4. Transaction Type
    /// 5. "Unknown"
    /// </summary>
    private static string GetBestPayeeName(ParsedTransaction parsed)
    {
        // 1. If we have a Payee field, use it
        if (!string.IsNullOrWhiteSpace(parsed.Payee))
        {
            return parsed.Payee.Trim();
        }

        // 2. If Memo has content, hoist it to top-level payee
        if (!string.IsNullOrWhiteSpace(parsed.Memo))
        {
            var memoText = parsed.Memo.Trim();

            // Use memo as-is if it's reasonably short (<= 100 chars)
            if (memoText.Length <= 100)
            {
                return memoText;
            }

            // If memo is very long, try to extract a meaningful payee
            var firstPart = memoText.Split([',', '-', ';', '|'], 2)[0].Trim();
            if (firstPart.Length > 0 && firstPart.Length <= 50)
            {
                return firstPart;
            }

            // Otherwise truncate long memo
            return memoText[..Math.Min(50, memoText.Length)] + "...";
        }

        // 3. Extract last category segment as payee (e.g., "Leasing" from "Transportation:Auto:Leasing")
        if (!string.IsNullOrWhiteSpace(parsed.CategoryPath))
        {
            var categorySegments = parsed.CategoryPath.Split(':');
            var lastSegment = categorySegments.Last().Trim();

            // Only use if it's not empty
            if (!string.IsNullOrWhiteSpace(lastSegment))
            {
                // Format with brackets to indicate it was derived from category
                return $"[{lastSegment}]";
            }
        }

        // 4. Fall back to Transaction Type
        if (!string.IsNullOrWhiteSpace(parsed.TransactionType))
        {
            return $"[{parsed.TransactionType.Trim()}]";
        }

        // 5. Last resort
        return "Unknown";
    }
}
