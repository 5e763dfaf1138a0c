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
        { "Advertising", ScheduleCLine.Advertising },
        { "Marketing", ScheduleCLine.Advertising },
        { "Marketing & Advertising", ScheduleCLine.Advertising },
        { "Ads", ScheduleCLine.Advertising },
        { "Promotions", ScheduleCLine.Advertising },
        { "Digital Advertising", ScheduleCLine.Advertising },
        { "Google Ads", ScheduleCLine.Advertising },
        { "Website Hosting", ScheduleCLine.Advertising },

        // Car and Truck (Line 9)
        { "Transportation", ScheduleCLine.CarAndTruck },
        { "Gas", ScheduleCLine.CarAndTruck },
        { "Gas & Fuel", ScheduleCLine.CarAndTruck },
        { "Fuel", ScheduleCLine.CarAndTruck },
        { "Auto", ScheduleCLine.CarAndTruck },
        { "Car", ScheduleCLine.CarAndTruck },
        { "Mileage", ScheduleCLine.CarAndTruck },
        { "Parking", ScheduleCLine.CarAndTruck },
        { "Tolls", ScheduleCLine.CarAndTruck },
        { "Gas and Food", ScheduleCLine.CarAndTruck },
        { "Automotive", ScheduleCLine.CarAndTruck },
        { "Rideshare", ScheduleCLine.CarAndTruck },

        // Commissions and Fees (Line 10)
        { "Commissions", ScheduleCLine.CommissionsAndFees },
        { "Referral Fees", ScheduleCLine.CommissionsAndFees },
        { "Platform Fees", ScheduleCLine.CommissionsAndFees },
        { "Transaction Fees", ScheduleCLine.CommissionsAndFees },
        { "Payment Processing Fees", ScheduleCLine.CommissionsAndFees },

        // Contract Labor (Line 11)
        { "Contract Labor", ScheduleCLine.ContractLabor },
        { "Contractors", ScheduleCLine.ContractLabor },
        { "Subcontractors", ScheduleCLine.ContractLabor },
        { "Freelancers", ScheduleCLine.ContractLabor },

        // Depreciation (Line 13)
        { "Depreciation", ScheduleCLine.Depreciation },

        // Insurance (Line 15)
        { "Business Insurance", ScheduleCLine.Insurance },
        { "General Liability Insurance", ScheduleCLine.Insurance },
        { "Professional Liability Insurance", ScheduleCLine.Insurance },
        { "Liability Insurance", ScheduleCLine.Insurance },
        { "E&O Insurance", ScheduleCLine.Insurance },
        { "Professional Insurance", ScheduleCLine.Insurance },
        { "Insurance Expense", ScheduleCLine.Insurance },
        { "Workers Compensation", ScheduleCLine.Insurance },

        // Mortgage Interest (Line 16a)
        { "Mortgage Interest", ScheduleCLine.MortgageInterest },

        // Interest Expense (Line 16b)
        { "Interest Expense", ScheduleCLine.OtherInterest },
        { "Loan Interest", ScheduleCLine.OtherInterest },

        // Legal and Professional (Line 17)
        { "Legal", ScheduleCLine.LegalAndProfessional },
        { "Legal Fees", ScheduleCLine.LegalAndProfessional },
        { "Accounting", ScheduleCLine.LegalAndProfessional },
        { "Accounting Fees", ScheduleCLine.LegalAndProfessional },
        { "Professional Services", ScheduleCLine.LegalAndProfessional },
        { "Consulting", ScheduleCLine.LegalAndProfessional },
        { "Business Consulting", ScheduleCLine.LegalAndProfessional },
        { "Bookkeeping", ScheduleCLine.LegalAndProfessional },
        { "Tax Prep", ScheduleCLine.LegalAndProfessional },

        // Office Expense (Line 18)
        { "Office Supplies", ScheduleCLine.OfficeExpense },
        { "Office Expense", ScheduleCLine.OfficeExpense },
        { "Office Expenses", ScheduleCLine.OfficeExpense },
        { "Office", ScheduleCLine.OfficeExpense },
        { "Stationery", ScheduleCLine.OfficeExpense },
        { "Printing", ScheduleCLine.OfficeExpense },
        { "Printing Costs", ScheduleCLine.OfficeExpense },
        { "Postage & Shipping", ScheduleCLine.OfficeExpense },
        { "Postage", ScheduleCLine.OfficeExpense },

        // Rent/Lease (Line 20a) - Equipment Rental
        { "Equipment Rental", ScheduleCLine.RentEquipment },
        { "Equipment Lease", ScheduleCLine.RentEquipment },

        // Rent/Lease (Line 20b) - Other Business Property
        { "Rent", ScheduleCLine.RentOtherProperty },
        { "Rent Payment", ScheduleCLine.RentOtherProperty },
        { "Office Rent", ScheduleCLine.RentOtherProperty },
        { "Coworking", ScheduleCLine.RentOtherProperty },
        { "Rent Expense", ScheduleCLine.RentOtherProperty },

        // Repairs and Maintenance (Line 21)
        { "Repairs", ScheduleCLine.RepairsMaintenance },
        { "Maintenance", ScheduleCLine.RepairsMaintenance },
        { "Equipment Repair", ScheduleCLine.RepairsMaintenance },

        // Supplies (Line 22)
        { "Supplies", ScheduleCLine.Supplies },
        { "Business Supplies", ScheduleCLine.Supplies },

        // Taxes and Licenses (Line 23)
        { "Licenses", ScheduleCLine.Taxes },
        { "Permits", ScheduleCLine.Taxes },
        { "Business License", ScheduleCLine.Taxes },
        { "State Taxes", ScheduleCLine.Taxes },
        { "Local Taxes", ScheduleCLine.Taxes },

        // Travel (Line 24a)
        { "Travel", ScheduleCLine.TravelExpense },
        { "Business Travel", ScheduleCLine.TravelExpense },
        { "Flights", ScheduleCLine.TravelExpense },
        { "Airfare", ScheduleCLine.TravelExpense },
        { "Hotels", ScheduleCLine.TravelExpense },
        { "Lodging", ScheduleCLine.TravelExpense },
        { "Travel Expense", ScheduleCLine.TravelExpense },

        // Meals (Line 24b) - 50% DEDUCTIBLE
        { "Meals", ScheduleCLine.DeductibleMeals },
        { "Business Meals", ScheduleCLine.DeductibleMeals },
        { "Dining", ScheduleCLine.DeductibleMeals },
        { "Restaurants", ScheduleCLine.DeductibleMeals },
        { "Coffee Shops", ScheduleCLine.DeductibleMeals },
        { "Fast Food", ScheduleCLine.DeductibleMeals },
        { "Food & Dining", ScheduleCLine.DeductibleMeals },
        { "Client Entertainment", ScheduleCLine.DeductibleMeals },
        { "Meals and Entertainment", ScheduleCLine.DeductibleMeals },

        // Utilities (Line 25)
        { "Utilities", ScheduleCLine.Utilities },
        { "Phone", ScheduleCLine.Utilities },
        { "Phone Service", ScheduleCLine.Utilities },
        { "Internet", ScheduleCLine.Utilities },
        { "Internet Service", ScheduleCLine.Utilities },
        { "Cell Phone", ScheduleCLine.Utilities },
        { "Business Phone", ScheduleCLine.Utilities },
        { "Bills and Utilities", ScheduleCLine.Utilities },
        { "Telephone Expense", ScheduleCLine.Utilities },
        { "Internet and Online fees", ScheduleCLine.Utilities },
        { "Electric", ScheduleCLine.Utilities },
        { "Water & Sewer", ScheduleCLine.Utilities },
        { "Natural Gas", ScheduleCLine.Utilities },

        // Other Expenses (Line 27a)
        { "Software", ScheduleCLine.OtherExpenses },
        { "Business Software", ScheduleCLine.OtherExpenses },
        { "Subscriptions", ScheduleCLine.OtherExpenses },
        { "SaaS", ScheduleCLine.OtherExpenses },
        { "Cloud Services", ScheduleCLine.OtherExpenses },
        { "Web Hosting", ScheduleCLine.OtherExpenses },
        { "Domain", ScheduleCLine.OtherExpenses },
        { "Professional Development", ScheduleCLine.OtherExpenses },
        { "Education", ScheduleCLine.OtherExpenses },
        { "Training", ScheduleCLine.OtherExpenses },
        { "Books", ScheduleCLine.OtherExpenses },
        { "Bank Fees", ScheduleCLine.OtherExpenses },
        { "Miscellaneous", ScheduleCLine.OtherExpenses },
        { "Dues and Subscriptions", ScheduleCLine.OtherExpenses },
        { "Computer Software-Hardware", ScheduleCLine.OtherExpenses },
        { "Misc Expenses", ScheduleCLine.OtherExpenses }
    };

    /// <summary>
    /// Keyword-based mappings for pattern matching on category names
    /// Contains all fuzzy matching rules for category-to-Schedule C mapping
    /// </summary>
    private static readonly Dictionary<string[], ScheduleCLine> KeywordMappings = new()
    {
        { new[] { "advertis", "market", "promo" }, ScheduleCLine.Advertising },
        { new[] { "car", "truck", "auto", "gas", "fuel", "mile", "park", "toll", "automotive", "rideshare" }, ScheduleCLine.CarAndTruck },
        { new[] { "commission", "referral", "processing fee" }, ScheduleCLine.CommissionsAndFees },
        { new[] { "contract", "1099", "freelance", "subcontract" }, ScheduleCLine.ContractLabor },
        { new[] { "depreciat" }, ScheduleCLine.Depreciation },
        { new[] { "insurance", "liability", "e&o", "workers comp" }, ScheduleCLine.Insurance },
        { new[] { "mortgage interest" }, ScheduleCLine.MortgageInterest },
        { new[] { "interest expense", "loan interest" }, ScheduleCLine.OtherInterest },
        { new[] { "legal", "attorney", "lawyer", "account", "cpa", "bookkeep" }, ScheduleCLine.LegalAndProfessional },
        { new[] { "office", "stationery", "print", "paper", "ink", "postage", "shipping" }, ScheduleCLine.OfficeExpense },
        { new[] { "equipment rental", "equipment lease" }, ScheduleCLine.RentEquipment },
        { new[] { "rent", "lease", "cowork" }, ScheduleCLine.RentOtherProperty },
        { new[] { "repair", "maintenan", "fix" }, ScheduleCLine.RepairsMaintenance },
        { new[] { "supplie" }, ScheduleCLine.Supplies },
        { new[] { "license", "permit", "registrat" }, ScheduleCLine.Taxes },
        { new[] { "travel", "flight", "airfare", "hotel", "lodg" }, ScheduleCLine.TravelExpense },
        { new[] { "meal", "lunch", "dinner", "breakfast", "dining", "food", "restaurant", "coffee" }, ScheduleCLine.DeductibleMeals },
        { new[] { "utilit", "phone", "internet", "cell", "electric", "water", "telephone" }, ScheduleCLine.Utilities },
        { new[] { "software", "subscript", "saas", "cloud", "host", "domain" }, ScheduleCLine.OtherExpenses }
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
        return ScheduleCLine.OtherExpenses;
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
            ScheduleCLine.Advertising,
            ScheduleCLine.CarAndTruck,
            ScheduleCLine.CommissionsAndFees,
            ScheduleCLine.ContractLabor,
            ScheduleCLine.Depletion,
            ScheduleCLine.Depreciation,
            ScheduleCLine.EmployeeBenefits,
            ScheduleCLine.Insurance,
            ScheduleCLine.MortgageInterest,
            ScheduleCLine.OtherInterest,
            ScheduleCLine.LegalAndProfessional,
            ScheduleCLine.OfficeExpense,
            ScheduleCLine.PensionContributions,
            ScheduleCLine.RentEquipment,
            ScheduleCLine.RentOtherProperty,
            ScheduleCLine.RepairsMaintenance,
            ScheduleCLine.Supplies,
            ScheduleCLine.Taxes,
            ScheduleCLine.TravelExpense,
            ScheduleCLine.DeductibleMeals,
            ScheduleCLine.Utilities,
            ScheduleCLine.WagesEmployment,
            ScheduleCLine.OtherExpenses
        };
    }

    /// <summary>
    /// Gets Schedule C income lines.
    /// </summary>
    public IReadOnlyList<ScheduleCLine> GetIncomeLines()
    {
        return new List<ScheduleCLine>
        {
            ScheduleCLine.GrossReceipts,
            ScheduleCLine.OtherIncome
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
        // Name mappings live only in memory, so each load drops every custom name mapping set
        // through SetMapping.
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
