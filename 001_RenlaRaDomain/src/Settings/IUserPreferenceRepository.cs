using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaRa.Domain.Settings;

/// <summary>
/// Repository for user preferences.
/// </summary>
public interface IUserPreferenceRepository
{
    /// <summary>
    /// Gets a preference by key.
    /// </summary>
    Task<UserPreference?> GetByKeyAsync(string key, CancellationToken ct = default);

    /// <summary>
    /// Gets all preferences.
    /// </summary>
    Task<IReadOnlyList<UserPreference>> GetAllAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets preferences by category (prefix match on key).
    /// </summary>
    Task<IReadOnlyList<UserPreference>> GetByCategoryAsync(string category, CancellationToken ct = default);

    /// <summary>
    /// Adds a new preference.
    /// </summary>
    Task AddAsync(UserPreference preference, CancellationToken ct = default);

    /// <summary>
    /// Updates an existing preference.
    /// </summary>
    Task UpdateAsync(UserPreference preference, CancellationToken ct = default);

    /// <summary>
    /// Deletes a preference.
    /// </summary>
    Task DeleteAsync(UserPreference preference, CancellationToken ct = default);

    /// <summary>
    /// Deletes all preferences.
    /// </summary>
    Task DeleteAllAsync(CancellationToken ct = default);

    /// <summary>
    /// Checks if a preference exists.
    /// </summary>
    Task<bool> ExistsAsync(string key, CancellationToken ct = default);
}
