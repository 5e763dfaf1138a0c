namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Direction from anchor keyword to find the value
/// </summary>
public enum AnchorDirection
{
    /// <summary>
    /// Value is to the right of the label (e.g., "Beginning Balance [$1,234.56]")
    /// </summary>
    Right,

    /// <summary>
    /// Value is below the label
    /// </summary>
    Below,

    /// <summary>
    /// Value is to the left of the label
    /// </summary>
    Left,

    /// <summary>
    /// Value is above the label
    /// </summary>
    Above,

    /// <summary>
    /// Label and value are on the same line
    /// </summary>
    SameLine
}
