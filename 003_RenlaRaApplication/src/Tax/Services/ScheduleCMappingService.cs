using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Tax;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tax.Services;

/// <summary>
/// Service for managing Schedule C category mappings.
/// Maps user categories to Schedule C line items for tax reporting.
/// </summary>
public class ScheduleCMappingService : IScheduleCMappingService
{
    private readonly ICategoryScheduleCMappingRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly Dictionary<Guid, ScheduleCLine> _categoryMappings = new();
    private readonly Dictionary<string, ScheduleCLine> _nameMappings = new(StringComparer.OrdinalIgnoreCase);
    private bool _isLoaded = false;

    /// <summary>
    /// Default mappings by common category name (fallback when no explicit mapping)
    /// </summary>
    private static readonly Dictionary<string, ScheduleCLine> DefaultNameMappings = new(StringComparer.OrdinalIgnoreCase)
    {
        // Advertising and Marketing
        { "Advertising", ScheduleCLine.Line8_Advertising },
        { "Marketing", ScheduleCLine.Line8_Advertising },
        { "Marketing & Advertising", ScheduleCLine.Line8_Advertising },
        { "Ads", ScheduleCLine.Line8_Advertising },
        { "Promotions", ScheduleCLine.Line8_Advertising },
        { "Digital Advertising", ScheduleCLine.Line8_Advertising },
        { "Google Ads", ScheduleCLine.Line8_Advertising },
        { "Website Hosting", ScheduleCLine.Line8_Advertising },

        // Car and Truck (Line 9)
        { "Transportation", ScheduleCLine.Line9_CarAndTruck },
        { "Gas", ScheduleCLine.Line9_CarAndTruck },
        { "Gas & Fuel", ScheduleCLine.Line9_CarAndTruck },
        { "Fuel", ScheduleCLine.Line9_CarAndTruck },
        { "Auto", ScheduleCLine.Line9_CarAndTruck },
        { "Car", ScheduleCLine.Line9_CarAndTruck },
        { "Mileage", ScheduleCLine.Line9_CarAndTruck },
        { "Parking", ScheduleCLine.Line9_CarAndTruck },
        { "Tolls", ScheduleCLine.Line9_CarAndTruck },
        { "Gas and Food", ScheduleCLine.Line9_CarAndTruck },
        { "Automotive", ScheduleCLine.Line9_CarAndTruck },
        { "Rideshare", ScheduleCLine.Line9_CarAndTruck },

        // Commissions and Fees (Line 10)
        { "Commissions", ScheduleCLine.Line10_CommissionsAndFees },
        { "Referral Fees", ScheduleCLine.Line10_CommissionsAndFees },
        { "Platform Fees", ScheduleCLine.Line10_CommissionsAndFees },
        { "Transaction Fees", ScheduleCLine.Line10_CommissionsAndFees },
        { "Payment Processing Fees", ScheduleCLine.Line10_CommissionsAndFees },

        // Contract Labor (Line 11)
        { "Contract Labor", ScheduleCLine.Line11_ContractLabor },
        { "Contractors", ScheduleCLine.Line11_ContractLabor },
        { "Subcontractors", ScheduleCLine.Line11_ContractLabor },
        { "Freelancers", ScheduleCLine.Line11_ContractLabor },

        // Depreciation (Line 13)
        { "Depreciation", ScheduleCLine.Line13_Depreciation },

        // Insurance (Line 15)
        { "Business Insurance", ScheduleCLine.Line15_Insurance },
        { "General Liability Insurance", ScheduleCLine.Line15_Insurance },
        { "Professional Liability Insurance", ScheduleCLine.Line15_Insurance },
        { "Liability Insurance", ScheduleCLine.Line15_Insurance },
        { "E&O Insurance", ScheduleCLine.Line15_Insurance },
        { "Professional Insurance", ScheduleCLine.Line15_Insurance },
        { "Insurance Expense", ScheduleCLine.Line15_Insurance },
        { "Workers Compensation", ScheduleCLine.Line15_Insurance },

        // Mortgage Interest (Line 16a)
        { "Mortgage Interest", ScheduleCLine.Line16_InterestMortgage },

        // Interest Expense (Line 16b)
        { "Interest Expense", ScheduleCLine.Line17_InterestOther },
        { "Loan Interest", ScheduleCLine.Line17_InterestOther },

        // Legal and Professional (Line 17)
        { "Legal", ScheduleCLine.Line18_LegalAndProfessional },
        { "Legal Fees", ScheduleCLine.Line18_LegalAndProfessional },
        { "Accounting", ScheduleCLine.Line18_LegalAndProfessional },
        { "Accounting Fees", ScheduleCLine.Line18_LegalAndProfessional },
        { "Professional Services", ScheduleCLine.Line18_LegalAndProfessional },
        { "Consulting", ScheduleCLine.Line18_LegalAndProfessional },
        { "Business Consulting", ScheduleCLine.Line18_LegalAndProfessional },
        { "Bookkeeping", ScheduleCLine.Line18_LegalAndProfessional },
        { "Tax Prep", ScheduleCLine.Line18_LegalAndProfessional },

        // Office Expense (Line 18)
        { "Office Supplies", ScheduleCLine.Line19_OfficeExpense },
        { "Office Expense", ScheduleCLine.Line19_OfficeExpense },
        { "Office Expenses", ScheduleCLine.Line19_OfficeExpense },
        { "Office", ScheduleCLine.Line19_OfficeExpense },
        { "Stationery", ScheduleCLine.Line19_OfficeExpense },
        { "Printing", ScheduleCLine.Line19_OfficeExpense },
        { "Printing Costs", ScheduleCLine.Line19_OfficeExpense },
        { "Postage & Shipping", ScheduleCLine.Line19_OfficeExpense },
        { "Postage", ScheduleCLine.Line19_OfficeExpense },

        // Rent/Lease (Line 20a) - Equipment Rental
        { "Equipment Rental", ScheduleCLine.Line21_RentVehiclesEquipment },
        { "Equipment Lease", ScheduleCLine.Line21_RentVehiclesEquipment },

        // Rent/Lease (Line 20b) - Other Business Property
        { "Rent", ScheduleCLine.Line22_RentBusinessProperty },
        { "Rent Payment", ScheduleCLine.Line22_RentBusinessProperty },
        { "Office Rent", ScheduleCLine.Line22_RentBusinessProperty },
        { "Coworking", ScheduleCLine.Line22_RentBusinessProperty },
        { "Rent Expense", ScheduleCLine.Line22_RentBusinessProperty },

        // Repairs and Maintenance (Line 21)
        { "Repairs", ScheduleCLine.Line23_RepairsAndMaintenance },
        { "Maintenance", ScheduleCLine.Line23_RepairsAndMaintenance },
        { "Equipment Repair", ScheduleCLine.Line23_RepairsAndMaintenance },

        // Supplies (Line 22)
        { "Supplies", ScheduleCLine.Line24_Supplies },
        { "Business Supplies", ScheduleCLine.Line24_Supplies },

        // Taxes and Licenses (Line 23)
        { "Licenses", ScheduleCLine.Line25_TaxesAndLicenses },
        { "Permits", ScheduleCLine.Line25_TaxesAndLicenses },
        { "Business License", ScheduleCLine.Line25_TaxesAndLicenses },
        { "State Taxes", ScheduleCLine.Line25_TaxesAndLicenses },
        { "Local Taxes", ScheduleCLine.Line25_TaxesAndLicenses },

        // Travel (Line 24a)
        { "Travel", ScheduleCLine.Line26_Travel },
        { "Business Travel", ScheduleCLine.Line26_Travel },
        { "Flights", ScheduleCLine.Line26_Travel },
        { "Airfare", ScheduleCLine.Line26_Travel },
        { "Hotels", ScheduleCLine.Line26_Travel },
        { "Lodging", ScheduleCLine.Line26_Travel },
        { "Travel Expense", ScheduleCLine.Line26_Travel },

        // Meals (Line 24b) - 50% DEDUCTIBLE
        { "Meals", ScheduleCLine.Line27_Meals },
        { "Business Meals", ScheduleCLine.Line27_Meals },
        { "Dining", ScheduleCLine.Line27_Meals },
        { "Restaurants", ScheduleCLine.Line27_Meals },
        { "Coffee Shops", ScheduleCLine.Line27_Meals },
        { "Fast Food", ScheduleCLine.Line27_Meals },
        { "Food & Dining", ScheduleCLine.Line27_Meals },
        { "Client Entertainment", ScheduleCLine.Line27_Meals },
        { "Meals and Entertainment", ScheduleCLine.Line27_Meals },

        // Utilities (Line 25)
        { "Utilities", ScheduleCLine.Line28_Utilities },
        { "Phone", ScheduleCLine.Line28_Utilities },
        { "Phone Service", ScheduleCLine.Line28_Utilities },
        { "Internet", ScheduleCLine.Line28_Utilities },
        { "Internet Service", ScheduleCLine.Line28_Utilities },
        { "Cell Phone", ScheduleCLine.Line28_Utilities },
        { "Business Phone", ScheduleCLine.Line28_Utilities },
        { "Bills and Utilities", ScheduleCLine.Line28_Utilities },
        { "Telephone Expense", ScheduleCLine.Line28_Utilities },
        { "Internet and Online fees", ScheduleCLine.Line28_Utilities },
        { "Electric", ScheduleCLine.Line28_Utilities },
        { "Water & Sewer", ScheduleCLine.Line28_Utilities },
        { "Natural Gas", ScheduleCLine.Line28_Utilities },

        // Other Expenses (Line 27a)
        { "Software", ScheduleCLine.Line30_OtherExpenses },
        { "Business Software", ScheduleCLine.Line30_OtherExpenses },
        { "Subscriptions", ScheduleCLine.Line30_OtherExpenses },
        { "SaaS", ScheduleCLine.Line30_OtherExpenses },
        { "Cloud Services", ScheduleCLine.Line30_OtherExpenses },
        { "Web Hosting", ScheduleCLine.Line30_OtherExpenses },
        { "Domain", ScheduleCLine.Line30_OtherExpenses },
        { "Professional Development", ScheduleCLine.Line30_OtherExpenses },
        { "Education", ScheduleCLine.Line30_OtherExpenses },
        { "Training", ScheduleCLine.Line30_OtherExpenses },
        { "Books", ScheduleCLine.Line30_OtherExpenses },
        { "Bank Fees", ScheduleCLine.Line30_OtherExpenses },
        { "Miscellaneous", ScheduleCLine.Line30_OtherExpenses },
        { "Dues and Subscriptions", ScheduleCLine.Line30_OtherExpenses },
        { "Computer Software-Hardware", ScheduleCLine.Line30_OtherExpenses },
        { "Misc Expenses", ScheduleCLine.Line30_OtherExpenses }
    };

    /// <summary>
    /// Keyword-based mappings for pattern matching on category names
    /// Contains all fuzzy matching rules for category-to-Schedule C mapping
    /// </summary>
    private static readonly Dictionary<string[], ScheduleCLine> KeywordMappings = new()
    {
        { new[] { "advertis", "market", "promo" }, ScheduleCLine.Line8_Advertising },
        { new[] { "car", "truck", "auto", "gas", "fuel", "mile", "park", "toll", "automotive", "rideshare" }, ScheduleCLine.Line9_CarAndTruck },
        { new[] { "commission", "referral", "processing fee" }, ScheduleCLine.Line10_CommissionsAndFees },
        { new[] { "contract", "1099", "freelance", "subcontract" }, ScheduleCLine.Line11_ContractLabor },
        { new[] { "depreciat" }, ScheduleCLine.Line13_Depreciation },
        { new[] { "insurance", "liability", "e&o", "workers comp" }, ScheduleCLine.Line15_Insurance },
        { new[] { "mortgage interest" }, ScheduleCLine.Line16_InterestMortgage },
        { new[] { "interest expense", "loan interest" }, ScheduleCLine.Line17_InterestOther },
        { new[] { "legal", "attorney", "lawyer", "account", "cpa", "bookkeep" }, ScheduleCLine.Line18_LegalAndProfessional },
        { new[] { "office", "stationery", "print", "paper", "ink", "postage", "shipping" }, ScheduleCLine.Line19_OfficeExpense },
        { new[] { "equipment rental", "equipment lease" }, ScheduleCLine.Line21_RentVehiclesEquipment },
        { new[] { "rent", "lease", "cowork" }, ScheduleCLine.Line22_RentBusinessProperty },
        { new[] { "repair", "maintenan", "fix" }, ScheduleCLine.Line23_RepairsAndMaintenance },
        { new[] { "supplie" }, ScheduleCLine.Line24_Supplies },
        { new[] { "license", "permit", "registrat" }, ScheduleCLine.Line25_TaxesAndLicenses },
        { new[] { "travel", "flight", "airfare", "hotel", "lodg" }, ScheduleCLine.Line26_Travel },
        { new[] { "meal", "lunch", "dinner", "breakfast", "dining", "food", "restaurant", "coffee" }, ScheduleCLine.Line27_Meals },
        { new[] { "utilit", "phone", "internet", "cell", "electric", "water", "telephone" }, ScheduleCLine.Line28_Utilities },
        { new[] { "software", "subscript", "saas", "cloud", "host", "domain" }, ScheduleCLine.Line30_OtherExpenses }
    };

    public ScheduleCMappingService(
        ICategoryScheduleCMappingRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    #region IScheduleCMappingService Implementation

    /// <summary>
    /// Gets the Schedule C line mapping for a category by Guid (async).
    /// </summary>
    public async Task<ScheduleCLine?> GetMappingAsync(Guid categoryId, CancellationToken ct = default)
    {
        // The category-id cache is filled on first use only. Changes made to storage through other
        // means are not seen until LoadMappingsAsync runs again.
        if (!_isLoaded)
        {
            await LoadMappingsAsync(ct);
        }

        return _categoryMappings.TryGetValue(categoryId, out var line) ? line : null;
    }

    /// <summary>
    /// Gets the Schedule C line mapping for a category by name (async).
    /// Checks custom mappings first, then falls back to default mappings.
    /// </summary>
    public async Task<ScheduleCLine?> GetMappingByNameAsync(string categoryName, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(categoryName))
            return null;

        if (!_isLoaded)
        {
            await LoadMappingsAsync(ct);
        }

        return GetMappingByNameInternal(categoryName);
    }

    /// <summary>
    /// Gets the Schedule C line mapping for a category by name (synchronous).
    /// Checks custom mappings first, then falls back to default mappings.
    /// </summary>
    public ScheduleCLine? GetMapping(string categoryName)
    {
        if (string.IsNullOrWhiteSpace(categoryName))
            return null;

        return GetMappingByNameInternal(categoryName);
    }

    /// <summary>
    /// Internal method to get mapping by name (used by both sync and async methods)
    /// </summary>
    private ScheduleCLine? GetMappingByNameInternal(string categoryName)
    {
        // Check custom name mappings first
        if (_nameMappings.TryGetValue(categoryName, out var customLine))
            return customLine;

        // Check if this is a tax-deductible category "Business: Advertising"
        if (categoryName.StartsWith("Business:", StringComparison.OrdinalIgnoreCase))
        {
            // The literal 9 is the length of "Business:", so the text after the prefix is kept,
            // e.g. "Business: Advertising" gives "Advertising". Changing the prefix string means
            // changing this count too.
            var subCategory = categoryName.Substring(9).Trim();
            if (_nameMappings.TryGetValue(subCategory, out customLine))
                return customLine;

            if (DefaultNameMappings.TryGetValue(subCategory, out var defaultLine))
                return defaultLine;
        }

        // Check the last segment of a colon-separated category path
        var colonIndex = categoryName.LastIndexOf(':');
        // Only the text after the last colon is tried, so "Expenses: Business: Advertising" gives
        // "Advertising". A colon at index 0 is skipped, and a trailing colon gives an empty
        // segment that matches no mapping.
        if (colonIndex > 0)
        {
            var subCategory = categoryName.Substring(colonIndex + 1).Trim();
            if (_nameMappings.TryGetValue(subCategory, out customLine))
                return customLine;

            if (DefaultNameMappings.TryGetValue(subCategory, out var defaultLine))
                return defaultLine;
        }

        // Check default name mappings
        if (DefaultNameMappings.TryGetValue(categoryName, out var defaultNameLine))
            return defaultNameLine;

        // Unlike SuggestMapping there is no keyword match and no catch-all line, so unknown names
        // stay unmapped.
        return null;
    }

    /// <summary>
    /// Sets a Schedule C line mapping for a category by Guid.
    /// </summary>
    public async Task SetMappingAsync(Guid categoryId, ScheduleCLine? line, CancellationToken ct = default)
    {
        if (!_isLoaded)
        {
            await LoadMappingsAsync(ct);
        }

        // Get existing mapping
        var existingMapping = await _repository.GetByCategoryIdAsync(new CategoryId(categoryId), ct);

        if (line.HasValue)
        {
            if (existingMapping != null)
            {
                // Update existing
                existingMapping.UpdateMapping(line.Value, null);
                await _repository.UpdateAsync(existingMapping, ct);
            }
            else
            {
                // Create new
                var newMapping = CategoryScheduleCMapping.Create(new CategoryId(categoryId), line.Value, true, null);
                await _repository.AddAsync(newMapping, ct);
            }

            // The cache is written before SaveChangesAsync. If saving throws, the cache holds a
            // mapping that storage does not.
            _categoryMappings[categoryId] = line.Value;
        }
        else
        {
            // Remove mapping
            if (existingMapping != null)
            {
                await _repository.DeleteAsync(existingMapping, ct);
            }
            // Remove on a missing key is a no-op, so clearing a mapping that never existed still
            // only saves and does nothing else.
            _categoryMappings.Remove(categoryId);
        }

        // Nothing is persisted until this call. Add, update and delete above only stage the change
        // in the unit of work.
        await _unitOfWork.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Sets a Schedule C line mapping for a category by name (in-memory only).
    /// Note: Name mappings are not persisted to database.
    /// </summary>
    public void SetMapping(string categoryName, ScheduleCLine? line)
    {
        // Blank names are ignored and never stored, so the lookups, which also reject blank names,
        // stay consistent with what can be set.
        if (string.IsNullOrWhiteSpace(categoryName))
            return;

        if (line.HasValue)
        {
            // The name dictionary ignores case, so setting "meals" replaces an earlier "Meals"
            // rather than adding a second entry.
            _nameMappings[categoryName] = line.Value;
        }
        else
        {
            _nameMappings.Remove(categoryName);
        }
    }

    /// <summary>
    /// Gets all Schedule C mappings (async, from database).
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, ScheduleCLine>> GetAllMappingsAsync(CancellationToken ct = default)
    {
        if (!_isLoaded)
        {
            await LoadMappingsAsync(ct);
        }

        // This is a read-only wrapper over the live cache rather than a copy, so later changes to
        // the mappings show through to callers who keep it.
        return _categoryMappings.AsReadOnly();
    }

    /// <summary>
    /// Gets all Schedule C mappings (synchronous, combined defaults and custom).
    /// </summary>
    public IReadOnlyDictionary<string, ScheduleCLine> GetAllMappings()
    {
        var all = new Dictionary<string, ScheduleCLine>(StringComparer.OrdinalIgnoreCase);

        foreach (var (name, line) in DefaultNameMappings)
        {
            // Built-in entries go in first so that custom name mappings written after them
            // override an entry with the same name. The result ignores case like both sources.
            all[name] = line;
        }

        foreach (var (name, line) in _nameMappings)
        {
            all[name] = line;
        }

        return all.AsReadOnly();
    }

    /// <summary>
    /// Suggests a Schedule C mapping based on category name using keyword matching.
    /// </summary>
    public ScheduleCLine? SuggestMapping(string categoryName)
    {
        if (string.IsNullOrWhiteSpace(categoryName))
            return null;

        // First check exact matches
        if (DefaultNameMappings.TryGetValue(categoryName, out var exactMatch))
            return exactMatch;

        // Check "Business: Category" pattern
        if (categoryName.StartsWith("Business:", StringComparison.OrdinalIgnoreCase))
        {
            // The 9 here is again the length of "Business:" and must stay in step with the prefix
            // test above.
            var subCategory = categoryName.Substring(9).Trim();
            if (DefaultNameMappings.TryGetValue(subCategory, out var subMatch))
                return subMatch;
        }

        // Check if it's a category with colon separator (e.g., "Expenses: Business: Advertising")
        var colonIndex = categoryName.LastIndexOf(':');
        // For a single "Business:" prefix this finds the same segment the prefix check already
        // tried, so the lookup repeats. Deeper paths reach here with only their last segment.
        if (colonIndex > 0)
        {
            var subCategory = categoryName.Substring(colonIndex + 1).Trim();
            if (DefaultNameMappings.TryGetValue(subCategory, out var subCategoryMatch))
                return subCategoryMatch;
        }

        // Try keyword-based suggestions using the keyword mappings
        var lowerCategory = categoryName.ToLowerInvariant();
        foreach (var (keywords, scheduleLine) in KeywordMappings)
        {
            // Rules are tried in dictionary enumeration order and the first substring hit wins, so
            // a name that holds keywords of two lines gets whichever rule comes first. For example
            // "Gas and Food Delivery" hits "gas" in the car rule before "food" in the meals rule.
            // Short keywords such as "car", "ink", "fix" and "cell" also match inside unrelated
            // words, so a new keyword can pull existing names away from the line they reach today.
            if (keywords.Any(k => lowerCategory.Contains(k)))
                return scheduleLine;
        }

        // Default to "Other Expenses" for unknown categories
        return ScheduleCLine.Line30_OtherExpenses;
    }

    /// <summary>
    /// Gets Schedule C expense lines (Lines 8-27).
    /// </summary>
    public IReadOnlyList<ScheduleCLine> GetExpenseLines()
    {
        // A new list is built on every call, so callers may keep or change it without affecting
        // later calls. The order sets the order callers list the lines in.
        return new List<ScheduleCLine>
        {
            ScheduleCLine.Line8_Advertising,
            ScheduleCLine.Line9_CarAndTruck,
            ScheduleCLine.Line10_CommissionsAndFees,
            ScheduleCLine.Line11_ContractLabor,
            ScheduleCLine.Line12_Depletion,
            ScheduleCLine.Line13_Depreciation,
            ScheduleCLine.Line14_EmployeeBenefitPrograms,
            ScheduleCLine.Line15_Insurance,
            ScheduleCLine.Line16_InterestMortgage,
            ScheduleCLine.Line17_InterestOther,
            ScheduleCLine.Line18_LegalAndProfessional,
            ScheduleCLine.Line19_OfficeExpense,
            ScheduleCLine.Line20_PensionAndProfitSharing,
            ScheduleCLine.Line21_RentVehiclesEquipment,
            ScheduleCLine.Line22_RentBusinessProperty,
            ScheduleCLine.Line23_RepairsAndMaintenance,
            ScheduleCLine.Line24_Supplies,
            ScheduleCLine.Line25_TaxesAndLicenses,
            ScheduleCLine.Line26_Travel,
            ScheduleCLine.Line27_Meals,
            ScheduleCLine.Line28_Utilities,
            ScheduleCLine.Line29_Wages,
            ScheduleCLine.Line30_OtherExpenses
        };
    }

    /// <summary>
    /// Gets Schedule C income lines.
    /// </summary>
    public IReadOnlyList<ScheduleCLine> GetIncomeLines()
    {
        return new List<ScheduleCLine>
        {
            ScheduleCLine.Line1_GrossReceipts,
            ScheduleCLine.Line6_OtherIncome
        };
    }

    /// <summary>
    /// Gets available Schedule C expense lines for UI selection.
    /// </summary>
    public IReadOnlyList<ScheduleCLine> GetAvailableExpenseLines() => GetExpenseLines();

    /// <summary>
    /// Gets available Schedule C income lines for UI selection.
    /// </summary>
    public IReadOnlyList<ScheduleCLine> GetAvailableIncomeLines() => GetIncomeLines();

    /// <summary>
    /// Saves mappings to database.
    /// </summary>
    public async Task SaveMappingsAsync(CancellationToken ct = default)
    {
        await _unitOfWork.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Loads mappings from database.
    /// </summary>
    public async Task LoadMappingsAsync(CancellationToken ct = default)
    {
        _categoryMappings.Clear();
        // Name mappings live only in memory, so a reload after the first load drops every custom
        // name mapping set through SetMapping. The first load keeps those set before it.
        if (_isLoaded)
            _nameMappings.Clear();

        var mappings = await _repository.GetAllAsync(ct);
        foreach (var mapping in mappings)
        {
            // Stored rows are keyed by category id. A second row for the same id overwrites the
            // first, and the last one read wins.
            _categoryMappings[mapping.CategoryId.Value] = mapping.ScheduleCLine;
        }

        _isLoaded = true;
    }

    /// <summary>
    /// Resets all mappings to defaults.
    /// </summary>
    public async Task ResetToDefaultsAsync(CancellationToken ct = default)
    {
        // Stored rows are deleted and saved before the caches are cleared. If either call throws,
        // the cached mappings are left as they were.
        await _repository.DeleteAllAsync(ct);
        await _unitOfWork.SaveChangesAsync(ct);
        _categoryMappings.Clear();
        _nameMappings.Clear();
        // Marking the cache as loaded stops the next read from reloading, which is correct because
        // storage was just emptied.
        _isLoaded = true;
    }

    /// <summary>
    /// Resets to default mappings (synchronous, in-memory only).
    /// </summary>
    public void ResetToDefaults()
    {
        _categoryMappings.Clear();
        _nameMappings.Clear();
        // Only the memory is cleared. Stored mappings remain, but because the flag is set they are
        // not reloaded until LoadMappingsAsync is called directly.
        _isLoaded = true;
    }

    #endregion
}
