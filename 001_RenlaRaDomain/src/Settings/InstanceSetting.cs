namespace RenlaRa.Domain.Settings;

using RenlaRa.Domain.Common;

using RenlaRa.Domain.Common.Events;

/// <summary>
/// Strongly-typed ID for InstanceSetting.
/// </summary>
public record InstanceSettingId : GuidStronglyTypedId
{
    public InstanceSettingId(Guid value) : base(value) { }
    public static InstanceSettingId New() => new(Guid.NewGuid());
    public static InstanceSettingId Empty => new(Guid.Empty);
    public static InstanceSettingId From(Guid value) => new(value);
}

/// <summary>
/// Stores a single instance-level configuration value (per-installation).
/// </summary>
public class InstanceSetting : AggregateRoot<InstanceSettingId>
{
    /// <summary>
    /// Logical grouping (e.g., General, Security, Integrations).
    /// </summary>
    public string Category { get; private set; } = string.Empty;

    /// <summary>
    /// Setting key (unique within category/user scope).
    /// </summary>
    public string Key { get; private set; } = string.Empty;

    /// <summary>
    /// Stored value as string (encrypt if sensitive).
    /// </summary>
    public string Value { get; private set; } = string.Empty;

    /// <summary>
    /// Type hint for converter (string|int|bool|decimal|datetime|json).
    /// </summary>
    public string ValueType { get; private set; } = string.Empty;

    /// <summary>
    /// Indicates whether Value is stored encrypted (AES + app key).
    /// </summary>
    public bool IsEncrypted { get; private set; }

    private InstanceSetting() { } // EF

    public static InstanceSetting Create(
        string category,
        string key,
        string value,
        string valueType,
        bool isEncrypted)
    {
        // Category and key must be non-empty, while value and value type may be empty; uniqueness
        // of the pair is not enforced here.
        Guard.NotNullOrEmpty(category);
        Guard.NotNullOrEmpty(key);

        return new InstanceSetting
        {
            Id = InstanceSettingId.New(),
            Category = category,
            Key = key,
            Value = value,
            ValueType = valueType,
            IsEncrypted = isEncrypted
        };
    }

    /// <summary>
    /// Value, type and encryption flag are replaced together so the flag always describes the value
    /// stored with it; the caller must encrypt before passing an encrypted value.
    /// </summary>
    public void UpdateValue(string value, string valueType, bool isEncrypted)
    {
        Value = value;
        ValueType = valueType;
        IsEncrypted = isEncrypted;
        // Always bumps the version, even when the new value equals the old one.
        IncrementVersion();
    }
}
