namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Represents the detected format of an import file
/// </summary>
public enum ImportFileFormat
{
    /// <summary>
    /// Unknown is the first member, so a default value of this enum means no format was detected.
    /// </summary>
    Unknown,
    OFX,
    QFX,
    QBO,
    QIF,
    CSV,
    PDF,
    Excel
}
