namespace RenlaRa.Desktop.Services;

/// <summary>
/// Short-lived in-memory cache of 32-byte AES keys keyed by instance id.
/// Lets the settings service auto-unlock silently after a recent passphrase
/// prompt without re-prompting.
/// </summary>
public interface IInstanceKeyCache
{
    /// <summary>Returns a defensive copy, or null if absent or expired.</summary>
    byte[]? GetKey(string instanceId);

    /// <summary>Stores a defensive 32-byte copy of a derived key.</summary>
    void StoreKey(string instanceId, byte[] key);

    /// <summary>Removes any cached key for the given instance.</summary>
    void Forget(string instanceId);
}
