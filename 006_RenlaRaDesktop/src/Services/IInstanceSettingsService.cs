/*
 * Declares passphrase-protected storage of instance settings as string key/value pairs: each saved
 * value carries a category, a value type and a secret flag, and unlocking goes either through the
 * cache or through a passphrase that can be remembered.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

public interface IInstanceSettingsService
{
    bool IsUnlocked { get; }

    Task<bool> HasPassphraseAsync(CancellationToken ct = default);

    Task<IReadOnlyDictionary<string, string>> LoadAsync(CancellationToken ct = default);

    Task SaveAsync(string category, string key, string value, string valueType, bool isSecret, CancellationToken ct = default);

    Task<bool> TryUnlockFromCacheAsync(CancellationToken ct = default);

    Task<bool> UnlockAsync(string passphrase, bool remember = true, CancellationToken ct = default);

    void Reset();

    Task<ChangePassphraseResult> ChangePassphraseAsync(string currentPassphrase, string newPassphrase, CancellationToken ct = default);
}
