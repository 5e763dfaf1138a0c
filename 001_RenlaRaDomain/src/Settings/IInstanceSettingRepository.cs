using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaRa.Domain.Settings;

/// <summary>
/// Repository for instance settings.
/// </summary>
public interface IInstanceSettingRepository
{
    /// <summary>
    /// Gets an instance setting by category and key.
    /// </summary>
    Task<InstanceSetting?> GetByKeyAsync(string category, string key, CancellationToken ct = default);

    /// <summary>
    /// Gets all instance settings.
    /// </summary>
    Task<IReadOnlyList<InstanceSetting>> GetAllAsync(CancellationToken ct = default);

    /// <summary>
    /// Adds a new instance setting.
    /// </summary>
    Task AddAsync(InstanceSetting setting, CancellationToken ct = default);

    /// <summary>
    /// Updates an existing instance setting.
    /// </summary>
    Task UpdateAsync(InstanceSetting setting, CancellationToken ct = default);

    /// <summary>
    /// Deletes an instance setting.
    /// </summary>
    Task DeleteAsync(InstanceSetting setting, CancellationToken ct = default);
}
