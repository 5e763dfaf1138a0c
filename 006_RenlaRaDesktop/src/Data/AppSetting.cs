namespace RenlaRa.Desktop.Data;

/// <summary>
/// Represents a global application setting stored in the desktop-local SQLite database.
/// This is for installation-level settings that are NOT tenant-specific.
/// </summary>
public class AppSetting
{
    /// <summary>
    /// Primary key for the setting entry.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Category/section for grouping related settings.
    /// </summary>
    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// The setting key/name within the category.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// The setting value stored as a string.
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// Indicates whether the value is encrypted.
    /// </summary>
    public bool IsEncrypted { get; set; }

    /// <summary>
    /// The type of value for proper deserialization (e.g., "string").
    /// </summary>
    public string ValueType { get; set; } = "string";

    /// <summary>
    /// Timestamp when the setting was created.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Timestamp when the setting was last updated.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
