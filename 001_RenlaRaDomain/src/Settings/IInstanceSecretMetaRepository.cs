using System.Threading;
using System.Threading.Tasks;

namespace RenlaRa.Domain.Settings;

/// <summary>
/// Repository for instance secret metadata (singleton).
/// </summary>
public interface IInstanceSecretMetaRepository
{
    /// <summary>
    /// Gets the instance secret metadata.
    /// </summary>
    Task<InstanceSecretMeta?> GetAsync(CancellationToken ct = default);

    /// <summary>
    /// Adds new instance secret metadata.
    /// </summary>
    Task AddAsync(InstanceSecretMeta meta, CancellationToken ct = default);

    /// <summary>
    /// Updates the instance secret metadata.
    /// </summary>
    Task UpdateAsync(InstanceSecretMeta meta, CancellationToken ct = default);
}
