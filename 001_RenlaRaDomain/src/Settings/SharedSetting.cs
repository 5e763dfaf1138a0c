namespace RenlaRa.Domain.Settings;

/// <summary>
/// Simplified entity for shared settings database.
/// Used when the shared database is not fully initialized (pure-Dapper context).
/// No audit columns (CreatedBy, UpdatedBy) as those tables may not exist yet.
/// </summary>
public class SharedSetting
{
    public int Id { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    /// <summary>
    /// Unlike InstanceSetting, the value may be null here.
    /// </summary>
    public string? Value { get; set; }
    public string ValueType { get; set; } = "string";
    public bool IsEncrypted { get; set; }
    /// <summary>
    /// Both timestamps take the UTC time at construction; nothing in this class updates UpdatedAt
    /// later.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
