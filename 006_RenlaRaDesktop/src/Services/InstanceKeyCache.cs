using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Stores derived instance AES keys encrypted with the PC device key so users are not
/// re-prompted for the instance passphrase on every launch.
///
/// Storage model: a JSON dictionary of hashedId -> device-key-encrypted base64 key.
/// The device key never leaves this machine, so no passphrase is needed to retrieve
/// the stored key.
///
/// Blast radius: a rogue process on the same unlocked session could call
/// <c>GetKey</c> and retrieve a cached instance key. That is an accepted risk;
/// the long-lived passphrase is never stored here.
/// </summary>
public sealed class InstanceKeyCache : IInstanceKeyCache
{
    /// <summary>
    /// Device encryption wraps each cached key, so the cache file alone does not reveal the keys.
    /// </summary>
    private readonly IApiKeyEncryptionService _encryption;
    private readonly string _cacheFilePath;

    /// <summary>
    /// Initialises the cache.
    /// </summary>
    /// <param name="encryption">Device-level encryption service that owns the PC key.</param>
    /// <param name="cacheFilePath">
    /// Override the default file path — intended for unit tests.
    /// Defaults to <c>%LocalAppData%\RenlaRa\instance-key-cache.json</c>.
    /// </param>
    public InstanceKeyCache(IApiKeyEncryptionService encryption, string? cacheFilePath = null)
    {
        _encryption = encryption;
        _cacheFilePath = cacheFilePath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RenlaRa",
            "instance-key-cache.json");
    }

    /// <inheritdoc/>
    public byte[]? GetKey(string instanceId)
    {
        try
        {
            var dict = LoadDict();
            // The cache stores only a SHA-256 hash of the instance ID, so the file never holds the
            // ID itself. The same ID always maps to the same lowercase hex entry.
            var idHash = HashId(instanceId);
            if (!dict.TryGetValue(idHash, out var encryptedEntry))
                return null;

            // A decrypt result that is null or empty counts as a cache miss. Callers then unlock
            // explicitly instead of getting an empty key.
            var decryptedBase64 = _encryption.Decrypt(encryptedEntry);
            if (string.IsNullOrEmpty(decryptedBase64))
                return null;

            // This mirrors StoreKey, which base64-encodes the raw key bytes before encrypting
            // them.
            return Convert.FromBase64String(decryptedBase64);
        }
        catch
        {
            // Cache unavailable or stale — caller should run explicit unlock.
            return null;
        }
    }

    /// <inheritdoc/>
    public void StoreKey(string instanceId, byte[] key)
    {
        try
        {
            // This is a read-modify-write of the whole file, so entries for other instances
            // survive. Two concurrent writers can lose each other's update.
            var dict = LoadDict();
            var idHash = HashId(instanceId);
            var base64 = Convert.ToBase64String(key);
            dict[idHash] = _encryption.Encrypt(base64);
            SaveDict(dict);
        }
        catch
        {
            // Caching is a convenience — failure is silent; caller can still function.
        }
    }

    /// <inheritdoc/>
    public void Forget(string instanceId)
    {
        try
        {
            var dict = LoadDict();
            var idHash = HashId(instanceId);
            // The file is rewritten only when an entry was actually removed.
            if (dict.Remove(idHash))
                SaveDict(dict);
        }
        catch
        {
            // Forget failure is non-critical.
        }
    }

    // -------------------------------------------------------------------------
    // Helpers
    // -------------------------------------------------------------------------

    private static string HashId(string instanceId) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(instanceId))).ToLowerInvariant();

    private Dictionary<string, string> LoadDict()
    {
        try
        {
            // A missing, unreadable or corrupt file yields an empty dictionary. A later StoreKey
            // then overwrites the corrupt file with fresh content.
            if (!File.Exists(_cacheFilePath))
                return new Dictionary<string, string>(StringComparer.Ordinal);

            var json = File.ReadAllText(_cacheFilePath);
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json)
                   ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }
        catch
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }
    }

    private void SaveDict(Dictionary<string, string> dict)
    {
        var dir = Path.GetDirectoryName(_cacheFilePath);
        // This creates the folder on first write. A bare file name has no directory part and
        // writes into the current directory.
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        var json = JsonSerializer.Serialize(dict);
        File.WriteAllText(_cacheFilePath, json);
    }
}
