namespace RenlaRa.Desktop.Services;

/// <summary>
/// Minimal row shape used by the migrator.
/// Carries the exact AppSetting fields the migrator needs to build domain entities.
/// </summary>
/// <param name="Category">Category segment of the compound key (e.g. "AI").</param>
/// <param name="Key">Key segment of the compound key (e.g. "ClaudeApiKey").</param>
/// <param name="Value">
/// Stored value — may be ciphertext when <paramref name="IsEncrypted"/> is true.
/// The migrator decrypts ciphertext rows to plaintext before re-encrypting with the instance passphrase.
/// </param>
/// <param name="ValueType">Type tag of the value (e.g. "String", "Bool", "Int", "Decimal").</param>
/// <param name="IsEncrypted">True when <paramref name="Value"/> is a device-encrypted blob.</param>
public sealed record PcSettingRow(string Category, string Key, string Value, string ValueType, bool IsEncrypted);

/// <summary>
/// Result of building an instance snapshot: the instance-scoped settings to place in the
/// snapshot and, when secrets were present, the matching <see cref="Domain.Settings.InstanceSecretMeta"/>.
/// </summary>
/// <param name="Settings">
/// Instance-scoped settings ready to encode into a snapshot.
/// Secret rows carry instance-encrypted ciphertext when secrets are present;
/// all other instance-scoped rows are plaintext.
/// </param>
/// <param name="SecretMeta">
/// KDF parameters + salt + verifier, or <c>null</c> when no secrets are present / no passphrase given.
/// </param>
/// <param name="DerivedKey">
/// The key derived from the passphrase, or <c>null</c> when no secrets.
/// </param>
/// <param name="SecretsSkipped">
/// Count of decryptable secret rows left out of the snapshot because no passphrase was given.
/// Callers should surface a warning when this is greater than zero.
/// </param>
public sealed record InstanceSettingsMigrationPayload(
    IReadOnlyList<Domain.Settings.InstanceSetting> Settings,
    Domain.Settings.InstanceSecretMeta? SecretMeta,
    byte[]? DerivedKey,
    int SecretsSkipped);
