/*
 * Keeps user preferences in an in-memory dictionary seeded with defaults and persists them as text
 * rows through the preference repository and unit of work. Typed properties and GetPreference read
 * from the dictionary and convert the stored value to the requested type; setters write to it,
 * mark the key dirty and raise PreferencesChanged when the value differs. LoadAsync or ReloadAsync
 * overlays database rows onto the dictionary, and SaveAsync writes keys back, updating or adding
 * one row per key before committing once. Each value is stored with its type's full name, which
 * DeserializeValue uses to rebuild it.
 */
using System.Text.Json;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Application.Settings.Services;

/// <summary>
/// Implementation of user preferences service with database persistence.
/// </summary>
public class UserPreferencesService : IUserPreferencesService
{
    private readonly IUserPreferenceRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Set by LoadAsync, ReloadAsync and ResetToDefaultsAsync; once true, LoadAsync no longer reads
    /// the database.
    /// </summary>
    private bool _isLoaded;

    private const string CategoryGeneral = "General";
    private const string CategoryAI = "AI";
    private const string CategoryBackup = "Backup";
    private const string CategoryView = "View";
    private const string CategoryReconciliation = "Reconciliation";

    public UserPreferencesService(IUserPreferenceRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        // InitializeDefaults can fill _cache here even though the field is declared further down,
        // because field initializers run before the constructor body.
        InitializeDefaults();
    }

    /// <summary>
    /// Seeds the cache with the same defaults the property getters fall back to; loaded rows
    /// overwrite these entries. Nothing here marks keys dirty or raises PreferencesChanged.
    /// </summary>
    private void InitializeDefaults()
    {
        _cache["DefaultCurrency"] = "USD";
        _cache["DateFormat"] = "MM/dd/yyyy";
        _cache["FirstDayOfWeek"] = DayOfWeek.Sunday;
        _cache["FiscalYearStartMonth"] = 1;
        _cache["DefaultAccountId"] = null;
        _cache["CurrentViewMode"] = ViewMode.All;
        _cache["EnableAICategorization"] = true;
        _cache["AIConfidenceThreshold"] = 85;
        _cache["AllowAnonymizedData"] = false;
        _cache["IncludeMerchantNames"] = true;
        _cache["IncludeAmounts"] = false;
        _cache["UnlockReconciledTransactions"] = false;
        _cache["AutoBackupEnabled"] = true;
        _cache["BackupFrequencyDays"] = 1;
        _cache["BackupRetentionCount"] = 30;
    }

    public event EventHandler<PreferencesChangedEventArgs>? PreferencesChanged;

    // Cache for frequently accessed settings
    private readonly Dictionary<string, object?> _cache = new();
    
    // Track keys that have been modified since last save (for efficient persistence)
    private readonly HashSet<string> _dirtyKeys = new();
    
    // Semaphore to prevent concurrent save operations
    private readonly SemaphoreSlim _saveLock = new(1, 1);

    // General Preferences
    public string DefaultCurrency
    {
        // Each getter passes a default matching InitializeDefaults; it is returned only when the
        // key is absent, holds null, or cannot be converted to the property's type.
        get => GetPreference(nameof(DefaultCurrency), "USD");
        set => SetPreferenceWithNotify(nameof(DefaultCurrency), value, CategoryGeneral);
    }

    public string DateFormat
    {
        get => GetPreference(nameof(DateFormat), "MM/dd/yyyy");
        set => SetPreferenceWithNotify(nameof(DateFormat), value, CategoryGeneral);
    }

    public DayOfWeek FirstDayOfWeek
    {
        get => GetPreference(nameof(FirstDayOfWeek), DayOfWeek.Sunday);
        set => SetPreferenceWithNotify(nameof(FirstDayOfWeek), value, CategoryGeneral);
    }

    public int FiscalYearStartMonth
    {
        get => GetPreference(nameof(FiscalYearStartMonth), 1);
        set => SetPreferenceWithNotify(nameof(FiscalYearStartMonth), value, CategoryGeneral);
    }

    public Guid? DefaultAccountId
    {
        // The explicit type argument keeps T as Guid? so a null default compiles; a boxed Guid in
        // the cache still passes the is-check against Guid?.
        get => GetPreference<Guid?>(nameof(DefaultAccountId), null);
        set => SetPreferenceWithNotify(nameof(DefaultAccountId), value, CategoryGeneral);
    }

    // View Preferences
    public ViewMode CurrentViewMode
    {
        get => GetPreference(nameof(CurrentViewMode), ViewMode.All);
        set => SetPreferenceWithNotify(nameof(CurrentViewMode), value, CategoryView);
    }

    // AI Preferences
    public bool EnableAICategorization
    {
        get => GetPreference(nameof(EnableAICategorization), true);
        set => SetPreferenceWithNotify(nameof(EnableAICategorization), value, CategoryAI);
    }

    public int AIConfidenceThreshold
    {
        get => GetPreference(nameof(AIConfidenceThreshold), 85);
        set => SetPreferenceWithNotify(nameof(AIConfidenceThreshold), value, CategoryAI);
    }

    public bool AllowAnonymizedData
    {
        get => GetPreference(nameof(AllowAnonymizedData), false);
        set => SetPreferenceWithNotify(nameof(AllowAnonymizedData), value, CategoryAI);
    }

    public bool IncludeMerchantNames
    {
        get => GetPreference(nameof(IncludeMerchantNames), true);
        set => SetPreferenceWithNotify(nameof(IncludeMerchantNames), value, CategoryAI);
    }

    public bool IncludeAmounts
    {
        get => GetPreference(nameof(IncludeAmounts), false);
        set => SetPreferenceWithNotify(nameof(IncludeAmounts), value, CategoryAI);
    }

    public bool UnlockReconciledTransactions
    {
        get => GetPreference(nameof(UnlockReconciledTransactions), false);
        set => SetPreferenceWithNotify(nameof(UnlockReconciledTransactions), value, CategoryReconciliation);
    }

    // Backup Preferences
    public bool AutoBackupEnabled
    {
        get => GetPreference(nameof(AutoBackupEnabled), true);
        set => SetPreferenceWithNotify(nameof(AutoBackupEnabled), value, CategoryBackup);
    }

    public int BackupFrequencyDays
    {
        get => GetPreference(nameof(BackupFrequencyDays), 1);
        set => SetPreferenceWithNotify(nameof(BackupFrequencyDays), value, CategoryBackup);
    }

    public int BackupRetentionCount
    {
        get => GetPreference(nameof(BackupRetentionCount), 30);
        set => SetPreferenceWithNotify(nameof(BackupRetentionCount), value, CategoryBackup);
    }

    public T GetPreference<T>(string key, T defaultValue = default!)
    {
        // A cached null falls through to defaultValue, since null fails the is-check and skips
        // conversion.
        if (_cache.TryGetValue(key, out var cached))
        {
            if (cached is T typed)
                return typed;
            
            // Try to convert (with special handling for enums)
            if (cached != null)
            {
                try
                {
                    // Enums loaded or set as int are turned back into enum values here; for
                    // example a cached 1 read as DayOfWeek gives Monday.
                    if (typeof(T).IsEnum && cached is int intVal)
                        return (T)Enum.ToObject(typeof(T), intVal);
                    // Other mismatches go through Convert.ChangeType, so a cached long 85 read as
                    // int yields 85, while a string such as "abc" read as int throws and the catch
                    // returns defaultValue.
                    return (T)Convert.ChangeType(cached, typeof(T));
                }
                catch
                {
                    return defaultValue;
                }
            }
        }
        return defaultValue;
    }

    public void SetPreference<T>(string key, T value)
    {
        // Equals compares boxed values by value, so writing 85 over a cached 85 neither marks the
        // key dirty nor raises the event; a key not yet cached counts as null, so setting null on
        // it is also no change.
        var oldValue = _cache.TryGetValue(key, out var cached) ? cached : null;
        _cache[key] = value;
        
        // Mark as dirty only if value actually changed
        if (!Equals(oldValue, value))
        {
            _dirtyKeys.Add(key);
            // The cache is already updated when handlers run, so reading the preference inside a
            // handler returns the new value.
            PreferencesChanged?.Invoke(this, new PreferencesChangedEventArgs(key, oldValue, value));
        }
    }

    /// <summary>
    /// Helper method for category-specific preference setters.
    /// Category parameter is unused but kept for API clarity.
    /// </summary>
    private void SetPreferenceWithNotify<T>(string key, T value, string? category)
    {
        // Same steps as SetPreference; the category argument plays no part, since SaveAsync
        // derives the category of a new row from GetCategoryForKey.
        var oldValue = _cache.TryGetValue(key, out var cached) ? cached : null;
        _cache[key] = value;
        
        // Mark as dirty only if value actually changed
        if (!Equals(oldValue, value))
        {
            _dirtyKeys.Add(key);
            PreferencesChanged?.Invoke(this, new PreferencesChangedEventArgs(key, oldValue, value));
        }
    }

    public async Task LoadAsync(CancellationToken ct = default)
    {
        // Only the first call reads the database; ReloadAsync forces a fresh read.
        if (_isLoaded) return;

        await LoadFromDatabaseAsync(ct);
        _isLoaded = true;
    }

    public async Task ReloadAsync(CancellationToken ct = default)
    {
        await LoadFromDatabaseAsync(ct);
        _isLoaded = true;
    }

    private async Task LoadFromDatabaseAsync(CancellationToken ct)
    {
        var prefs = await _repository.GetAllAsync(ct);

        foreach (var pref in prefs)
        {
            // A row whose text fails to parse is skipped, leaving the earlier cached value in
            // place.
            try
            {
                var value = DeserializeValue(pref.Value, pref.ValueType);
                // Rows overwrite cached entries without touching dirty keys or raising
                // PreferencesChanged; keys that have no row keep their current value.
                _cache[pref.Key] = value;
            }
            catch
            {
                // Ignore deserialization errors
            }
        }
    }

    /// <summary>
    /// WaitAsync with a zero timeout returns false at once while another save holds the lock, so an
    /// overlapping call returns without saving or waiting; keys left in the dirty set are written
    /// by a later call.
    /// </summary>
    public async Task SaveAsync(CancellationToken ct = default)
    {
        // Prevent concurrent save operations to avoid duplicate key errors
        if (!await _saveLock.WaitAsync(0, ct))
        {
            // Another save is in progress, skip this one
            return;
        }

        // With an empty dirty set every cached key is written, untouched defaults included, so a
        // save straight after loading or resetting writes all of them back.
        try
        {
            // Only save dirty (modified) preferences - much faster!
            var keysToSave = _dirtyKeys.Count > 0 
                ? _dirtyKeys.ToList() 
                : _cache.Keys.ToList(); // Fall back to all if no keys tracked (backward compat)
            
            // Keys set while this save awaits the repository are added after the clear, so they
            // are kept for the next save.
            _dirtyKeys.Clear(); // Clear before saving to prevent re-saving on error
            
            foreach (var key in keysToSave)
            {
                // A key with no cache entry is skipped.
                if (!_cache.TryGetValue(key, out var value))
                    continue;

                var (serialized, typeName) = SerializeValue(value);
                
                // Check for existing to avoid duplicate key errors
                var existing = await _repository.GetByKeyAsync(key, ct);
                // An existing row keeps its stored category; only its value and type name change.
                if (existing != null)
                {
                    existing.UpdateValue(serialized, typeName);
                    await _repository.UpdateAsync(existing, ct);
                }
                else
                {
                    // New rows get a category from the key name, so keys set through the generic
                    // SetPreference are categorised too, and unknown keys go to General.
                    var category = GetCategoryForKey(key);
                    var pref = UserPreference.Create(key, serialized, typeName, category);
                    await _repository.AddAsync(pref, ct);
                }
            }

            // All adds and updates are committed in one call; if this or any repository call
            // throws, the catch below runs.
            await _unitOfWork.SaveChangesAsync(ct);
        }
        catch (Exception)
        {
            // On error, re-add keys to dirty set so we retry next time
            foreach (var key in _cache.Keys)
            {
                // Every cached key is marked dirty, not only this batch, so the next save rewrites
                // all of them; the exception is not rethrown, so the caller is not told the save
                // failed.
                _dirtyKeys.Add(key);
            }
        }
        finally
        {
            // Released in finally so a failed save does not block later saves.
            _saveLock.Release();
        }
    }

    public async Task ResetToDefaultsAsync(CancellationToken ct = default)
    {
        // Clear all preferences from database
        await _repository.DeleteAllAsync(ct);
        // The delete is committed before the cache is reset, so if it throws the cache and dirty
        // keys stay as they were.
        await _unitOfWork.SaveChangesAsync(ct);

        // Clear dirty tracking - no need to save cleared preferences
        _dirtyKeys.Clear();

        // Reset cache to defaults
        InitializeDefaults();
        
        // Marking the service loaded stops a later LoadAsync from overlaying rows; no
        // PreferencesChanged events are raised for the reset values.
        _isLoaded = true;
    }

    /// <summary>
    /// Turns a value into its stored text plus the type's full name, which DeserializeValue
    /// resolves again on load.
    /// </summary>
    private static (string serialized, string typeName) SerializeValue(object? value)
    {
        // Null is stored as the text "null" under the type name "null"; DeserializeValue maps
        // either back to null.
        if (value == null)
            return ("null", "null");

        var type = value.GetType();
        var typeName = type.FullName ?? type.Name;

        // Handle primitive types directly
        if (type == typeof(string))
            return ((string)value, typeName);
        // Numbers and booleans use ToString, so true is stored as "True", which bool.Parse accepts
        // when reading it back.
        if (type == typeof(int) || type == typeof(bool) || type == typeof(decimal) || 
            type == typeof(double) || type == typeof(float) || type == typeof(long))
            return (value.ToString()!, typeName);
        if (type == typeof(Guid))
            return (((Guid)value).ToString(), typeName);
        if (type == typeof(Guid?))
        {
            var guid = (Guid?)value;
            return (guid.HasValue ? guid.Value.ToString() : "null", typeName);
        }
        // Enums are stored as their integer value, so DayOfWeek.Monday becomes "1" with type name
        // System.DayOfWeek and is rebuilt through Enum.ToObject.
        if (type.IsEnum)
            return (((int)value).ToString(), typeName);

        // Fall back to JSON for complex types
        return (JsonSerializer.Serialize(value), typeName);
    }

    private static object? DeserializeValue(string value, string typeName)
    {
        if (typeName == "null" || value == "null")
            return null;

        // Type.GetType resolves only names it can find from the type name alone; otherwise the
        // loaded assemblies are searched, and if none has the type the value loads as null.
        var type = Type.GetType(typeName)
            ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeName))
                .FirstOrDefault(t => t != null);
        // An unresolvable type yields null, which the getters treat as a missing value and replace
        // with their defaults.
        if (type == null)
            return null;

        if (type == typeof(string))
            return value;
        // The Parse calls throw on malformed text; LoadFromDatabaseAsync catches that and skips
        // the row.
        if (type == typeof(int))
            return int.Parse(value);
        if (type == typeof(bool))
            return bool.Parse(value);
        if (type == typeof(decimal))
            return decimal.Parse(value);
        if (type == typeof(double))
            return double.Parse(value);
        if (type == typeof(float))
            return float.Parse(value);
        if (type == typeof(long))
            return long.Parse(value);
        if (type == typeof(Guid))
            return Guid.Parse(value);
        if (type == typeof(Guid?))
            return value == "null" ? null : (Guid?)Guid.Parse(value);
        if (type.IsEnum)
            return Enum.ToObject(type, int.Parse(value));

        // Any other type is rebuilt from the JSON written by SerializeValue's fallback.
        return JsonSerializer.Deserialize(value, type);
    }

    /// <summary>
    /// Maps each known key to the category its property setter names; any other key falls to
    /// General.
    /// </summary>
    private static string GetCategoryForKey(string key) => key switch
    {
        "DefaultCurrency" or "DateFormat" or "FirstDayOfWeek" or 
        "FiscalYearStartMonth" or "DefaultAccountId" => CategoryGeneral,
        
        "CurrentViewMode" => CategoryView,
        
        "IncludeAmounts" or "IncludeMerchantNames" or "EnableAICategorization" or 
        "AIConfidenceThreshold" or "AllowAnonymizedData" => CategoryAI,
        
        "UnlockReconciledTransactions" => CategoryReconciliation,
        
        "BackupRetentionCount" or "BackupFrequencyDays" or "AutoBackupEnabled" => CategoryBackup,
        
        _ => CategoryGeneral
    };
}
