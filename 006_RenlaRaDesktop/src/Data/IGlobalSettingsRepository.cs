using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RenlaRa.Desktop.Data;

/// <summary>
/// Repository interface for global settings (not file-specific) in the application SQLite database.
/// </summary>
public interface IGlobalSettingsRepository
{
    /// <summary>
    /// Get a setting by category and key
    /// </summary>
    Task<AppSetting?> GetAsync(string category, string key, CancellationToken ct = default);

    /// <summary>
    /// Get all settings in a category
    /// </summary>
    Task<IReadOnlyList<AppSetting>> GetByCategoryAsync(string category, CancellationToken ct = default);

    /// <summary>
    /// Get all global settings
    /// </summary>
    Task<IReadOnlyList<AppSetting>> GetAllAsync(CancellationToken ct = default);

    /// <summary>
    /// Set a setting value (creates if not exists)
    /// </summary>
    Task SetAsync(string category, string key, string value, string valueType, bool isEncrypted = false, CancellationToken ct = default);

    /// <summary>
    /// Delete a setting
    /// </summary>
    Task DeleteAsync(string category, string key, CancellationToken ct = default);

    /// <summary>
    /// Delete all settings in a category
    /// </summary>
    Task DeleteCategoryAsync(string category, CancellationToken ct = default);

    /// <summary>
    /// Check if a setting exists
    /// </summary>
    Task<bool> ExistsAsync(string category, string key, CancellationToken ct = default);
}
