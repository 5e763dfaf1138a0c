using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Evaluates whether an AI categorization suggestion should be applied.
/// Uses sign-based direction guardrails to prevent income/expense miscategorizations
/// (e.g., categorizing deposits as "Fast Food" or withdrawals as "Salary").
/// </summary>
public class CategorizationEvaluator : ICategorizationEvaluator
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<CategorizationEvaluator> _logger;

    // Hardcoded category name mappings from AI output to existing categories
    private static readonly Dictionary<string, string> CategoryNameMap = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Fast Food", "Fast Food" },
        { "Coffee Shop", "Coffee & Cafes" },
        { "Coffee Shops", "Coffee & Cafes" },
        { "Restaurants", "Restaurants" },
        { "Gas_Station", "Gas & Fuel" },
        { "Gas", "Gas & Fuel" },
        { "Mobile", "Phone" },
        { "Internet", "Internet" },
        { "Utilities", "Electric" },
        { "Salary", "Salary & Wages" },
        { "Paycheck", "Salary & Wages" },
        { "Gaming", "Games & Apps" },
        { "Streaming", "Streaming Services" },
        { "Online", "Shopping" },
        { "Banking", "Transfers" }
    };

    /// <summary>
    /// Income-only category names that should NEVER be suggested for expense transactions (negative amounts).
    /// When a transaction has a negative amount (money out), assigning these categories is financially incorrect.
    /// </summary>
    private static readonly HashSet<string> IncomeCategoryNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Salary", "Paycheck", "Salary & Wages",
        "Income", "Wages", "Interest", "Interest Earned",
        "Dividends", "Refund", "Refunds", "Bonus", "Commission",
        "Revenue", "Business Revenue", "Rental Income",
        "Investment Income", "Consulting",
        "Income:Salary", "Income:Salary & Wages", "Income:Wages",
        "Income:Interest", "Income:Interest Income", "Income:Dividend Income",
        "Income:Refunds", "Income:Bonus", "Income:Commission",
        "Income:Rental Income", "Income:Investment Income", "Income:Consulting",
        "Income:Business Income", "Income:Freelance Income",
        "Income:Other Income", "Income:Reimbursement", "Income:Gift Received"
    };

    /// <summary>
    /// Prefix patterns for income categories. Any category starting with one of these
    /// is treated as income-only (e.g., "Income:Side Project", "Revenue:Product Sales").
    /// </summary>
    private static readonly string[] IncomeParentPrefixes = new[]
    {
        "Income:",
        "Revenue:",
        "Earnings:"
    };

    /// <summary>
    /// Expense-only category keywords. A positive-amount transaction (money in) should not
    /// be assigned to categories that match these broad expense patterns.
    /// </summary>
    private static readonly string[] ExpenseOnlyKeywords = new[]
    {
        "groceries", "grocery", "restaurant", "fast food", "coffee",
        "dining", "food & dining", "takeout", "delivery", "gas", "fuel",
        "parking", "tolls", "auto", "car wash", "rideshare", "uber", "lyft",
        "transportation", "rent", "mortgage", "utilities", "electric",
        "water", "internet", "phone", "cable", "housing",
        "shopping", "clothing", "electronics", "home improvement",
        "general merchandise", "discount stores",
        "personal care", "haircut", "gym", "fitness",
        "pharmacy", "medical", "doctor", "dentist", "health",
        "pet", "veterinary",
        "entertainment", "streaming", "subscription", "movies", "games",
        "fees", "bank fee", "atm fee", "interest expense", "finance charge",
        "office supplies", "software", "advertising",
        "contractors"
    };

    private static readonly Regex NonAlphaRegex = new("[^a-zA-Z]", RegexOptions.Compiled);
    private static readonly Regex WhitespaceRegex = new("\\s+", RegexOptions.Compiled);

    public CategorizationEvaluator(
        ICategoryRepository categoryRepository,
        ILogger<CategorizationEvaluator> logger)
    {
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    /// <summary>
    /// Evaluates if a categorization suggestion should be applied.
    /// Checks: explicit category returned, confidence threshold, sign-based guardrails, category existence.
    /// </summary>
    public async Task<EvaluationOutcome> EvaluateAsync(
        CategorizationSuggestionDto suggestion,
        CategorizationContextDto context,
        decimal minConfidence = 0.50m,
        CancellationToken ct = default)
    {
        // Prefers the payee name as it came from the bank, so the logs show what the user actually
        // saw. "Unknown" only appears in log text and is never used for matching.
        var payeeForLog = context.OriginalPayeeName ?? context.PayeeName ?? "Unknown";
        var amount = context.Amount;

        // 1. Check if category was returned
        if (!suggestion.SuggestedCategoryId.HasValue &&
            !suggestion.IsNewCategorySuggestion && 
            string.IsNullOrEmpty(suggestion.SuggestedCategoryFullPath) &&
            string.IsNullOrEmpty(suggestion.SuggestedCategoryName))
        {
            // Passes only when there is no id, no new-category flag, no full path and no name at
            // all. Any one of these is enough to go on to the later checks.
            _logger.LogDebug("[Evaluator] FAIL: No category returned for '{Payee}' from {Provider}",
                payeeForLog, suggestion.ProviderName ?? "Unknown");
            return new EvaluationOutcome(
                EvaluationResult.FailNoCategoryReturned,
                "Provider returned no category suggestion");
        }

        // 2. Check confidence threshold
        if (suggestion.Confidence < minConfidence)
        {
            _logger.LogDebug(
                "[Evaluator] FAIL: Low confidence {Confidence:P0} < {Min:P0} for '{Payee}' from {Provider}",
                suggestion.Confidence, minConfidence, payeeForLog, suggestion.ProviderName ?? "Unknown");
            return new EvaluationOutcome(
                EvaluationResult.FailLowConfidence,
                $"Confidence {suggestion.Confidence:P0} below threshold {minConfidence:P0}");
        }

        // 3. Direction guardrail — prevent income categories on expenses and vice versa
        var suggestionName = suggestion.SuggestedCategoryName ?? suggestion.SuggestedCategoryFullPath;
        // An unmapped name passes through unchanged. A null or empty name comes back as an empty
        // string, so the guardrails below never receive null for the mapped name.
        var mappedName = MapCategoryName(suggestionName);

        // Determine if the source account is a liability (e.g., Credit Card).
        // For liability accounts, the debit/credit mapping is completely reversed:
        //   - Debit (money in)  = credit card payment, reducing credit limit
        //   - Credit (money out) = money used (purchase/refund)
        // So income categories are NEVER valid for liability account transactions.
        var isLiabilityAccount = IsLiabilityAccountType(context.AccountType);

        // The guard checks both the raw AI name and the mapped name. A synonym like "Paycheck",
        // which maps to "Salary & Wages", is caught whichever spelling carries the income signal.
        var (hasDirectionMismatch, mismatchReason) = CheckDirectionGuardrail(
            amount, suggestionName!, mappedName, isLiabilityAccount);

        if (hasDirectionMismatch)
        {
            _logger.LogWarning(
                "[Evaluator] FAIL: Guardrail blocked '{Category}' for '{Payee}' (Amount: {Amount:C}) - {Reason}",
                suggestionName, payeeForLog, amount, mismatchReason);
            return new EvaluationOutcome(EvaluationResult.FailGuardrailBlocked, mismatchReason!);
        }

        // 4. Check category existence and resolve if needed
        var resolvedSuggestion = suggestion;
        // Only suggestions that carry a name or path but no id are resolved here. Suggestions with
        // an id are checked in step 4.6, and new-category suggestions skip both lookups.
        if (!suggestion.SuggestedCategoryId.HasValue && !suggestion.IsNewCategorySuggestion)
        {
            // mappedName is never null, because MapCategoryName returns an empty string at worst,
            // so the full-path fallback is never taken. An empty path makes ResolveCategoryAsync
            // return null, and the result is FailCategoryNotFound.
            var categoryPath = mappedName ?? suggestion.SuggestedCategoryFullPath!;
            var category = await this.ResolveCategoryAsync(categoryPath, ct);
            
            if (category == null)
            {
                _logger.LogDebug("[Evaluator] FAIL: Category path '{Path}' not found in database for '{Payee}'", 
                    categoryPath, payeeForLog);
                return new EvaluationOutcome(
                    EvaluationResult.FailCategoryNotFound,
                    $"Category '{categoryPath}' not found in database");
            }
            
            // 4.5. Category-type guardrail — prevent structurally wrong categories from being applied
            var (typeMismatch, typeMismatchReason) = CheckCategoryTypeGuardrail(amount, category, isLiabilityAccount);
            // The name-based guard above works on strings. This check uses the stored
            // CategoryType, so it also catches user categories whose names give no hint of their
            // type.
            if (typeMismatch)
            {
                _logger.LogWarning(
                    "[Evaluator] FAIL: Category type guardrail blocked '{Category}' (Type={Type}) for '{Payee}' (Amount: {Amount:C}) - {Reason}",
                    category.GetFullPath(), category.Type, payeeForLog, amount, typeMismatchReason);
                return new EvaluationOutcome(EvaluationResult.FailGuardrailBlocked, typeMismatchReason!);
            }
            
            // Populate with resolved category
            resolvedSuggestion = suggestion with
            {
                SuggestedCategoryId = category.Id.Value,
                SuggestedCategoryName = category.Name,
                SuggestedCategoryFullPath = category.GetFullPath()
            };
        }
        
        // 4.6. Category-type guardrail for pre-resolved categories (bank rules, user mappings)
        if (suggestion.SuggestedCategoryId.HasValue && !suggestion.IsNewCategorySuggestion)
        {
            // This costs one repository lookup for each suggestion that already has an id. If the
            // id is not found, the suggestion still passes, because nothing here rejects unknown
            // ids.
            var existingCategory = await _categoryRepository.GetByIdAsync(
                CategoryId.From(suggestion.SuggestedCategoryId.Value), ct);
            
            if (existingCategory != null)
            {
                var (typeMismatch, typeMismatchReason) = CheckCategoryTypeGuardrail(amount, existingCategory, isLiabilityAccount);
                if (typeMismatch)
                {
                    _logger.LogWarning(
                        "[Evaluator] FAIL: Pre-resolved category type guardrail blocked '{Category}' (Type={Type}) for '{Payee}' (Amount: {Amount:C})",
                        existingCategory.GetFullPath(), existingCategory.Type, payeeForLog, amount);
                    return new EvaluationOutcome(EvaluationResult.FailGuardrailBlocked, typeMismatchReason!);
                }
            }
        }

        _logger.LogDebug(
            "[Evaluator] PASS: '{Payee}' → '{Category}' @ {Confidence:P0} via {Provider}",
            payeeForLog, resolvedSuggestion.SuggestedCategoryFullPath ?? resolvedSuggestion.SuggestedCategoryName,
            resolvedSuggestion.Confidence, resolvedSuggestion.ProviderName ?? "Unknown");

        // On the id-less path, the outcome carries the resolved id, name and full path. Otherwise
        // it carries the original suggestion unchanged.
        return new EvaluationOutcome(EvaluationResult.Pass, "All validations passed", resolvedSuggestion);
    }

    /// <summary>
    /// Category-type guardrail that prevents structurally wrong categories from being applied.
    /// This catches cases where the AI suggests the right transaction but assigns it to a 
    /// category type that would break the book-closing structure (e.g., AssetCategory from
    /// the COA when LedgerCategory is expected for budgeting, or IncomeStatement for a
    /// liability transaction).
    /// </summary>
    private static (bool mismatch, string? reason) CheckCategoryTypeGuardrail(
        decimal amount, Category category, bool isLiabilityAccount)
    {
        // Balance sheet categories (Asset, Liability, Equity) and Transfer categories should never
        // be assigned to transactions by AI suggestions.
        if (category.Type.IsBalanceSheet() || category.Type == CategoryType.Transfer)
        {
            // Balance-sheet and transfer types are rejected before any sign check, so they fail
            // for every amount, including zero, and on every account type.
            var reason = $"Category '{category.GetFullPath()}' has type '{category.Type.ToDisplayString()}' " +
                         $"which is not assignable by AI (balance sheet/transfer type)";
            return (true, reason);
        }
        
        // For liability accounts, income-like categories are never valid
        if (isLiabilityAccount)
        {
            // On liability accounts the sign is not used. Income-like types are always blocked,
            // and expense-like types are always allowed.
            if (category.Type.IsIncomeLike())
            {
                var reason = $"Income category '{category.GetFullPath()}' cannot be assigned to " +
                             $"liability account transaction (Amount: {amount:C})";
                return (true, reason);
            }
            // Expense-like types are allowed on liability accounts whatever the sign, because that
            // sign does not mean money spent.
            return (false, null);
        }
        
        // For normal (asset/expense) accounts, check that the category type aligns with the amount sign
        bool amountIsNegative = amount < 0;
        bool amountIsPositive = amount > 0;
        var absAmount = Math.Abs(amount);
        
        // A zero amount matches neither branch, so any type that is not balance-sheet or transfer
        // passes.
        if (amountIsNegative)
        {
            // Expense should not use income-like categories
            if (category.Type.IsIncomeLike())
            {
                var reason = $"Income category '{category.GetFullPath()}' cannot be assigned to expense transaction (Amount: {amount:C})";
                return (true, reason);
            }
        }
        else if (amountIsPositive)
        {
            // Income should not use expense-like categories
            if (category.Type.IsExpenseLike())
            {
                // Small positive amounts on expense categories are tolerated
                if (absAmount < 500)
                {
                    return (false, null);
                }
                
                var reason = $"Expense category '{category.GetFullPath()}' assigned to large income (Amount: {amount:C}) - possible miscategorization";
                return (true, reason);
            }
        }
        
        return (false, null);
    }

    /// <summary>
    /// Maps AI category names to actual database categories
    /// </summary>
    public string MapCategoryName(string aiCategoryName)
    {
        // Null comes back as an empty string and an empty string comes back unchanged, so callers
        // always get a non-null value.
        if (string.IsNullOrEmpty(aiCategoryName))
            return aiCategoryName ?? string.Empty;

        // Direct mapping first
        if (CategoryNameMap.TryGetValue(aiCategoryName, out var mappedName))
        {
            return mappedName;
        }

        // If it's a full path, extract the last segment
        if (aiCategoryName.Contains(':'))
        {
            // Only the last segment is looked up in the map, so "Food:Coffee Shops" becomes
            // "Coffee & Cafes". If the last segment has no entry, the whole original string is
            // returned, not the segment.
            var segments = aiCategoryName.Split(':');
            var lastSegment = segments.Last().Trim();

            if (CategoryNameMap.TryGetValue(lastSegment, out var mappedSegment))
            {
                return mappedSegment;
            }
        }

        return aiCategoryName;
    }

    /// <summary>
    /// Clean AI suggestion to alpha-only and map to app category
    /// </summary>
    public static string CleanToAlphaOnly(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        // Remove all non-alpha, then trim and uppercase
        var cleaned = NonAlphaRegex.Replace(input, " ");
        return WhitespaceRegex.Replace(cleaned, " ").Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Checks for sign-based direction mismatches between the transaction amount and the suggested category.
    /// Categories are semantically marked as either income-only (for positive amounts) or expense-only (for negative amounts).
    /// For liability accounts (e.g., Credit Card), debit/credit mapping is reversed:
    ///   Debit (positive) = payment/refund, reducing debt
    ///   Credit (negative) = money used
    /// This means income categories are NEVER valid for liability accounts.
    /// </summary>
    private (bool mismatch, string? reason) CheckDirectionGuardrail(
        decimal amount, string originalName, string mappedName, bool isLiabilityAccount)
    {
        // For liability accounts like Credit Card, the sign meaning is reversed
        if (isLiabilityAccount)
        {
            // Income categories (salary, interest, etc.) are wrong for ANY credit card transaction.
            // A CC payment is a debit (money in) that reduces debt; it's not income.
            var originalIsIncome = IsIncomeCategory(originalName);
            // A mapped name that is an empty string is never treated as income.
            var mappedIsIncome = IsIncomeCategory(mappedName);

            // Any income signal blocks the category on a liability account, whatever the sign of
            // the amount.
            if (originalIsIncome || mappedIsIncome)
            {
                var reason = $"Income category '{originalName}' cannot be assigned to liability account transaction (Amount: {amount:C})";
                return (true, reason);
            }

            // Liability accounts: don't apply expense-like checks because CC purchases
            // are debits stored as negative amounts, which maps to the OPPOSITE direction.
            return (false, null);
        }

        // A zero amount fails both sign tests and always passes this guard.
        bool amountIsNegative = amount < 0;
        bool amountIsPositive = amount > 0;

        if (amountIsNegative)
        {
            // Negative amount = withdrawal/debit. Should NOT be an income category.
            var originalIsIncome = IsIncomeCategory(originalName);
            var mappedIsIncome = IsIncomeCategory(mappedName);

            if (originalIsIncome || mappedIsIncome)
            {
                var reason = $"Income category '{originalName}' cannot be assigned to expense (Amount: {amount:C})";
                return (true, reason);
            }
        }

        if (amountIsPositive)
        {
            // Positive amount = deposit/credit. Should NOT be an expense-only category.
            var originalIsExpenseOnly = IsExpenseOnlyCategory(originalName);
            // Keywords match as substrings, so "gas" also matches any name containing those
            // letters, and "rent" matches "Current". Such names are blocked on positive amounts as
            // well.
            var mappedIsExpenseOnly = IsExpenseOnlyCategory(mappedName);

            if (originalIsExpenseOnly || mappedIsExpenseOnly)
            {
                var reason = $"Expense category '{originalName}' cannot be assigned to income (Amount: {amount:C})";
                return (true, reason);
            }
        }

        return (false, null);
    }

    /// <summary>
    /// Checks if a category name is an income-only category by comparing against known income category names
    /// and known parent prefixes.
    /// </summary>
    private static bool IsIncomeCategory(string categoryName)
    {
        // Checks run from cheapest to broadest: the exact set, then the parent prefixes, then
        // keyword substrings. Any single hit marks the name as income.
        if (string.IsNullOrEmpty(categoryName))
            return false;

        // Exact match for known income-only categories
        if (IncomeCategoryNames.Contains(categoryName))
            return true;

        // Check known income parent prefixes: Income:*, Revenue:*, Earnings:*
        foreach (var prefix in IncomeParentPrefixes)
        {
            if (categoryName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        // Check for "income", "salary", "wages", "revenue", "earnings" keywords in category path
        var lowerCatName = categoryName.ToLowerInvariant();
        // These are substring matches anywhere in the path. "income tax" is not taken as an income
        // signal, so "Expenses:Income Tax" does not block negative amounts.
        var isLikelyIncome =
            (lowerCatName.Contains("income") && !lowerCatName.Contains("income tax")) ||
            lowerCatName.Contains("salary") ||
            lowerCatName.Contains("paycheck") ||
            lowerCatName.Contains("wages") ||
            lowerCatName.Contains("dividend") ||
            lowerCatName.Contains("revenue") ||
            lowerCatName.Contains("earnings");

        // "interest" keyword: only flag if the path starts with "interest" and is not an expense or charge
        if (lowerCatName.StartsWith("interest") && !lowerCatName.Contains("expense") && !lowerCatName.Contains("charge"))
            isLikelyIncome = true;

        return isLikelyIncome;
    }

    /// <summary>
    /// Checks if a category name is an expense-only category by comparing against known expense keywords.
    /// </summary>
    private static bool IsExpenseOnlyCategory(string categoryName)
    {
        if (string.IsNullOrEmpty(categoryName))
            return false;

        if (IsIncomeCategory(categoryName))
            return false;

        var lowerCatName = categoryName.ToLowerInvariant();
        // The lowercase conversion is needed because the keyword list is all lowercase and
        // Contains is case-sensitive here.
        return ExpenseOnlyKeywords.Any(keyword => lowerCatName.Contains(keyword));
    }

    /// <summary>
    /// Determines if the account type is a liability account (where debit/credit semantics are reversed:
    /// debit = money in = reduces debt, credit = money out = increases debt).
    /// For liability accounts, income categories are never valid for any transaction direction.
    /// </summary>
    private static bool IsLiabilityAccountType(string? accountType)
    {
        if (string.IsNullOrEmpty(accountType))
            return false;

        // Account types that do not parse as AccountType are treated as non-liability, so they get
        // the sign-based checks.
        return Enum.TryParse<Domain.Accounts.AccountType>(accountType, ignoreCase: true, out var parsedType)
            && parsedType.GetDefaultFinancialClass() == Domain.Accounts.FinancialClass.Liability;
    }

    /// <summary>
    /// Resolves a category by path or name from the repository
    /// </summary>
    private async Task<Category?> ResolveCategoryAsync(string categoryPath, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(categoryPath))
            return null;

        // Every call loads all categories and each step scans the whole list. The first match in
        // repository order wins.
        var allCategories = await _categoryRepository.GetAllAsync(ct);

        // Try exact full path match first
        var exact = allCategories.FirstOrDefault(c =>
            string.Equals(c.GetFullPath(), categoryPath, StringComparison.OrdinalIgnoreCase));
        // The match order runs from most to least specific: full path, leaf name, mapped leaf,
        // then substring in either direction.
        if (exact != null) return exact;

        // Try matching by leaf name only
        var leafName = categoryPath.Contains(':')
            ? categoryPath.Split(':').Last().Trim()
            : categoryPath;

        exact = allCategories.FirstOrDefault(c =>
            string.Equals(c.Name, leafName, StringComparison.OrdinalIgnoreCase));
        if (exact != null) return exact;

        // Try mapping and matching
        var mappedName = MapCategoryName(leafName);
        // Mapping is only tried when it changes the name, which avoids repeating the leaf-name
        // search.
        if (mappedName != leafName)
        {
            exact = allCategories.FirstOrDefault(c =>
                string.Equals(c.Name, mappedName, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
        }

        // Try fuzzy match (contains)
        exact = allCategories.FirstOrDefault(c =>
            c.Name.Contains(leafName, StringComparison.OrdinalIgnoreCase) ||
            leafName.Contains(c.Name, StringComparison.OrdinalIgnoreCase));

        return exact;
    }
}
