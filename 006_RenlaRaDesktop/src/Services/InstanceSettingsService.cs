/*
 * Keeps the desktop instance's settings in the database through mediator queries and commands, and
 * encrypts rows marked secret under a key derived from a passphrase. The derived key is held in
 * _key, and while it is null the service is locked: loading leaves encrypted rows out, and saving
 * refuses secrets. Unlocking either derives the key from the passphrase using the stored salt,
 * Argon2 parameters and verifier, or creates that metadata on first use. A key cached under the
 * current database path can unlock the service instead, but only after it checks out against the
 * verifier. Changing the passphrase decrypts the encrypted rows with the old key and sends them
 * re-encrypted under a new one, and on the SQLite provider loading returns an empty dictionary
 * while saving does nothing.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Settings.InstanceSettings.Commands.ChangeInstancePassphrase;
using RenlaRa.Application.Settings.InstanceSettings.Commands.SetInstanceSetting;
using RenlaRa.Application.Settings.InstanceSettings.Commands.UpsertInstanceSecretMeta;
using RenlaRa.Application.Settings.InstanceSettings.DTOs;
using RenlaRa.Application.Settings.InstanceSettings.Queries.GetInstanceSecretMeta;
using RenlaRa.Application.Settings.InstanceSettings.Queries.GetInstanceSettings;
using Serilog;

namespace RenlaRa.Desktop.Services;

public sealed class InstanceSettingsService : IInstanceSettingsService
{
    private readonly IScopedMediator _mediator;
    private readonly IInstanceSecretProtector _protector;
    private readonly IInstanceKeyCache _cache;
    private readonly IDatabaseProviderFactory _providerFactory;
    private readonly IDatabasePathProvider _pathProvider;
    /// <summary>
    /// The derived instance key, where null means locked. It is set by a verified unlock, a
    /// verified cache restore or a passphrase change, and cleared only by Reset.
    /// </summary>
    private byte[]? _key;

    public InstanceSettingsService(
        IScopedMediator mediator,
        IInstanceSecretProtector protector,
        IInstanceKeyCache cache,
        IDatabaseProviderFactory providerFactory,
        IDatabasePathProvider pathProvider)
    {
        _mediator = mediator;
        _protector = protector;
        _cache = cache;
        _providerFactory = providerFactory;
        _pathProvider = pathProvider;
    }

    /// <summary>
    /// Reflects only the in-memory key and never consults the cache, so this can read false until
    /// LoadAsync or TryUnlockFromCacheAsync has run.
    /// </summary>
    public bool IsUnlocked => _key != null;

    public async Task<bool> HasPassphraseAsync(CancellationToken ct = default)
    {
        // A passphrase counts as set whenever secret metadata exists. Any query error is logged
        // and reported as false, the same answer a database without metadata gives.
        try { return await _mediator.Send(new GetInstanceSecretMetaQuery(), ct) is not null; }
        catch (Exception ex) { Log.Warning(ex, "[InstanceSettings] HasPassphraseAsync error"); return false; }
    }

    public async Task<IReadOnlyDictionary<string,string>> LoadAsync(CancellationToken ct = default)
    {
        // Returns before the cache or mediator is touched, so nothing is read on SQLite.
        if (_providerFactory.ActiveProvider == DatabaseProvider.Sqlite)
            return new Dictionary<string, string>();
        // Tries the cache lazily, so a remembered key unlocks secrets without a prompt. If that
        // fails, the service stays locked and only plaintext rows are returned.
        if (_key == null)
            await TryRestoreKeyFromCacheAsync(ct);
        try
        {
            var all = await _mediator.Send(new GetInstanceSettingsQuery(), ct);
            var dict = new Dictionary<string, string>(StringComparer.Ordinal);
            var encryptedTotal = 0;
            var decryptFailures = 0;
            var skippedWhileLocked = 0;
            foreach (var row in all)
            {
                // Result keys join category and key with a dot and compare ordinally. For example,
                // category Mail and key Host give "Mail.Host". If two rows produce the same
                // string, the later row's value wins.
                var fullKey = $"{row.Category}.{row.Key}";
                if (row.IsEncrypted)
                {
                    encryptedTotal++;
                    if (_key == null)
                    {
                        // Locked — skip.
                        skippedWhileLocked++;
                        continue;
                    }
                    try
                    {
                        // Decrypts with the in-memory key, which the check above guarantees is
                        // non-null here.
                        var plaintext = _protector.Decrypt(_key, row.Value);
                        // A decrypted value that still carries the "enc:" prefix was
                        // double-encrypted: a machine-bound blob wrapped a second time
                        // under the instance key.
                        if (plaintext.StartsWith("enc:", StringComparison.Ordinal))
                            Log.Warning(
                                "[InstanceSettings] {Key} holds a machine-bound 'enc:' blob " +
                                "inside the instance encryption — the stored secret is " +
                                "double-encrypted and only usable on the machine that wrote " +
                                "it. Re-save this secret on an unlocked machine to repair it.",
                                fullKey);
                        dict[fullKey] = plaintext;
                    }
                    catch (Exception ex)
                    {
                        // A row that fails to decrypt is counted, logged and left out of the
                        // dictionary, so the remaining rows still load.
                        decryptFailures++;
                        Log.Warning("[InstanceSettings] Decrypt failed for {Key}: {Message}", fullKey, ex.Message);
                    }
                }
                else
                {
                    dict[fullKey] = row.Value;
                }
            }
            // The decrypted figure is derived rather than counted. For example, 5 encrypted rows
            // with 1 failure and 0 skipped log 4 decrypted.
            Log.Information(
                "[InstanceSettings] LoadAsync: {Total} row(s); {Encrypted} encrypted ({Decrypted} decrypted, {Failures} decrypt-failed, {SkippedLocked} skipped-while-locked). Unlocked={Unlocked}",
                all.Count, encryptedTotal, encryptedTotal - decryptFailures - skippedWhileLocked, decryptFailures, skippedWhileLocked, _key != null);
            return dict;
        }
        catch (Exception ex) { Log.Warning(ex, "[InstanceSettings] LoadAsync error"); return new Dictionary<string,string>(); }
    }

    public async Task SaveAsync(string category, string key, string value, string valueType, bool isSecret, CancellationToken ct = default)
    {
        // Persistence is disabled on the SQLite tier.
        if (_providerFactory.ActiveProvider == DatabaseProvider.Sqlite)
            return;
        // Non-secret values are stored exactly as given; for secrets this is replaced by
        // ciphertext below.
        var storedValue = value;
        if (isSecret)
        {
            if (_key == null)
            {
                // Refuse to persist secrets in plaintext. Callers must unlock first.
                Log.Warning("[InstanceSettings] SaveAsync: service is LOCKED; skipping secret {Category}.{Key} to prevent plaintext storage. Unlock with the passphrase before saving secrets.", category, key);
                return;
            }
            // If encryption throws, the method returns before sending, so nothing is written for
            // that setting.
            try { storedValue = _protector.Encrypt(_key, value); }
            catch (Exception ex) { Log.Warning(ex, "[InstanceSettings] Encrypt failed for {Category}.{Key}", category, key); return; }
        }
        // The isSecret flag travels with the ciphertext so the stored row is marked encrypted,
        // which is what LoadAsync checks before decrypting. Send errors are logged and not
        // rethrown.
        try { await _mediator.Send(new SetInstanceSettingCommand(category, key, storedValue, valueType, isSecret), ct); }
        catch (Exception ex) { Log.Warning(ex, "[InstanceSettings] SaveAsync send failed for {Category}.{Key}", category, key); }
    }

    /// <summary>
    /// Silently restores the cached instance key for the current database path if it verifies
    /// against the persisted verifier. Returns true if the service is now unlocked.
    /// </summary>
    public async Task<bool> TryUnlockFromCacheAsync(CancellationToken ct = default)
    {
        // SQLite tier: no persistence, so no cached key either.
        if (_providerFactory.ActiveProvider == DatabaseProvider.Sqlite)
            return false;
        // Already unlocked, so no cache lookup or verification is done.
        if (_key is not null)
            return true;
        await TryRestoreKeyFromCacheAsync(ct);
        return _key is not null;
    }

    public async Task<bool> UnlockAsync(string passphrase, bool remember = true, CancellationToken ct = default)
    {
        try
        {
            // When metadata exists, the key is re-derived with the stored salt and Argon2
            // parameters, so the same passphrase yields the same key that the verifier was made
            // from.
            var meta = await _mediator.Send(new GetInstanceSecretMetaQuery(), ct);
            byte[] key;
            if (meta != null)
            {
                key = _protector.DeriveKey(passphrase, meta.Salt, new Argon2Parameters(meta.MemoryKb, meta.Iterations, meta.Parallelism));
                // On a mismatch _key is left untouched, so a service that was already unlocked
                // stays unlocked with its previous key.
                if (!_protector.VerifyKey(key, meta.Verifier))
                {
                    Log.Warning("[InstanceSettings] UnlockAsync: passphrase did NOT verify against existing metadata (wrong passphrase).");
                    return false;
                }
                _key = key;
                // Called only after _key is assigned, because RememberOrForgetKey returns early on
                // a null key.
                RememberOrForgetKey(remember);
                Log.Information("[InstanceSettings] UnlockAsync: verified against existing metadata; unlocked. Remember={Remember}", remember);
                return true;
            }
            // First-time setup — DESTROYS NOTHING, only CREATES a new verifier.
            Log.Information("[InstanceSettings] UnlockAsync: no existing metadata for this database — treating as FIRST-TIME setup and storing a new passphrase verifier. (If you expected existing keys here, you are connected to a database that has no saved secrets.)");
            // A new salt and the default parameters are stored together with the verifier, so
            // later unlocks can re-derive the same key.
            var salt = _protector.GenerateSalt();
            var parameters = Argon2Parameters.Default;
            var newKey = _protector.DeriveKey(passphrase, salt, parameters);
            var verifier = _protector.CreateVerifier(newKey);
            // The metadata is written before _key is set. If this send throws, the catch returns
            // false and the service keeps its earlier state.
            await _mediator.Send(new UpsertInstanceSecretMetaCommand(salt, parameters.MemoryKb, parameters.Iterations, parameters.Parallelism, verifier), ct);
            _key = newKey;
            RememberOrForgetKey(remember);
            return true;
        }
        catch (Exception ex) { Log.Warning(ex, "[InstanceSettings] UnlockAsync error"); return false; }
    }

    private void RememberOrForgetKey(bool remember)
    {
        // When the caller unlocks "without remembering" we explicitly touch the cache so any
        // stale entry from a previous session for this path is cleared.
        if (_key is null) return;
        // The entry is filed under the current database path, which is the same id
        // TryRestoreKeyFromCacheAsync later looks up.
        if (remember) _cache.StoreKey(InstanceId(), _key);
        else _cache.Forget(InstanceId());
    }

    /// <summary>
    /// Drops only the in-memory key and leaves any cached copy in place, so a later cache restore
    /// can unlock the service again.
    /// </summary>
    public void Reset() => _key = null;

    public async Task<ChangePassphraseResult> ChangePassphraseAsync(string currentPassphrase, string newPassphrase, CancellationToken ct = default)
    {
        // This method has no catch, so errors from the mediator, key derivation or encryption
        // reach the caller instead of being logged here.
        var meta = await _mediator.Send(new GetInstanceSecretMetaQuery(), ct);
        if (meta is null) return ChangePassphraseResult.NoPassphraseSet;

        // The current passphrase is checked against the stored metadata rather than against _key,
        // so this works even while the service is locked.
        var oldKey = _protector.DeriveKey(currentPassphrase, meta.Salt, new Argon2Parameters(meta.MemoryKb, meta.Iterations, meta.Parallelism));
        if (!_protector.VerifyKey(oldKey, meta.Verifier)) return ChangePassphraseResult.WrongCurrentPassphrase;

        var all = await _mediator.Send(new GetInstanceSettingsQuery(), ct);
        var plaintextSecrets = new List<(string Category, string Key, string Plaintext)>();
        // Rows that fail to decrypt under the old key are skipped, so they are absent from the
        // re-encrypted list handed to the command.
        foreach (var row in all.Where(x => x.IsEncrypted))
        {
            try
            {
                var plain = _protector.Decrypt(oldKey, row.Value);
                plaintextSecrets.Add((row.Category, row.Key, plain));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[InstanceSettings] ChangePassphraseAsync: decrypt failed for {Category}.{Key} — skipping", row.Category, row.Key);
            }
        }

        // The new salt, parameters and verifier are sent in the same command as the re-encrypted
        // values.
        var newSalt = _protector.GenerateSalt();
        var newParameters = Argon2Parameters.Default;
        var newKey = _protector.DeriveKey(newPassphrase, newSalt, newParameters);
        var newVerifier = _protector.CreateVerifier(newKey);
        var reEncrypted = plaintextSecrets
            .Select(s => new ReEncryptedSetting(s.Category, s.Key, _protector.Encrypt(newKey, s.Plaintext)))
            .ToList();

        await _mediator.Send(new ChangeInstancePassphraseCommand(reEncrypted, newSalt, newParameters.MemoryKb, newParameters.Iterations, newParameters.Parallelism, newVerifier), ct);
        // Assigned only after the command returns, so if the send throws, _key keeps its old
        // value.
        _key = newKey;
        // The new key is cached only when a key was already remembered for this path.
        if (_cache.GetKey(InstanceId()) is not null)
            _cache.StoreKey(InstanceId(), newKey);
        return ChangePassphraseResult.Success;
    }

    /// <summary>
    /// The cache is keyed by the database path the instance corresponds to — it is the
    /// only stable identity available before unlock. An empty path means no cached key
    /// is restored.
    /// </summary>
    private string InstanceId() => _pathProvider.CurrentPath ?? string.Empty;

    /// <summary>
    /// Returns quietly, leaving _key unchanged, when the path is empty, no key is cached, no
    /// metadata exists, or the query throws.
    /// </summary>
    private async Task TryRestoreKeyFromCacheAsync(CancellationToken ct = default)
    {
        var id = InstanceId();
        if (string.IsNullOrEmpty(id)) return;
        var cached = _cache.GetKey(id);
        if (cached is null) return;
        try
        {
            var meta = await _mediator.Send(new GetInstanceSecretMetaQuery(), ct);
            if (meta is null)
            {
                // No metadata yet — we cannot verify; treating a cached key as authoritative would
                // be wrong if the cache was populated against a now-deleted database.
                return;
            }
            // Verify the cached key against the stored verifier. A passphrase change
            // (ChangePassphraseAsync) re-derives the key with a new salt, so any cached key
            // from before the rotation fails this check and is evicted here.
            if (_protector.VerifyKey(cached, meta.Verifier))
            {
                // The cached key is trusted only after it matches the verifier of the database
                // currently at this path.
                _key = cached;
                Log.Information("[InstanceSettings] Key restored from machine-bound cache.");
            }
            else
            {
                // Evicting the entry means later loads stop at the missing cache entry instead of
                // querying and re-verifying a key that does not match.
                _cache.Forget(id);
                Log.Warning("[InstanceSettings] Cached key failed verification; evicted (passphrase likely rotated).");
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged. The cached entry is kept, and the service stays locked
            // unless it was already unlocked.
            Log.Warning(ex, "[InstanceSettings] TryRestoreKeyFromCacheAsync error");
        }
    }
}
