namespace RenlaRa.Application.Common.Settings;

public class AmazonSettings
{
    public const string SectionName = "Amazon";

    // Matching
    public int AutoMatchThreshold { get; set; } = 85; // Score 0-100 to auto-match
    public int DateToleranceDays { get; set; } = 14; // Transaction date vs order date
    public int MinimumMatchScore { get; set; } = 50; // Min score to suggest match

    // Split creation
    public bool AutoCreateSplits { get; set; } = false; // Auto-create splits when matching
    public Guid? DefaultShippingCategoryId { get; set; }
    public Guid? DefaultItemCategoryId { get; set; }

    // Exclusions
    public bool ExcludeAWS { get; set; } = true; // AWS charges go to matched account
    public bool ExcludePrimeSubscription { get; set; } = true; // Prime to matched account
}
