/*
 * Turns a user's manual category correction into stored learning for later categorization. The
 * merchant text is normalized, and the category is checked to exist before anything is written.
 * Then a pattern rule is recorded under the normalized text, and a matching PayeeMaster is updated
 * or a new one is created and saved. When a categorization cache is injected, the new mapping is
 * added to it and the cache is then invalidated. Any failure after the input check is logged and
 * returned as a failed LearningResult rather than thrown.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Learning;

/// <summary>
/// Service for recording learning data that improves future categorization.
/// Creates learning rules, updates PayeeMaster, and invalidates caches.
/// </summary>
public class LearningRulesService : ILearningRulesService
{
    private readonly IAILearningRepository _learningRepository;
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional dependency, null by default; when absent, the cache update and the invalidation are
    /// skipped by the null checks.
    /// </summary>
    private readonly RenlaRa.Application.Banking.Services.ICategorizationCache? _categorizationCache;
    private readonly ILogger<LearningRulesService> _logger;

    public LearningRulesService(
        IAILearningRepository learningRepository,
        IPayeeMasterRepository payeeMasterRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<LearningRulesService> logger,
        RenlaRa.Application.Banking.Services.ICategorizationCache? categorizationCache = null)
    {
        _learningRepository = learningRepository;
        _payeeMasterRepository = payeeMasterRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _categorizationCache = categorizationCache;
        _logger = logger;
    }

    /// <summary>
    /// Records a learning event when user manually corrects a categorization.
    /// Creates three-layer learning: normalized pattern, PayeeMaster default, and cache update.
    /// </summary>
    public async Task<LearningResult> LearnFromCorrectionAsync(
        string merchantDescription,
        Guid categoryId,
        BusinessType businessType,
        CancellationToken ct = default)
    {
        // This guard sits outside the try block, so blank input returns a failed result without
        // any logging or repository calls.
        if (string.IsNullOrWhiteSpace(merchantDescription))
        {
            return new LearningResult(false, null, null, "Merchant description is required");
        }

        try
        {
            var normalizedMerchant = NormalizeMerchant(merchantDescription);
            var categoryIdTyped = new CategoryId(categoryId);
            
            _logger.LogInformation(
                "Learning from correction: '{Merchant}' -> Category {CategoryId}, BusinessType {BusinessType}",
                merchantDescription, categoryId, businessType);

            // Verify category exists
            var category = await _categoryRepository.GetByIdAsync(categoryIdTyped, ct);
            // An unknown category ends the method before any write, so no rule or payee is created
            // for it.
            if (category == null)
            {
                return new LearningResult(false, null, null, $"Category {categoryId} not found");
            }

            // LAYER 1: Record Learning (creates normalized pattern rule)
            string? ruleCreated = null;
            // The rule is keyed by the normalized text, so "Walmart #1234 Store" is recorded as
            // "WALMART STORE", and that key is also what the result reports as the rule.
            await _learningRepository.RecordLearningAsync(normalizedMerchant, categoryIdTyped, businessType, ct);
            ruleCreated = normalizedMerchant;
            _logger.LogDebug("Layer 1: Created learning rule for '{NormalizedMerchant}'", normalizedMerchant);

            // LAYER 2: Update PayeeMaster Default (update the matching payee or create a new one)
            string? payeeUpdated = null;
            // Payee matching uses the raw description, not the normalized key used for the rule
            // and the cache.
            var existingPayee = await _payeeMasterRepository.FindMatchingAsync(merchantDescription, ct);
            if (existingPayee != null)
            {
                // The matched payee gets this correction's category and business type, and the
                // change is saved straight away.
                existingPayee.SetDefaults(categoryIdTyped, businessType);
                await _unitOfWork.SaveChangesAsync(ct);
                payeeUpdated = existingPayee.Name;
                _logger.LogDebug("Layer 2: Updated PayeeMaster '{PayeeName}' with default category", existingPayee.Name);
            }
            else
            {
                // Create new payee from this merchant
                var newPayee = PayeeMaster.Create(
                    CleanMerchantName(merchantDescription),
                    categoryIdTyped,
                    businessType);
                // The new payee's name is the cleaned description, but its pattern is the
                // unaltered description text.
                newPayee.AddPattern(merchantDescription);
                await _payeeMasterRepository.AddAsync(newPayee, ct);
                await _unitOfWork.SaveChangesAsync(ct);
                payeeUpdated = newPayee.Name;
                _logger.LogDebug("Layer 2: Created new PayeeMaster '{PayeeName}' with pattern", newPayee.Name);
            }

            // LAYER 3: Update Categorization Cache
            if (_categorizationCache != null)
            {
                // The cache key is the normalized merchant, with the category Guid, its name and
                // its full path.
                _categorizationCache.AddMapping(
                    normalizedMerchant,
                    categoryId,
                    category.Name,
                    category.GetFullPath(),
                    businessType);
                _logger.LogDebug("Layer 3: Updated categorization cache for '{NormalizedMerchant}'", normalizedMerchant);
            }

            // Invalidate all related caches
            InvalidateCaches();

            _logger.LogInformation(
                "Learning complete: Rule='{Rule}', PayeeMaster='{PayeeMaster}'",
                ruleCreated, payeeUpdated);
            // Success reports the normalized rule key and the name of the payee that was updated
            // or created.
            return new LearningResult(true, ruleCreated, payeeUpdated, null);
        }
        catch (Exception ex)
        {
            // Any exception, from a repository, SaveChangesAsync or the cache, is logged and its
            // message is returned as the failure reason.
            _logger.LogError(ex, "Failed to learn from correction for '{Merchant}'", merchantDescription);
            return new LearningResult(false, null, null, ex.Message);
        }
    }

    /// <summary>
    /// Invalidates all categorization-related caches.
    /// Call this after bulk operations or when rules are updated.
    /// </summary>
    public void InvalidateCaches()
    {
        // With no cache injected, this call only writes the debug log.
        _categorizationCache?.Invalidate();
        _logger.LogDebug("Categorization caches invalidated after learning");
    }

    /// <summary>
    /// Gets statistics about learning data.
    /// </summary>
    public async Task<(int TotalRules, int WithCategory, int WithoutCategory)> GetStatisticsAsync(
        CancellationToken ct = default)
    {
        // Every learning record is loaded into memory to count it, and the uncategorized count is
        // found by subtraction; for example, 10 records with 7 categorized give (10, 7, 3).
        var allLearning = (await _learningRepository.GetAllAsync(ct)).ToList();
        
        var totalRules = allLearning.Count;
        var withCategory = allLearning.Count(r => r.CategoryId != null);
        var withoutCategory = totalRules - withCategory;

        return (totalRules, withCategory, withoutCategory);
    }

    /// <summary>
    /// Keeps only the letters A–Z and whitespace, after uppercasing. For example, "Walmart #1234
    /// Store" becomes "WALMART #1234 STORE", then "WALMART # STORE", then "WALMART  STORE", and
    /// finally "WALMART STORE". Other characters, including accented letters, are dropped, and an
    /// all-digit description normalizes to an empty string.
    /// </summary>
    private static string NormalizeMerchant(string merchantDescription)
    {
        if (string.IsNullOrWhiteSpace(merchantDescription))
            return string.Empty;

        // Uppercase and normalize
        var normalized = merchantDescription.ToUpperInvariant();
        
        // Remove number sequences (store numbers, reference numbers)
        normalized = Regex.Replace(normalized, @"\d+", "");
        
        // Remove common punctuation and symbols
        normalized = Regex.Replace(normalized, @"[^A-Z\s]", "");
        
        // Compress multiple spaces to single space
        normalized = Regex.Replace(normalized, @"\s+", " ");
        
        return normalized.Trim();
    }

    /// <summary>
    /// Builds a readable payee name. For example, "WALMART #1234 STORE INC" loses "#1234", then the
    /// " INC" suffix, has its spaces collapsed to "WALMART STORE", and is title-cased to "Walmart
    /// Store". A suffix is removed only when it is a whole word after whitespace, so "COSTCO" is
    /// left unchanged.
    /// </summary>
    private static string CleanMerchantName(string merchantDescription)
    {
        if (string.IsNullOrWhiteSpace(merchantDescription))
            return "Unknown";

        // Remove numbers (store numbers, reference numbers)
        var cleaned = Regex.Replace(merchantDescription, @"#?\d+", "");
        
        // Remove common suffixes
        cleaned = Regex.Replace(cleaned, @"\s+(LLC|INC|CORP|LTD|CO|COMPANY)\b", "", RegexOptions.IgnoreCase);
        
        // Normalize whitespace
        cleaned = Regex.Replace(cleaned, @"\s+", " ").Trim();
        
        // Title case (first letter of each word capitalized)
        if (!string.IsNullOrEmpty(cleaned))
        {
            // The text is lowercased first because ToTitleCase leaves all-uppercase words as they
            // are. The result follows the current culture.
            cleaned = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(cleaned.ToLower());
        }
        
        // Falls back to "Unknown" when cleaning removes everything, as with "#12345".
        return string.IsNullOrWhiteSpace(cleaned) ? "Unknown" : cleaned;
    }
}
