namespace RenlaRa.Infrastructure.Licensing.Models;

/// <summary>
/// Represents the available license tiers with different feature sets.
/// </summary>
public enum LicenseTier
{
    /// <summary>
    /// Free tier with core features (Export, Backup).
    /// </summary>
    Free = 0,

    /// <summary>
    /// Trial tier that unlocks the Professional features for a limited time.
    /// </summary>
    Trial = 1,

    /// <summary>
    /// Personal tier - bank import, budgets, bill reminders and basic reports.
    /// </summary>
    Personal = 2,

    /// <summary>
    /// Professional tier - adds cloud AI, invoicing and advanced reports.
    /// </summary>
    Professional = 3,

    /// <summary>
    /// Business tier - adds multi-entity, vendor management.
    /// </summary>
    Business = 4,

    /// <summary>
    /// Enterprise tier - adds local AI, API access.
    /// </summary>
    Enterprise = 5
}
