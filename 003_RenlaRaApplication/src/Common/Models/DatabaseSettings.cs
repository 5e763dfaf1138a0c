/*
 * Mutable settings for one book: identity, display text, base currency, business flags, schema
 * version and timestamps, each given a default when an instance is created.
 */
namespace RenlaRa.Application.Common.Models;

public class DatabaseSettings
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public string BaseCurrency { get; set; } = "USD";
    public bool HasBusinessData { get; set; }
    public string? BusinessName { get; set; }
    public string CreatedByVersion { get; set; } = "0.1.0";
    /// <summary>
    /// Both timestamps take the UTC time at construction, and nothing in this class changes
    /// LastModifiedAt afterwards.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public int SchemaVersion { get; set; } = 1;
    public DateTime LastModifiedAt { get; set; } = DateTime.UtcNow;
    public bool IsPasswordProtected { get; set; }
}
