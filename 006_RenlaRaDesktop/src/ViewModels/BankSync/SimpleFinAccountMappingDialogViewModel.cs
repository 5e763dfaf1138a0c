using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Records;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using AccountType = RenlaRa.Domain.Accounts.AccountType;

namespace RenlaRa.Desktop.ViewModels.BankSync;

public partial class SimpleFinAccountMappingDialogViewModel : ViewModelBase
{
    private readonly IScopedMediator _mediator;
    private readonly IReadOnlyList<ExternalAccount> _discoveredAccounts;
    private readonly string? _accessUrl;
    private readonly IApiKeyEncryptionService? _encryptionService;
    private readonly ILogger<SimpleFinAccountMappingDialogViewModel>? _logger;

    /// <summary>
    /// If set, this is an incremental sync - add accounts to existing BankConnection.
    /// If null, create a new BankConnection.
    /// </summary>
    private readonly Guid? _existingBankConnectionId;

    /// <summary>
    /// Previously-linked accounts: external account ID → internal account ID.
    /// Used during auto-matching to ensure returning users see their accounts correctly mapped.
    /// </summary>
    private readonly IReadOnlyDictionary<string, Guid>? _previouslyLinkedAccounts;

    /// <summary>
    /// Minimum confidence score (0-100) required to auto-match an account.
    /// Accounts below this threshold will keep the "Create new account" default to show
    /// where fuzzy matches are. Helps prevent duplicate accounts from marginal matches.
    /// </summary>
    private const int AutoMatchConfidenceThreshold = 30;

    /// <summary>
    /// Callback invoked when accounts are saved and sync should begin.
    /// Parameters: new count, existing count, list of accounts to sync
    /// </summary>
    public Action<int, int, List<(string ExternalId, string ExternalName, Guid InternalAccountId, Guid LinkedBankAccountId, decimal? Balance)>>? OnCompleted { get; set; }
    public Action? OnCancelled { get; set; }

    public ObservableCollection<SimpleFinAccountMappingItem> AccountMappings { get; } = [];
    public ObservableCollection<SimpleFinMappingOption> ExistingAccounts { get; } = [];

    /// <summary>
    /// Backing list for filtering. Contains ALL existing accounts.
    /// Each mapping gets a filtered view that excludes accounts used by OTHER mappings.
    /// </summary>
    private readonly List<SimpleFinMappingOption> _allExistingAccounts = [];

    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private string _dialogErrorMessage = string.Empty;

    public bool HasDialogError => !string.IsNullOrEmpty(DialogErrorMessage);

    public SimpleFinAccountMappingDialogViewModel(
        IScopedMediator mediator,
        IReadOnlyList<ExternalAccount> discoveredAccounts,
        string? accessUrl = null,
        IApiKeyEncryptionService? encryptionService = null,
        ILogger<SimpleFinAccountMappingDialogViewModel>? logger = null,
        Guid? existingBankConnectionId = null,
        IReadOnlyDictionary<string, Guid>? previouslyLinkedAccounts = null)
    {
        _mediator = mediator;
        _discoveredAccounts = discoveredAccounts;
        _accessUrl = accessUrl;
        _encryptionService = encryptionService;
        _logger = logger;
        _existingBankConnectionId = existingBankConnectionId;
        _previouslyLinkedAccounts = previouslyLinkedAccounts;
    }

    public async Task InitializeAsync()
    {
        try
        {
            // Load existing accounts from our database
            var accounts = await _mediator.Send(new GetAllAccountsQuery());

            // Store all accounts for filtering
            _allExistingAccounts.Clear();

            // Add "Create New" and "Skip" options at the top
            var createNewOption = new SimpleFinMappingOption
            {
                Id = null,
                Name = "+ Create New Account",
                IsCreateNew = true
            };

            var skipOption = new SimpleFinMappingOption
            {
                Id = null,
                Name = "⏭ Skip This Account",
                IsSkip = true
            };

            _allExistingAccounts.Add(createNewOption);
            _allExistingAccounts.Add(skipOption);

            // Ordering by Name fixes the order in which FindBestMatchWithDetails sees candidates.
            // Because it only replaces on a strictly higher score, a tie goes to the
            // alphabetically earlier account.
            foreach (var account in accounts.OrderBy(a => a.Name))
            {
                _allExistingAccounts.Add(new SimpleFinMappingOption
                {
                    Id = account.Id,
                    Name = account.Name,
                    AccountType = account.AccountType,
                    Balance = account.CurrentBalance,
                    InstitutionName = account.InstitutionName,
                    AccountNumberMasked = account.AccountNumberMasked
                });
            }

            // Populate the visible collection
            ExistingAccounts.Clear();
            foreach (var acc in _allExistingAccounts)
            {
                ExistingAccounts.Add(acc);
            }

            // Map discovered accounts
            foreach (var ext in _discoveredAccounts)
            {
                // Check if this is a cryptocurrency account
                var isCrypto = IsCryptocurrencyAccount(
                    ext.Name,
                    ext.InstitutionName,
                    ext.AccountType);

                // Create a separate list of available accounts for each mapping
                var availableForThisMapping = new ObservableCollection<SimpleFinMappingOption>(_allExistingAccounts);

                        // The shared Create New and Skip instances are taken from this mapping's
                        // own list, so the initial SelectedAccount is an element of
                        // AvailableAccounts. Reference-based Contains checks in
                        // UpdateAvailableAccounts rely on this.
                        var createNew = availableForThisMapping.First(a => a.IsCreateNew);
                        var skip = availableForThisMapping.First(a => a.IsSkip);

                var mapping = new SimpleFinAccountMappingItem
                {
                    ExternalId = ext.ExternalId,
                    ExternalName = ext.Name,
                    InstitutionName = ext.InstitutionName ?? "SimpleFin",
                    AccountType = ext.AccountType,
                    Balance = ext.Balance,
                    Currency = ext.Currency,
                    BalanceDate = ext.BalanceDate,
                    MaskedNumber = ext.MaskedNumber,
                    NewAccountName = $"{ext.InstitutionName ?? "SimpleFin"} - {ext.Name}",
                    SelectedAccountType = MapInferredTypeToOption(ext.AccountType),
                    AvailableAccounts = availableForThisMapping,
                    // Default to Skip for cryptocurrency accounts, otherwise Create New
                    SelectedAccount = isCrypto ? skip : createNew,
                    IsCryptocurrencyAccount = isCrypto,
                    ParentViewModel = this
                };

                AccountMappings.Add(mapping);
            }

            // Try to auto-match accounts by balance/name similarity
            var potentialMatches = _allExistingAccounts
                .Where(a => !a.IsCreateNew && !a.IsSkip)
                .ToList();

            if (potentialMatches.Any())
            {
                PerformAutoMatching(potentialMatches);
            }

                // Runs even when auto-matching did not, so every dropdown already hides accounts
                // chosen by other mappings before the user interacts.
                UpdateAvailableAccounts();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AccountMappingDialog] Failed to initialize: {ex.Message}");
            DialogErrorMessage = "Failed to load accounts. Please try again.";
            // HasDialogError is computed, so it needs its own change notification whenever
            // DialogErrorMessage is set.
            OnPropertyChanged(nameof(HasDialogError));
        }
    }

    /// <summary>
    /// Detects if an account is a cryptocurrency account based on name, institution, or type.
    /// Crypto accounts are treated as untrusted data sources and default to "Skip This Account".
    /// </summary>
    private static bool IsCryptocurrencyAccount(string name, string? institutionName, string? accountType)
    {
        // Keywords that indicate cryptocurrency accounts
        var cryptoKeywords = new[]
        {
            "crypto", "bitcoin", "btc", "ethereum", "eth", "coinbase", "binance",
            "kraken", "gemini", "blockchain", "wallet", "ledger", "defi", "web3",
            "metamask", "trezor", "cold storage", "hot wallet", "solana", "sol",
            "dogecoin", "doge", "litecoin", "ltc", "cardano", "ada", "polkadot",
            "avalanche", "avax", "polygon", "matic", "uniswap", "sushiswap"
        };

        // Combine all text to search, normalized to lowercase
        var searchText = $"{name} {institutionName} {accountType}".ToLowerInvariant();

        return cryptoKeywords.Any(keyword => searchText.Contains(keyword));
    }

    /// <summary>
    /// Greedy, one pass in AccountMappings order. An internal account claimed by an earlier
    /// mapping, whether through a previous link or a score, is withheld from every later mapping
    /// even if it would score higher there.
    /// </summary>
    private void PerformAutoMatching(List<SimpleFinMappingOption> existingAccounts)
    {
        _logger?.LogInformation("=== [AutoMatch] Starting account auto-matching ===");
        _logger?.LogInformation("[AutoMatch] SimpleFin accounts to match: {Count}", AccountMappings.Count);
        _logger?.LogInformation("[AutoMatch] Existing RenlaRa accounts: {Count}", existingAccounts.Count);
        _logger?.LogInformation("[AutoMatch] Confidence threshold: {Threshold}%", AutoMatchConfidenceThreshold);

        // Log all existing accounts for debugging
        foreach (var acc in existingAccounts)
        {
            _logger?.LogDebug("[AutoMatch] Existing account: Name='{Name}', Type='{Type}', Balance={Balance:C}",
                acc.Name, acc.AccountType ?? "(null)", acc.Balance);
        }

        // Pre-compute last-4 digit uniqueness across both sides to guard against
        // false matches when multiple accounts share the same last 4 digits.
        // E.g., if "Savings- 0002" and "Kids Savings- 0002" both exist, last-4
        // match is ambiguous and should be penalized to prevent wrong mapping.
        var olLast4Counts = existingAccounts
            .Select(a => ExtractLast4Digits(a.Name) ?? ExtractLast4Digits(a.AccountNumberMasked))
            .Where(d => d is not null)
            .GroupBy(d => d!)
            .ToDictionary(g => g.Key, g => g.Count());
        // External accounts are only read by name. If two external names both end in "(7049)", the
        // count for "7049" is 2 and any 7049 match earns the reduced 10 points.
        var sfLast4Counts = AccountMappings
            .Select(m => ExtractLast4Digits(m.ExternalName))
            .Where(d => d is not null)
            .GroupBy(d => d!)
            .ToDictionary(g => g.Key, g => g.Count());

        _logger?.LogDebug("[AutoMatch] Last-4 uniqueness: OL has {OlCount} unique last4 values, SF has {SfCount}",
            olLast4Counts.Count, sfLast4Counts.Count);

        // Filled from both the previously-linked branch and the scored branch. This keeps one
        // internal account from being auto-assigned to two external accounts.
        var usedAccountIds = new HashSet<Guid>(); // Track which accounts are already used

        foreach (var mapping in AccountMappings)
        {
            _logger?.LogInformation("[AutoMatch] --- Processing: '{ExternalName}' ({Type}) Balance={Balance:C} ---",
                mapping.ExternalName, mapping.AccountType, mapping.Balance);

            // Skip crypto accounts - they default to "Skip This Account"
            if (mapping.IsCryptocurrencyAccount)
            {
                mapping.MatchResultMessage = "Cryptocurrency account - auto-skipped";
                mapping.MatchConfidencePercent = 0;
                _logger?.LogInformation("[AutoMatch] SKIPPED (cryptocurrency account detected): '{Name}'",
                    mapping.ExternalName);
                continue;
            }

            // First, check if this external account was previously linked to an internal account.
            // This ensures returning users see their accounts correctly mapped.
            if (_previouslyLinkedAccounts != null && _previouslyLinkedAccounts.TryGetValue(mapping.ExternalId, out var previousInternalId))
            {
                var previousMatch = existingAccounts.FirstOrDefault(a => a.Id == previousInternalId);
                if (previousMatch is not null && previousMatch.Id.HasValue && !usedAccountIds.Contains(previousMatch.Id.Value))
                {
                    // Verify the previous account still exists in the available accounts list
                    var previousOption = mapping.AvailableAccounts?.FirstOrDefault(a => a.Id == previousMatch.Id);
                    if (previousOption is not null)
                    {
                        mapping.SelectedAccount = previousOption;
                        mapping.WasAutoMatched = true;
                        mapping.MatchConfidencePercent = 95; // High confidence - this was explicitly linked before
                        mapping.BestMatchedAccountName = previousMatch.Name;
                        mapping.MatchResultMessage = "Previously linked account (95%)";

                        if (previousMatch.Id.HasValue)
                            usedAccountIds.Add(previousMatch.Id.Value);

                        _logger?.LogInformation("[AutoMatch] PREVIOUSLY LINKED: '{External}' -> '{Internal}' (95%)",
                            mapping.ExternalName, previousMatch.Name);
                        continue;
                    }
                }
            }

            // The score is shown even when below the threshold, so the user can see the closest
            // candidate while the selection stays on Create New.
            var (bestMatch, bestScore, matchDetails) = FindBestMatchWithDetails(mapping, existingAccounts, usedAccountIds, olLast4Counts, sfLast4Counts);

            mapping.MatchConfidencePercent = bestScore;
            mapping.BestMatchedAccountName = bestMatch?.Name;

            // Only auto-match when score meets threshold.
            // Below-threshold matches remain "Create new account" but show
            // the best match info for transparency + manual override.
            if (bestMatch != null && bestScore >= AutoMatchConfidenceThreshold)
            {
                // The selection must be the option instance held by this mapping's collection,
                // because the dropdown compares by reference.
                var optionBestMatch = mapping.AvailableAccounts?
                    .FirstOrDefault(a => a.Id == bestMatch.Id);
                if (optionBestMatch is not null)
                {
                    mapping.SelectedAccount = optionBestMatch;
                    mapping.WasAutoMatched = true;
                    mapping.MatchResultMessage = $"Matched at {bestScore}%: {matchDetails}";

                    if (bestMatch.Id.HasValue)
                        usedAccountIds.Add(bestMatch.Id.Value);

                    _logger?.LogInformation("[AutoMatch] SUCCESS: '{External}' -> '{Internal}' ({Score}%)",
                        mapping.ExternalName, bestMatch.Name, bestScore);
                }
                else
                {
                    _logger?.LogWarning("[AutoMatch] Match found but not in AvailableAccounts: '{External}' -> '{Internal}'",
                        mapping.ExternalName, bestMatch.Name);
                    mapping.MatchResultMessage = $"Matched at {bestScore}%: {matchDetails} (selection failed)";
                }
            }
            else if (bestMatch is not null)
            {
                mapping.MatchResultMessage = $"Best match '{bestMatch.Name}' at {bestScore}% (below {AutoMatchConfidenceThreshold}% threshold)";
                _logger?.LogInformation("[AutoMatch] BELOW THRESHOLD: '{External}' best match was '{Internal}' at {Score}% (threshold: {Threshold}%)",
                    mapping.ExternalName, bestMatch.Name, bestScore, AutoMatchConfidenceThreshold);
            }
            else
            {
                mapping.MatchResultMessage = "No matching account found";
                _logger?.LogInformation("[AutoMatch] NO MATCH: '{External}' - no candidates scored above 0",
                    mapping.ExternalName);
            }
        }

        _logger?.LogInformation("=== [AutoMatch] Completed ===");
    }

    /// <summary>
    /// Finds the best match for a SimpleFin account, returning the match and calculation details.
    /// </summary>
    private (SimpleFinMappingOption? BestMatch, int Score, string Details) FindBestMatchWithDetails(
        SimpleFinAccountMappingItem mapping,
        List<SimpleFinMappingOption> existingAccounts,
        HashSet<Guid> usedAccountIds,
        Dictionary<string, int>? olLast4Counts = null,
        Dictionary<string, int>? sfLast4Counts = null)
    {
        SimpleFinMappingOption? bestMatch = null;
        var bestScore = 0;
        var bestDetails = "";

        // Already-claimed accounts are skipped entirely rather than scored low, so they can never
        // be reported as the best match.
        foreach (var existing in existingAccounts)
        {
            // Skip already-used accounts
            if (existing.Id.HasValue && usedAccountIds.Contains(existing.Id.Value))
            {
                _logger?.LogDebug("[AutoMatch]   Skip '{Existing}' - already used", existing.Name);
                continue;
            }

            var (score, details) = CalculateMatchScoreWithDetails(mapping, existing, olLast4Counts, sfLast4Counts);

            // Log every candidate evaluation
            _logger?.LogDebug("[AutoMatch]   vs '{Existing}': {Score}% - {Details}",
                existing.Name, score, details);

            // Strictly greater than, with bestScore starting at 0. A candidate scoring 0 is never
            // chosen, so a result of null means every unclaimed candidate scored 0.
            if (score > bestScore)
            {
                bestScore = score;
                bestMatch = existing;
                bestDetails = details;
            }
        }

        return (bestMatch, bestScore, bestDetails);
    }

    /// <summary>
    /// Calculates match score with detailed breakdown.
    /// </summary>
    private (int Score, string Details) CalculateMatchScoreWithDetails(
        SimpleFinAccountMappingItem simpleFin,
        SimpleFinMappingOption existing,
        Dictionary<string, int>? olLast4Counts = null,
        Dictionary<string, int>? sfLast4Counts = null)
    {
        // The points add up to at most 30 + 15 + 15 + 15 + 25 = 100, and the last-4 penalty can
        // push the raw sum below 0. The clamp keeps the result between 0 and 100. For example,
        // name 25, inst 15, type 15, balance 15 and last4 25 gives 95. Name 0, type 0, balance 6
        // and last4 -15 gives -9, which becomes 0.
        var factors = new List<string>();

        // Factor 1: Account name similarity (0-30 points)
        var nameMatch = (int)(CalculateNameSimilarity(simpleFin.ExternalName, existing.Name) * 30);
        factors.Add($"name={nameMatch}/30");

        // Factor 2: Institution match (0-15 points)
        var institutionMatch = 0;
        // The mapping's InstitutionName defaults to "SimpleFin" when the bank gives none, so in
        // practice only an empty ledger institution turns this factor off.
        if (!string.IsNullOrEmpty(simpleFin.InstitutionName) && !string.IsNullOrEmpty(existing.InstitutionName))
        {
            institutionMatch = (int)(CalculateNameSimilarity(simpleFin.InstitutionName, existing.InstitutionName) * 15);
        }
        factors.Add($"inst={institutionMatch}/15");

        // Factor 3: Account type match (0-15 points)
        var typeMatch = 0;
        if (AccountTypesMatch(simpleFin.AccountType, existing.AccountType))
        {
            typeMatch = 15;
        }
        factors.Add($"type={typeMatch}/15");

        // Factor 4: Balance proximity (0-15 points)
        var balanceMatch = (int)(CalculateBalanceSimilarity(simpleFin.Balance, existing.Balance) * 15);
        factors.Add($"balance={balanceMatch}/15");

        // Factor 5: Last 4 digits identification (-15 to 25 points)
        // Extracts last 4 digits from both account names to find definitive matches.
        // E.g., "Everyday Checking (7049)" matches "Checking 1 - 7049" - same last 4 = same account.
        // Different last 4 digits are penalized.
        // If several accounts share the same last 4 digits, the match is ambiguous
        // and only earns reduced points.
        var last4SF = ExtractLast4Digits(simpleFin.ExternalName);
        // Same precedence as the olLast4Counts lookup, so last4OL is always a key that was
        // counted.
        var last4OL = ExtractLast4Digits(existing.Name) ?? ExtractLast4Digits(existing.AccountNumberMasked);
        var last4Match = 0;

        // If either side has no last-4, the factor stays 0. It neither rewards nor penalises.
        if (last4SF is not null && last4OL is not null)
        {
            if (last4SF == last4OL)
            {
                // Check uniqueness: if multiple accounts on EITHER side share the same
                // last 4 digits, the match is ambiguous. Award reduced points and let
                // name/balance/type criteria disambiguate.
                var sfMultiple = sfLast4Counts is not null && sfLast4Counts.TryGetValue(last4SF, out var sc) && sc > 1;
                var olMultiple = olLast4Counts is not null && olLast4Counts.TryGetValue(last4OL, out var oc) && oc > 1;

                last4Match = (!sfMultiple && !olMultiple) ? 25 : 10; // Full: unique; Partial: ambiguous
            }
            else
            {
                // Different digits - NOT a match
                // e.g., "0002" vs "7049" → heavily penalize
                last4Match = -15;
            }
        }
        // The label always reads "/25" even for -15 or 10. It is for display only.
        factors.Add($"last4={last4Match}/25");

        var totalScore = Math.Clamp(nameMatch + institutionMatch + typeMatch + balanceMatch + last4Match, 0, 100);
        var details = string.Join(", ", factors);

        return (totalScore, details);
    }

    /// <summary>
    /// Calculates similarity between two account names (0-1 scale).
    /// </summary>
    private static double CalculateNameSimilarity(string name1, string name2)
    {
        if (string.IsNullOrWhiteSpace(name1) || string.IsNullOrWhiteSpace(name2))
            return 0;

        // Normalize names for comparison
        var normalized1 = NormalizeName(name1);
        var normalized2 = NormalizeName(name2);

        // Exact match after normalization
        if (normalized1 == normalized2)
            return 1.0;

        // One contains the other
        if (normalized1.Contains(normalized2) || normalized2.Contains(normalized1))
            return 0.85;

        // Check for common significant words (Jaccard-like on word sets)
        var words1 = normalized1.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var words2 = normalized2.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        var commonWords = words1.Intersect(words2, StringComparer.OrdinalIgnoreCase).Count();
        var maxWords = Math.Max(words1.Length, words2.Length);

        if (maxWords > 0 && commonWords > 0)
        {
            var wordRatio = (double)commonWords / maxWords;
            // Below one half, the word overlap is dropped and edit distance decides, which can
            // score higher or lower than the ratio would.
            if (wordRatio >= 0.5)
                return wordRatio * 0.8; // Scale down since not exact match
        }

        // Levenshtein distance as fallback
        var maxLength = Math.Max(normalized1.Length, normalized2.Length);
        if (maxLength == 0) return 0;

        var distance = LevenshteinDistance(normalized1, normalized2);
        // 1 minus distance over the longer length. For example, "citi" and "city" have distance 1
        // and length 4, giving 0.75.
        var similarity = 1.0 - ((double)distance / maxLength);

        return Math.Max(0, similarity);
    }

    /// <summary>
    /// Normalizes an account name for comparison.
    /// </summary>
    private static string NormalizeName(string name)
    {
        // Remove common words that don't help identify accounts
        var normalized = name.ToLowerInvariant()
            .Replace("checking", "")
            .Replace("savings", "")
            .Replace("account", "")
            .Replace("credit card", "")
            .Replace("credit", "")
            .Replace("-", " ")
            .Replace("_", " ")
            .Replace("*", "")
            .Replace("#", "");

        // Clean up extra spaces
        while (normalized.Contains("  "))
            normalized = normalized.Replace("  ", " ");

        return normalized.Trim();
    }

    /// <summary>
    /// Calculates Levenshtein distance between two strings.
    /// </summary>
    private static int LevenshteinDistance(string s1, string s2)
    {
        var m = s1.Length;
        var n = s2.Length;
        // The table is allocated before the empty-string checks, so an empty input still allocates
        // one row or column.
        var d = new int[m + 1, n + 1];

        if (m == 0) return n;
        if (n == 0) return m;

        for (var i = 0; i <= m; i++)
            d[i, 0] = i;
        for (var j = 0; j <= n; j++)
            d[0, j] = j;

        for (var i = 1; i <= m; i++)
        {
            for (var j = 1; j <= n; j++)
            {
                // Standard edit distance where insertion, deletion and substitution each cost 1.
                // It is case-sensitive, but callers pass names already lowercased by
                // NormalizeName.
                var cost = s2[j - 1] == s1[i - 1] ? 0 : 1;
                d[i, j] = Math.Min(
                    Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1),
                    d[i - 1, j - 1] + cost);
            }
        }

        return d[m, n];
    }

    /// <summary>
    /// Checks if account types are compatible for matching.
    /// Handles different API formats (e.g., "checking" vs "DDA", "credit" vs "CreditCard").
    /// </summary>
    private static bool AccountTypesMatch(string? simpleFinType, string existingType)
    {
        if (string.IsNullOrEmpty(simpleFinType) || string.IsNullOrEmpty(existingType))
            return false;

        var sf = simpleFinType.ToLowerInvariant();
        var ex = existingType.ToLowerInvariant();

        // Exact match
        if (sf == ex)
            return true;

        // Common type mappings between APIs and RenlaRa enum
        // SimpleFin/Bank API uses: checking, savings, credit, loan, investment
        // RenlaRa uses: CreditCard, Checking, Savings, Investment, etc.
        var typeMappings = new Dictionary<string, string[]>
        {
            { "checking", new[] { "checking", "dda" } },
            { "savings", new[] { "savings", "mma", "money market" } },
            { "creditcard", new[] { "credit", "credit card", "creditcard", "cc" } },
            { "investment", new[] { "investment", "brokerage", "ira", "401k", "retirement" } },
            { "loan", new[] { "loan", "mortgage", "auto loan", "personal loan" } }
        };

        // Check if SF type contains any variant, and existing type contains any variant
        foreach (var mapping in typeMappings)
        {
            var sfMatches = mapping.Value.Any(t => sf.Contains(t));
            var exMatches = mapping.Value.Any(t => ex.Contains(t));
            if (sfMatches && exMatches)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Calculates balance similarity (0-1 scale).
    /// Exact match = 1.0, close = 0.4-0.9, far = 0.
    /// </summary>
    private static double CalculateBalanceSimilarity(decimal balance1, decimal balance2)
    {
        // Exact match (within $0.01)
        if (Math.Abs(balance1 - balance2) < 0.01m)
            return 1.0;

        // Skip accounts with opposite signs (e.g. $25 saved vs -$25 CC balance)
        if ((balance1 > 0 && balance2 < 0) || (balance1 < 0 && balance2 > 0))
            return 0.0;

        // Calculate percentage difference
        var maxBalance = Math.Max(Math.Abs(balance1), Math.Abs(balance2));
        // Cannot be reached with both balances at zero because the exact-match check returns
        // first. It guards the division below.
        if (maxBalance == 0)
            return 1.0; // Both zero

        // The difference is relative to the larger magnitude. For example, 1000 and 920 differ by
        // 80/1000 = 8%, giving 0.9, which is 13 of 15 balance points after truncation.
        var percentDiff = (double)(Math.Abs(balance1 - balance2) / maxBalance);

        // Very close (within 5%)
        if (percentDiff <= 0.05)
            return 1.0;

        // Close (within 10%)
        if (percentDiff <= 0.10)
            return 0.9;

        // Somewhat close (within 20%)
        if (percentDiff <= 0.20)
            return 0.7;

        // Far apart
        if (percentDiff <= 0.50)
            return 0.4;

        return 0;
    }

    /// <summary>
    /// Extracts the last 4 digits from account name text.
    /// Looks for patterns (7049), -7049, ***7049, or standalone 4-digit numbers at end.
    /// Returns null if no definitive last-4 identification found.
    /// </summary>
    private static string? ExtractLast4Digits(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        // Pattern 1: Parentheses with digits: (7049), (3871), (5529)
        var matchParens = Regex.Match(text, @"\((\d{4,})\)");
        if (matchParens.Success)
        {
            var digits = matchParens.Groups[1].Value;
            return digits[^4..];
        }

        // Pattern 2: Dash prefix with 4 digits at end: "- 7049", "- 3871"
        var matchDash = Regex.Match(text, @"[-–]\s*(\d{4})\s*$");
        if (matchDash.Success)
            return matchDash.Groups[1].Value;

        // Pattern 3: Asterisks followed by 4 digits: ***7049
        var matchStars = Regex.Match(text, @"\*{2,}(\d{4})");
        if (matchStars.Success)
            return matchStars.Groups[1].Value;

        // Pattern 4: Standalone 4 digits at end of string: "...Checking 1 - 7049"
        var matchEndDigits = Regex.Match(text, @"(\d{4})\s*$");
        if (matchEndDigits.Success)
            return matchEndDigits.Groups[1].Value;

        return null;
    }

    /// <summary>
    /// Updates available accounts for all mappings
    /// </summary>
    internal void UpdateAvailableAccounts()
    {
        // Get selected account IDs from ALL mappings (excluding special options)
        var selectedIds = AccountMappings
            .Where(m => m.SelectedAccount is { Id: not null } && !m.SelectedAccount.IsCreateNew && !m.SelectedAccount.IsSkip)
            .Select(m => m.SelectedAccount!.Id!.Value)
            .ToHashSet();

        // Update available accounts for each mapping
        foreach (var mapping in AccountMappings)
        {
            // Captured before the collection changes, because removing the selected item from the
            // dropdown's source can make the bound control reset SelectedAccount.
            var currentSelection = mapping.SelectedAccount;

            // Access AvailableAccounts directly to modify the collection in place
            // DO NOT reassign it - that breaks the ComboBox binding
            var available = mapping.AvailableAccounts;
            if (available is null) continue;

            // Build filtered list: all accounts except those used by OTHER mappings
            var filteredAccounts = _allExistingAccounts.Where(a =>
            {
                // Keep special options (Create New, Skip) always
                if (a.IsCreateNew || a.IsSkip) return true;
                // Keep accounts that are:
                // 1. Not selected by ANY mapping, OR
                // 2. Selected by THIS mapping (so current selection stays)
                return !a.Id.HasValue ||
                       !selectedIds.Contains(a.Id.Value) ||
                       (currentSelection?.Id.HasValue == true &&
                        a.Id == currentSelection.Id);
            }).ToList();

            // Only update if the filtered list actually differs
            var currentAvailable = available.ToList();
            // Compares by Id only. Create New and Skip both have a null Id, so if their positions
            // were swapped the lists would still compare equal.
            if (filteredAccounts.Count == currentAvailable.Count && 
                filteredAccounts.Select(f => f.Id).SequenceEqual(currentAvailable.Select(c => c.Id)))
                continue; // No change needed

            var selectedId = currentSelection?.Id;
            var isCreateNew = currentSelection?.IsCreateNew ?? false;
            var isSkip = currentSelection?.IsSkip ?? false;

            // Remove items that are no longer in the filtered list (but keep special options)
            var itemsToRemove = currentAvailable.Where(a => !filteredAccounts.Any(f =>
                    (f.Id.HasValue && f.Id == a.Id) ||
                    (f.IsCreateNew && a.IsCreateNew) ||
                    (f.IsSkip && a.IsSkip)
                )
            ).ToList();

            // Add items that are in filtered list but not currently displayed
            var itemsToAdd = filteredAccounts.Where(f => !currentAvailable.Any(c =>
                    (f.Id.HasValue && f.Id == c.Id) ||
                    (f.IsCreateNew && c.IsCreateNew) ||
                    (f.IsSkip && c.IsSkip)
                )
            ).ToList();

            foreach (var item in itemsToRemove)
            {
                available.Remove(item);
            }

            foreach (var item in itemsToAdd)
            {
                // New items are appended at the end, so a returning account may appear out of
                // alphabetical order in that dropdown.
                available.Add(item);
            }

            // If an edit dropped the selection, the same choice is restored from the updated
            // collection without raising change notifications. This avoids triggering another
            // UpdateAvailableAccounts from inside this loop.
            if (mapping.SelectedAccount is null || !available.Contains(mapping.SelectedAccount))
            {
                // Try to re-select from current selection in the new collection
                SimpleFinMappingOption? newSelection = null;
                
                if (isCreateNew)
                {
                    newSelection = available.FirstOrDefault(a => a.IsCreateNew);
                }
                else if (isSkip)
                {
                    newSelection = available.FirstOrDefault(a => a.IsSkip);
                }
                else if (selectedId.HasValue)
                {
                    newSelection = available.FirstOrDefault(a => a.Id == selectedId);
                }
                
                if (newSelection is not null)
                {
                    mapping.SetSelectedAccountWithoutNotify(newSelection);
                }
            }
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        try
        {
            IsSaving = true;
            DialogErrorMessage = string.Empty;
            OnPropertyChanged(nameof(HasDialogError));

            _logger?.LogInformation("[AccountMappingDialog] SaveAsync started");
            _logger?.LogDebug("[AccountMappingDialog] AccessUrl present: {HasUrl}, EncryptionService present: {HasEncryption}, ExistingConnectionId: {ConnectionId}",
                !string.IsNullOrEmpty(_accessUrl), _encryptionService != null, _existingBankConnectionId);

            // Build account mappings for the persistence handler
            var mappings = new List<BankAccountMappingDto>();
            var skippedAccounts = new List<string>();

            foreach (var mapping in AccountMappings)
            {
                // Skipped accounts are still sent to the persistence handler with EnableSync false
                // and no internal account, so the skip decision is recorded.
                if (mapping.SelectedAccount?.IsSkip ?? false)
                {
                    // Add a SKIPPED record (sync disabled, no internal account)
                    var skipDto = new BankAccountMappingDto(
                        ExternalAccountId: mapping.ExternalId,
                        AccountName: mapping.ExternalName,
                        AccountType: mapping.AccountType,
                        CurrencyCode: mapping.Currency,
                        Balance: mapping.Balance,
                        InternalAccountId: null, // No account created
                        CreateNewAccount: false,
                        NewAccountName: null,
                        EnableSync: false // Mark as skipped/disabled
                    );
                    mappings.Add(skipDto);
                    skippedAccounts.Add(mapping.ExternalName);
                    _logger?.LogDebug("[AccountMappingDialog] Adding SKIPPED record for: {ExternalName}", mapping.ExternalName);
                    continue;
                }

                // Handle create new with custom account type
                var accountTypeToUse = (mapping.SelectedAccount?.IsCreateNew ?? false)
                    ? mapping.SelectedAccountType
                    : mapping.AccountType;

                var dto = new BankAccountMappingDto(
                    ExternalAccountId: mapping.ExternalId,
                    AccountName: mapping.ExternalName,
                    AccountType: accountTypeToUse,
                    CurrencyCode: mapping.Currency,
                    Balance: mapping.Balance,
                    InternalAccountId: (mapping.SelectedAccount?.IsCreateNew ?? false) ? null : mapping.SelectedAccount?.Id,
                    CreateNewAccount: mapping.SelectedAccount?.IsCreateNew ?? false,
                    NewAccountName: (mapping.SelectedAccount?.IsCreateNew ?? false) ? mapping.NewAccountName : null,
                    EnableSync: true);

                mappings.Add(dto);
                _logger?.LogDebug("[AccountMappingDialog] Added mapping: {ExternalName} -> {Action}",
                    mapping.ExternalName,
                    (mapping.SelectedAccount?.IsCreateNew ?? false) ? $"Create '{mapping.NewAccountName}'" : mapping.SelectedAccount?.Name);
            }

            _logger?.LogInformation("[AccountMappingDialog] Skipped {Count} accounts: {Names}",
                skippedAccounts.Count, string.Join(", ", skippedAccounts));

            // Check if there are any enabled accounts to sync
            var enabledAccounts = mappings.Where(m => m.EnableSync).ToList();
            
            // Falls through when everything is skipped so that the skipped records are still
            // saved. The sync list built later will be empty because only EnableSync entries are
            // added.
            if (enabledAccounts.Count == 0 && mappings.Count > 0)
            {
                _logger?.LogInformation("[AccountMappingDialog] All accounts skipped, saving skipped records but no sync");
                // Still save the skipped records
            }
            else if (mappings.Count == 0)
            {
                _logger?.LogInformation("[AccountMappingDialog] No accounts to process, closing dialog");
                OnCompleted?.Invoke(0, 0, new List<(string, string, Guid, Guid, decimal?)>());
                return;
            }

            // Check if this is an incremental sync (adding to existing connection)
            if (_existingBankConnectionId.HasValue)
            {
                _logger?.LogInformation("[AccountMappingDialog] Adding to existing BankConnection: {ConnectionId}", _existingBankConnectionId.Value);

                // Use AddLinkedAccountsCommand to preserve existing linked accounts
                var addCommand = new AddLinkedAccountsCommand(_existingBankConnectionId.Value, mappings);
                var addResult = await _mediator.Send(addCommand);

                if (!addResult.Success)
                {
                    _logger?.LogError("[AccountMappingDialog] Failed to add linked accounts: {Error}", addResult.ErrorMessage);
                    DialogErrorMessage = addResult.ErrorMessage ?? "Failed to add linked accounts";
                    OnPropertyChanged(nameof(HasDialogError));
                    return;
                }

                _logger?.LogInformation("[AccountMappingDialog] Added linked accounts: LinkedAccounts: {Count}, NewAccounts: {NewCount}",
                    addResult.NewLinkedAccountIds?.Count ?? 0, addResult.CreatedInternalAccountIds?.Count ?? 0);

                // Build the accounts to sync from the mapping DTOs:
                // - Only include mappings that have EnableSync=true
                // - Look up the LinkedBankAccountId by external ID
                var accountsToSync = new List<(string ExternalId, string ExternalName, Guid InternalAccountId, Guid LinkedBankAccountId, decimal? Balance)>();
                
                var newAccountsCreated = addResult.CreatedInternalAccountIds?.Count ?? 0;
                // Linked minus created. For example, 5 linked with 2 created gives 3
                // existing-account links. Skipped records may or may not be among the linked
                // count, and the figure is reduced by the skip count below and floored at 0.
                var existingAccountsMapped = (addResult.NewLinkedAccountIds?.Count ?? 0) - newAccountsCreated;
                
                // Get the ExternalToLinkedAccountIdMap for accurate lookup
                var externalToLinkedMap = addResult.ExternalToLinkedAccountIdMap ?? new Dictionary<string, Guid>();

                // Created accounts are consumed in order from CreatedInternalAccountIds
                var createdAccountIdIndex = 0;

                // Walks the DTOs in the same order they were sent. Created IDs are taken one by
                // one for each CreateNewAccount DTO, which assumes the handler returns
                // CreatedInternalAccountIds in that same order.
                for (int i = 0; i < mappings.Count; i++)
                {
                    var mappingDto = mappings[i];

                    // Only include accounts enabled for sync
                    if (!mappingDto.EnableSync)
                        continue;

                    // Look up the AccountMappingItem by ExternalId
                    var mappingItem = AccountMappings.FirstOrDefault(m => m.ExternalId == mappingDto.ExternalAccountId);
                    if (mappingItem is null)
                    {
                        continue;
                    }

                    // Find the internal ID
                    Guid internalId;
                    if (mappingDto.CreateNewAccount && addResult.CreatedInternalAccountIds != null && createdAccountIdIndex < addResult.CreatedInternalAccountIds.Count)
                    {
                        internalId = addResult.CreatedInternalAccountIds[createdAccountIdIndex];
                        createdAccountIdIndex++;
                        _logger?.LogDebug("[AccountMappingDialog] Mapping created account: ExternalId={ExternalId}, InternalAccountId={InternalId}",
                            mappingDto.ExternalAccountId, internalId);
                    }
                    else if (mappingDto.InternalAccountId.HasValue)
                    {
                        internalId = mappingDto.InternalAccountId.Value;
                        _logger?.LogDebug("[AccountMappingDialog] Mapping existing account: ExternalId={ExternalId}, InternalAccountId={InternalId}",
                            mappingDto.ExternalAccountId, internalId);
                    }
                    else
                    {
                        _logger?.LogWarning("[AccountMappingDialog] Could not determine internal account ID for: {ExternalId}", mappingDto.ExternalAccountId);
                        continue;
                    }

                    // Use the ExternalToLinkedAccountIdMap to find the LinkedBankAccountId
                    if (externalToLinkedMap.TryGetValue(mappingDto.ExternalAccountId, out var linkedBankAccountId))
                    {
                        accountsToSync.Add((
                            mappingDto.ExternalAccountId,
                            mappingItem.ExternalName,
                            internalId,
                            linkedBankAccountId,
                            mappingItem.Balance
                        ));
                    }
                    else
                    {
                        _logger?.LogWarning("[AccountMappingDialog] Could not find LinkedBankAccountId for: {ExternalId}", mappingDto.ExternalAccountId);
                    }
                }

                // Count existing-account mappings
                var newAccountMappingsCount = Math.Max(0, existingAccountsMapped - skippedAccounts.Count);

                _logger?.LogInformation("[AccountMappingDialog] Built accountsToSync with {Count} entries", accountsToSync.Count);

                // Trigger sync callback
                OnCompleted?.Invoke(newAccountsCreated, newAccountMappingsCount, accountsToSync);
            }
            else if (!string.IsNullOrEmpty(_accessUrl) && _encryptionService is not null)
            {
                _logger?.LogInformation("[AccountMappingDialog] Creating new BankConnection record...");
                
                // Create BankConnection record through command handler
                var institutionName = AccountMappings.FirstOrDefault()?.InstitutionName ?? "SimpleFin";

                // Extract server info for dedup key
                var encryptedCredentials = _encryptionService.Encrypt(_accessUrl);
                // The Uri constructor throws on a malformed access URL. That exception is caught
                // below and shown as a save failure. The encrypted credentials were produced one
                // line earlier but are not used in that case.
                var uri = new Uri(_accessUrl);
                // Host and port together form the key for detecting duplicate connections. The
                // port comes from the scheme default when the URL omits it.
                var serverHost = $"{uri.Host}:{uri.Port}";

                var connectionCommand = new CreateBankConnectionCommand(
                    encryptedCredentials,
                    institutionName,
                    serverHost,
                    mappings,
                    BankProvider.SimpleFIN);

                var connectionResult = await _mediator.Send(connectionCommand);

                if (!connectionResult.Success)
                {
                    _logger?.LogError("[AccountMappingDialog] Failed to create BankConnection: {Error}", connectionResult.ErrorMessage);
                    DialogErrorMessage = connectionResult.ErrorMessage ?? "Failed to create bank connection";
                    OnPropertyChanged(nameof(HasDialogError));
                    return;
                }

                _logger?.LogInformation("[AccountMappingDialog] BankConnection created: {ConnectionId}, LinkedAccounts: {Count}, NewAccounts: {NewCount}",
                    connectionResult.ConnectionId, connectionResult.LinkedAccountIds?.Count ?? 0,
                    connectionResult.CreatedInternalAccountIds?.Count ?? 0);

                // Build the accounts to sync from the mapping DTOs:
                // - Only include mappings that have EnableSync=true
                // - Look up the LinkedBankAccountId by external ID
                var accountsToSync = new List<(string ExternalId, string ExternalName, Guid InternalAccountId, Guid LinkedBankAccountId, decimal? Balance)>();
                
                var newAccountsCreated = connectionResult.CreatedInternalAccountIds?.Count ?? 0;
                var existingAccountsMapped = (connectionResult.LinkedAccountIds?.Count ?? 0) - newAccountsCreated;
                
                // Get the ExternalToLinkedAccountIdMap for accurate lookup
                var externalToLinkedMap = connectionResult.ExternalToLinkedAccountIdMap ?? new Dictionary<string, Guid>();

                // Created accounts are consumed in order from CreatedInternalAccountIds
                var createdAccountIdIndex = 0;

                for (int i = 0; i < mappings.Count; i++)
                {
                    var mappingDto = mappings[i];

                    // Only include accounts enabled for sync
                    if (!mappingDto.EnableSync)
                        continue;

                    // Look up the AccountMappingItem by ExternalId
                    var mappingItem = AccountMappings.FirstOrDefault(m => m.ExternalId == mappingDto.ExternalAccountId);
                    if (mappingItem is null)
                    {
                        continue;
                    }

                    // Find the internal ID:
                    // - For new accounts, take the next entry of CreatedInternalAccountIds
                    // - For existing accounts, use the mapped InternalAccountId
                    Guid internalId;
                    // Same order rule as the incremental branch. If fewer created IDs come back
                    // than there are create-new DTOs, the later DTOs have no InternalAccountId and
                    // are logged and left out of the sync list.
                    if (mappingDto.CreateNewAccount && connectionResult.CreatedInternalAccountIds != null && createdAccountIdIndex < connectionResult.CreatedInternalAccountIds.Count)
                    {
                        internalId = connectionResult.CreatedInternalAccountIds[createdAccountIdIndex];
                        createdAccountIdIndex++;
                        _logger?.LogDebug("[AccountMappingDialog] Mapping created account: ExternalId={ExternalId}, InternalAccountId={InternalId}",
                            mappingDto.ExternalAccountId, internalId);
                    }
                    else if (mappingDto.InternalAccountId.HasValue)
                    {
                        internalId = mappingDto.InternalAccountId.Value;
                        _logger?.LogDebug("[AccountMappingDialog] Mapping existing account: ExternalId={ExternalId}, InternalAccountId={InternalId}",
                            mappingDto.ExternalAccountId, internalId);
                    }
                    else
                    {
                        _logger?.LogWarning("[AccountMappingDialog] Could not determine internal account ID for: {ExternalId}", mappingDto.ExternalAccountId);
                        continue;
                    }

                    // Use the ExternalToLinkedAccountIdMap to find the LinkedBankAccountId
                    if (externalToLinkedMap.TryGetValue(mappingDto.ExternalAccountId, out var linkedBankAccountId))
                    {
                        accountsToSync.Add((
                            mappingDto.ExternalAccountId,
                            mappingItem.ExternalName,
                            internalId,
                            linkedBankAccountId,
                            mappingItem.Balance
                        ));
                    }
                    else
                    {
                        _logger?.LogWarning("[AccountMappingDialog] Could not find LinkedBankAccountId for: {ExternalId}", mappingDto.ExternalAccountId);
                    }
                }

                // Count existing-account mappings
                var newAccountMappingsCount = Math.Max(0, existingAccountsMapped - skippedAccounts.Count);

                _logger?.LogInformation("[AccountMappingDialog] Built accountsToSync with {Count} entries", accountsToSync.Count);

                // Trigger sync callback
                OnCompleted?.Invoke(newAccountsCreated, newAccountMappingsCount, accountsToSync);
            }
            else
            {
                _logger?.LogWarning("[AccountMappingDialog] No access URL ({HasUrl}) or encryption service ({HasEncryption}), using legacy account creation",
                    !string.IsNullOrEmpty(_accessUrl), _encryptionService != null);
                
                // Legacy mode: just create/map accounts without BankConnection
                var newAccountsCreated = 0;
                var newAccountMappings = 0;
                // This mode has no linked bank account records, so Guid.Empty is passed as
                // LinkedBankAccountId for every entry.
                var accountsToSync = new List<(string ExternalId, string ExternalName, Guid InternalAccountId, Guid LinkedBankAccountId, decimal? Balance)>();

                foreach (var mapping in AccountMappings)
                {
                    // Skip accounts marked for skipping
                    if (mapping.SelectedAccount?.IsSkip ?? false)
                    {
                        _logger?.LogDebug("[AccountMappingDialog] Skipping account: {ExternalName}", mapping.ExternalName);
                        continue;
                    }

                    if (mapping.SelectedAccount?.IsCreateNew ?? false)
                    {
                        // Parse the selected account type
                        var accountType = ParseAccountType(mapping.SelectedAccountType);
                        
                        var createRequest = new CreateAccountRequest
                        {
                            Name = mapping.NewAccountName!,
                            Type = accountType,
                            FinancialClass = accountType.GetDefaultFinancialClass(),
                            CurrencyCode = mapping.Currency,
                            OpeningBalance = 0,
                            InstitutionName = mapping.InstitutionName
                        };
                        // Accounts are created one at a time. If a later creation throws, the
                        // earlier ones stay created, and OnCompleted is not called.
                        var newId = await _mediator.Send(new CreateAccountCommand(createRequest));
                        accountsToSync.Add((mapping.ExternalId, mapping.ExternalName, newId, Guid.Empty, mapping.Balance));
                        newAccountsCreated++;
                        _logger?.LogDebug("[AccountMappingDialog] Created account: {Name} (ID: {Id})", mapping.NewAccountName, newId);
                    }
                    else if (mapping.SelectedAccount?.Id.HasValue == true)
                    {
                        accountsToSync.Add((mapping.ExternalId, mapping.ExternalName, mapping.SelectedAccount.Id.Value, Guid.Empty, mapping.Balance));
                        newAccountMappings++;
                        _logger?.LogDebug("[AccountMappingDialog] Mapped {External} to {Internal}", mapping.ExternalName, mapping.SelectedAccount.Name);
                    }
                }

                OnCompleted?.Invoke(newAccountsCreated, newAccountMappings, accountsToSync);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[AccountMappingDialog] Save failed: {Message}, Type: {Type}", ex.Message, ex.GetType().Name);
            if (ex.InnerException is not null)
            {
                _logger?.LogError("[AccountMappingDialog] Inner exception: {InnerMessage}, Type: {InnerType}", ex.InnerException.Message, ex.InnerException.GetType().Name);
            }
            var errorMsg = ex.Message;
            // Validation errors are flattened to "key: msg1, msg2; key2: msg" so every field
            // appears in the single dialog message.
            if (ex is ValidationException valEx)
            {
                var errors = string.Join("; ", valEx.Errors.Select(e => $"{e.Key}: {string.Join(", ", e.Value)}"));
                errorMsg = $"Validation failed: {errors}";
                _logger?.LogError("[AccountMappingDialog] Validation errors: {Errors}", errors);
            }
            DialogErrorMessage = $"Failed to save: {errorMsg}";
            OnPropertyChanged(nameof(HasDialogError));
        }
        finally
        {
            // Runs on every path, including the early returns after a failed command and the
            // empty-mapping return.
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    /// <summary>
    /// Must return names that ParseAccountType recognises. Unknown bank types fall back to
    /// "Checking", and both "investment" and "brokerage" map to Brokerage.
    /// </summary>
    private static string MapInferredTypeToOption(string inferredType)
    {
        return inferredType.ToLowerInvariant() switch
        {
            "checking" => "Checking",
            "savings" => "Savings",
            "credit" or "credit card" => "CreditCard",
            "money market" => "MoneyMarket",
            "investment" or "brokerage" => "Brokerage",
            "loan" => "PersonalLoan",       // Default loan type
            "mortgage" => "Mortgage",
            _ => "Checking"
        };
    }

    private static AccountType ParseAccountType(string type) => type switch
    {
        "Checking" => AccountType.Checking,
        "Savings" => AccountType.Savings,
        "CreditCard" => AccountType.CreditCard,
        "Cash" => AccountType.Cash,
        "MoneyMarket" => AccountType.MoneyMarket,
        "Brokerage" => AccountType.Brokerage,
        "Mortgage" => AccountType.Mortgage,
        "AutoLoan" => AccountType.AutoLoan,
        "StudentLoan" => AccountType.StudentLoan,
        "PersonalLoan" => AccountType.PersonalLoan,
        "LineOfCredit" => AccountType.LineOfCredit,
        "HELOC" => AccountType.HELOC,
        "OtherAsset" => AccountType.OtherAsset,
        _ => AccountType.Checking
    };
}
