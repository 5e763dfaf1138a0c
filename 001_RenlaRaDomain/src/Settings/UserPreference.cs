namespace RenlaRa.Domain.Settings;

using RenlaRa.Domain.Common;

using RenlaRa.Domain.Common.Events;

/// <summary>
/// Strongly-typed ID for UserPreference.
/// </summary>
public record UserPreferenceId : GuidStronglyTypedId
{
    public UserPreferenceId(Guid value) : base(value) { }
    public static UserPreferenceId New() => new(Guid.NewGuid());
    public static UserPreferenceId Empty => new(Guid.Empty);
    public static UserPreferenceId From(Guid value) => new(value);
}

/// <summary>
/// Per-user preferences (key/value) stored in tenant DB.
/// </summary>
public class UserPreference : AggregateRoot<UserPreferenceId>
{
    /// <summary>
    /// Preference key (unique per category).
    /// </summary>
    public string Key { get; private set; } = string.Empty;

    /// <summary>
    /// Category is optional, so preferences without one share a single null category for key
    /// uniqueness.
    /// </summary>
    public string? Category { get; private set; }

    /// <summary>
    /// Stored value (string representation).
    /// </summary>
    public string Value { get; private set; } = string.Empty;

    /// <summary>
    /// Type hint for converter.
    /// </summary>
    public string ValueType { get; private set; } = string.Empty;

    private UserPreference() { } // EF

    public static UserPreference Create(string key, string value, string valueType, string? category = null)
    {
        // Only the key is required; the value and type hint may be empty.
        Guard.NotNullOrEmpty(key);

        return new UserPreference
        {
            Id = UserPreferenceId.New(),
            Key = key,
            Value = value,
            ValueType = valueType,
            Category = category
        };
    }

    /// <summary>
    /// Key and category are fixed once created; only the value and its type hint can change.
    /// </summary>
    public void UpdateValue(string value, string valueType)
    {
        Value = value;
        ValueType = valueType;
        IncrementVersion();
    }
}
