using System.Buffers.Binary;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Converts device-rooted app_settings rows into the instance-rooted shape that travels
/// in a snapshot file.
///
/// Rules:
///   1. Settings with IsEncrypted=true are device-key ciphertext — they are decrypted here with the
///      device encryption service; rows that cannot be decrypted are dropped.
///   2. Decrypted secret rows are re-encrypted with the instance passphrase key
///      and stored with IsEncrypted=true so the receiving device can decrypt them.
///   3. Instance-scoped non-secret rows stay plaintext.
///   4. When there are no secrets, no SecretMeta is produced — the passphrase prompt is skipped and
///      the phone will skip the unlock step.
/// </summary>
public sealed class InstanceSettingsMigrator : IInstanceSettingsMigrator
{
    private readonly IApiKeyEncryptionService _api;
    private readonly IInstanceSecretProtector _protector;

    public InstanceSettingsMigrator(IApiKeyEncryptionService api, IInstanceSecretProtector protector)
    {
        _api = api;
        _protector = protector;
    }

    /// <summary>
    /// Converts a set of device-rooted <see cref="PcSettingRow"/> values into the instance-rooted
    /// shape (plaintext non-secrets + instance-encrypted secrets + optional <see cref="InstanceSecretMeta"/>).
    ///
    /// When <paramref name="passphrase"/> is non-empty and at least one decryptable secret exists,
    /// a salt is generated, the passphrase is stretched into a key with the default Argon2 parameters,
    /// and a verifier blob is computed. All secret rows are re-encrypted with that key.
    ///
    /// When there are no secrets: <see cref="InstanceSettingsMigrationPayload.SecretMeta"/> is null —
    /// the phone skips the passphrase prompt entirely.
    /// </summary>
    /// <param name="pcSettings">Device setting rows; encrypted rows are decrypted here.</param>
    /// <param name="passphrase">Passphrase for instance encryption. Empty = no encryption (local-only snapshot).</param>
    public InstanceSettingsMigrationPayload BuildPayload(
        IEnumerable<PcSettingRow> pcSettings,
        string passphrase)
    {
        // Only keys listed in InstanceSettingScope are kept. The IsEncrypted flag, not SecretKeys,
        // decides which rows are treated as secrets.
        var all = pcSettings.Where(r => InstanceSettingScope.IsInstanceScoped(r.Category, r.Key)).ToList();
        var secretRows = all.Where(r => r.IsEncrypted).ToList();
        var plainRows = all.Where(r => !r.IsEncrypted).ToList();

        // Attempt to decrypt secrets with the device protector.
        // Silently skip rows that the device cannot decrypt.
        var decryptedSecrets = secretRows
            .Select(r => (row: r, plain: _api.Decrypt(r.Value)))
            .Where(t => !string.IsNullOrEmpty(t.plain))
            .ToList();

        // Both conditions are required. With an empty passphrase, decrypted secrets are left out
        // of the snapshot. With no decryptable secrets, no key or meta is produced even if a
        // passphrase is given.
        var hasSecrets = !string.IsNullOrEmpty(passphrase) && decryptedSecrets.Count > 0;

        byte[]? derivedKey = null;
        InstanceSecretMeta? secretMeta = null;

        // Key derivation and the verifier run only when there is something to encrypt, so a
        // snapshot without secrets carries no SecretMeta.
        if (hasSecrets)
        {
            // Stored in the snapshot header so every receiving instance uses the same params
            // without any negotiation.
            var salt = _protector.GenerateSalt();
            var parameters = Argon2Parameters.Default;
            derivedKey = _protector.DeriveKey(passphrase, salt, parameters);
            var verifier = _protector.CreateVerifier(derivedKey);

            // The salt and Argon2 parameters are saved with the verifier so the receiver can
            // re-derive the same key from the passphrase and check it before decrypting.
            secretMeta = InstanceSecretMeta.Create(salt, parameters.MemoryKb, parameters.Iterations, parameters.Parallelism, verifier);
        }

        // Build the plaintext (non-secret) settings.
        var instanceSettings = new List<InstanceSetting>();
        foreach (var row in plainRows)
            instanceSettings.Add(InstanceSetting.Create(row.Category, row.Key, row.Value, row.ValueType, false));

        // Re-encrypt secret settings with the instance key.
        if (hasSecrets)
        {
            // One derived key encrypts every secret row, and the caller receives it in DerivedKey.
            foreach (var (row, plainText) in decryptedSecrets)
            {
                var ciphertext = _protector.Encrypt(derivedKey!, plainText);
                instanceSettings.Add(InstanceSetting.Create(row.Category, row.Key, ciphertext, row.ValueType, true));
            }
        }

        // The count is nonzero only when decryptable secrets existed but no passphrase was given.
        // For example, three secrets with an empty passphrase give 3, and callers should warn
        // about them.
        var skipped = hasSecrets ? 0 : decryptedSecrets.Count;

        return new InstanceSettingsMigrationPayload(instanceSettings, secretMeta, derivedKey, skipped);
    }
}
