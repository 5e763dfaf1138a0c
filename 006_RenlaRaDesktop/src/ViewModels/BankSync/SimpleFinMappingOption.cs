namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// Represents a mapping option (internal account, create new, or skip).
/// </summary>
public class SimpleFinMappingOption
{
    /// <summary>
    /// Internal account ID if mapping to existing account.
    /// Null for "Create New" or "Skip" options.
    /// </summary>
    public Guid? Id { get; set; }

    /// <summary>
    /// Display name for the option.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Account type for filtering (null for special options).
    /// </summary>
    public string? AccountType { get; set; }

    /// <summary>
    /// Balance for the account (for sorting in dropdown).
    /// </summary>
    public decimal Balance { get; set; }

    /// <summary>
    /// Institution name for display in grouping.
    /// </summary>
    public string? InstitutionName { get; set; }

    /// <summary>
    /// Masked account number for display.
    /// </summary>
    public string? AccountNumberMasked { get; set; }

    /// <summary>
    /// Indicates this is the "Create New Account" option.
    /// </summary>
    public bool IsCreateNew { get; set; }

    /// <summary>
    /// Indicates this is the "Skip Account" option.
    /// </summary>
    public bool IsSkip { get; set; }

    /// <summary>
    /// Lets a combo box without an item template show the option's Name instead of the type name.
    /// </summary>
    public override string ToString() => Name;
}
