/*
 * Keeps a case-insensitive map from category name to Schedule C line, seeded from fixed defaults;
 * the name-based methods read and change that map in memory. The Guid-keyed async methods ignore
 * their arguments and return null, an empty dictionary or a completed task. Both reset methods
 * rebuild the map from the defaults. The line lists are static and shared by every instance, and
 * each Get/GetAvailable pair returns the same list.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Tax;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Design-time stub for IScheduleCMappingService.
///
/// Static, in-memory only. ResetToDefaultsAsync just calls our own
/// ResetToDefaults() - it never persists anything.
/// </summary>
internal class DesignTimeScheduleCMappingService : IScheduleCMappingService
{
    // Default category-name to Schedule C line mappings.
    private static readonly Dictionary<string, ScheduleCLine> DefaultMappings = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Advertising", ScheduleCLine.Line8_Advertising },
        { "Marketing", ScheduleCLine.Line8_Advertising },
        { "Transportation", ScheduleCLine.Line9_CarAndTruck },
        { "Gas", ScheduleCLine.Line9_CarAndTruck },
        { "Commissions", ScheduleCLine.Line10_CommissionsAndFees },
        { "Contract Labor", ScheduleCLine.Line11_ContractLabor },
        { "Business Insurance", ScheduleCLine.Line15_Insurance },
        { "Legal", ScheduleCLine.Line18_LegalAndProfessional },
        { "Office Supplies", ScheduleCLine.Line19_OfficeExpense },
        { "Rent", ScheduleCLine.Line21_RentVehiclesEquipment },
        { "Travel", ScheduleCLine.Line26_Travel },
        { "Meals", ScheduleCLine.Line27_Meals },
        { "Utilities", ScheduleCLine.Line28_Utilities },
        { "Software", ScheduleCLine.Line30_OtherExpenses },
    };

    // Schedule C expense lines offered for mapping.
    private static readonly List<ScheduleCLine> ExpenseLines =
    [
        ScheduleCLine.Line8_Advertising,
        ScheduleCLine.Line9_CarAndTruck,
        ScheduleCLine.Line10_CommissionsAndFees,
        ScheduleCLine.Line11_ContractLabor,
        ScheduleCLine.Line15_Insurance,
        ScheduleCLine.Line18_LegalAndProfessional,
        ScheduleCLine.Line19_OfficeExpense,
        ScheduleCLine.Line21_RentVehiclesEquipment,
        ScheduleCLine.Line26_Travel,
        ScheduleCLine.Line27_Meals,
        ScheduleCLine.Line28_Utilities,
        ScheduleCLine.Line30_OtherExpenses,
    ];

    /// <summary>
    /// Holds only the two income lines; GetIncomeLines and GetAvailableIncomeLines both return this
    /// same list.
    /// </summary>
    private static readonly List<ScheduleCLine> IncomeLines =
    [
        ScheduleCLine.Line1_GrossReceipts,
        ScheduleCLine.Line6_OtherIncome,
    ];

    /// <summary>
    /// Field initializers run before the constructor body regardless of where they appear in the
    /// class, so _mappings already exists when the defaults are copied in.
    /// </summary>
    public DesignTimeScheduleCMappingService()
    {
        // Start the in-memory mappings with the defaults.
        foreach (var kvp in DefaultMappings)
            _mappings[kvp.Key] = kvp.Value;
    }

    /// <summary>
    /// With OrdinalIgnoreCase, "gas" and "GAS" hit the same entry, so SetMapping with a different
    /// casing overwrites the existing mapping instead of adding a second one.
    /// </summary>
    private readonly Dictionary<string, ScheduleCLine> _mappings = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Always null, because the in-memory map is keyed by name and has no Guid keys to look up.
    /// </summary>
    public Task<ScheduleCLine?> GetMappingAsync(Guid categoryId, CancellationToken ct = default)
        => Task.FromResult<ScheduleCLine?>(null);

    public Task<ScheduleCLine?> GetMappingByNameAsync(string categoryName, CancellationToken ct = default)
        => Task.FromResult(GetMapping(categoryName));

    public Task SetMappingAsync(Guid categoryId, ScheduleCLine? line, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<IReadOnlyDictionary<Guid, ScheduleCLine>> GetAllMappingsAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyDictionary<Guid, ScheduleCLine>>(
            new Dictionary<Guid, ScheduleCLine>());

    public Task SaveMappingsAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task LoadMappingsAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task ResetToDefaultsAsync(CancellationToken ct = default)
    {
        ResetToDefaults();
        return Task.CompletedTask;
    }

    public ScheduleCLine? GetMapping(string categoryName)
    {
        // Returns null for blank or whitespace names before the lookup; otherwise it returns null
        // only when the name has no mapping.
        if (string.IsNullOrWhiteSpace(categoryName)) return null;
        return _mappings.TryGetValue(categoryName, out var line) ? line : null;
    }

    public void SetMapping(string categoryName, ScheduleCLine? line)
    {
        // Ignores blank names; a null line removes the mapping, and removing a name that has no
        // mapping does nothing.
        if (string.IsNullOrWhiteSpace(categoryName)) return;

        if (line.HasValue)
            _mappings[categoryName] = line.Value;
        else
            _mappings.Remove(categoryName);
    }

    /// <summary>
    /// AsReadOnly wraps the live dictionary rather than copying it, so later SetMapping or
    /// ResetToDefaults calls show through the returned view.
    /// </summary>
    public IReadOnlyDictionary<string, ScheduleCLine> GetAllMappings()
        => _mappings.AsReadOnly();

    /// <summary>
    /// Never returns null. A mapped name gives its line, so "travel" gives Line26_Travel, and an
    /// unmapped name such as "Payroll" gives Line30_OtherExpenses.
    /// </summary>
    public ScheduleCLine? SuggestMapping(string categoryName)
    {
        if (_mappings.TryGetValue(categoryName, out var line))
            return line;

        // Unknown category - fall back to Other Expenses.
        return ScheduleCLine.Line30_OtherExpenses;
    }

    public void ResetToDefaults()
    {
        // Clearing first also drops names added through SetMapping; without it, those custom
        // entries would survive a reset.
        _mappings.Clear();
        foreach (var kvp in DefaultMappings)
            _mappings[kvp.Key] = kvp.Value;
    }

    /// <summary>
    /// Both expense getters return the same shared static list of twelve lines.
    /// </summary>
    public IReadOnlyList<ScheduleCLine> GetExpenseLines()
        => ExpenseLines;

    public IReadOnlyList<ScheduleCLine> GetAvailableExpenseLines()
        => ExpenseLines;

    public IReadOnlyList<ScheduleCLine> GetIncomeLines()
        => IncomeLines;

    public IReadOnlyList<ScheduleCLine> GetAvailableIncomeLines()
        => IncomeLines;
}
