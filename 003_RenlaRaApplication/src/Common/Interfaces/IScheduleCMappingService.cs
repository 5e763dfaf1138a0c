using RenlaRa.Domain.Tax;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for managing Schedule C line item mappings.
/// </summary>
public interface IScheduleCMappingService
{
    /// <summary>
    /// Gets the Schedule C line mapping for a category.
    /// </summary>
    /// <param name="categoryId">The category ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The mapped line, or null if not mapped.</returns>
    Task<ScheduleCLine?> GetMappingAsync(Guid categoryId, CancellationToken ct = default);

    /// <summary>
    /// Gets the Schedule C line mapping for a category by name.
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The mapped line, or null if not mapped.</returns>
    Task<ScheduleCLine?> GetMappingByNameAsync(string categoryName, CancellationToken ct = default);

    /// <summary>
    /// Gets the Schedule C line mapping for a category by name (synchronous).
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <returns>The mapped line, or null if not mapped.</returns>
    ScheduleCLine? GetMapping(string categoryName);

    /// <summary>
    /// Sets the Schedule C line mapping for a category.
    /// </summary>
    /// <param name="categoryId">The category ID.</param>
    /// <param name="line">The Schedule C line to map to, or null to remove mapping.</param>
    /// <param name="ct">Cancellation token.</param>
    Task SetMappingAsync(Guid categoryId, ScheduleCLine? line, CancellationToken ct = default);

    /// <summary>
    /// Sets the Schedule C line mapping for a category by name (synchronous).
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <param name="line">The Schedule C line to map to, or null to remove mapping.</param>
    void SetMapping(string categoryName, ScheduleCLine? line);

    /// <summary>
    /// Gets all category-to-line mappings.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Dictionary of category ID to Schedule C line.</returns>
    Task<IReadOnlyDictionary<Guid, ScheduleCLine>> GetAllMappingsAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets all category-to-line mappings (synchronous).
    /// </summary>
    /// <returns>Dictionary of category name to Schedule C line.</returns>
    IReadOnlyDictionary<string, ScheduleCLine> GetAllMappings();

    /// <summary>
    /// Suggests a Schedule C line based on category name (auto-detect).
    /// </summary>
    /// <param name="categoryName">The category name to analyze.</param>
    /// <returns>Suggested Schedule C line, or null if can't determine.</returns>
    ScheduleCLine? SuggestMapping(string categoryName);

    /// <summary>
    /// Gets all available Schedule C expense lines.
    /// </summary>
    /// <returns>List of expense lines sorted by line order.</returns>
    IReadOnlyList<ScheduleCLine> GetExpenseLines();

    /// <summary>
    /// Gets available Schedule C expense lines excluding already used ones.
    /// </summary>
    /// <returns>List of available expense lines sorted by line order.</returns>
    IReadOnlyList<ScheduleCLine> GetAvailableExpenseLines();

    /// <summary>
    /// Gets all available Schedule C income lines.
    /// </summary>
    /// <returns>List of income lines sorted by line order.</returns>
    IReadOnlyList<ScheduleCLine> GetIncomeLines();

    /// <summary>
    /// Gets available Schedule C income lines excluding already used ones.
    /// </summary>
    /// <returns>List of available income lines sorted by line order.</returns>
    IReadOnlyList<ScheduleCLine> GetAvailableIncomeLines();

    /// <summary>
    /// Saves the current mappings to persistent storage.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    Task SaveMappingsAsync(CancellationToken ct = default);

    /// <summary>
    /// Loads mappings from persistent storage.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    Task LoadMappingsAsync(CancellationToken ct = default);

    /// <summary>
    /// Resets all mappings to the current year defaults.
    /// </summary>
    Task ResetToDefaultsAsync(CancellationToken ct = default);

    /// <summary>
    /// Resets all mappings to the current year defaults (synchronous).
    /// </summary>
    void ResetToDefaults();
}
