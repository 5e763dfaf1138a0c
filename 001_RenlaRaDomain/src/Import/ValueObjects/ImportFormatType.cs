namespace RenlaRa.Domain.Import.ValueObjects;






public enum ImportFormatType
{
    /// <summary>
    /// Unknown is zero, so a default or uninitialized value reads as an undetected format.
    /// </summary>
    Unknown = 0,
    
    /// <summary>
    /// CSV with headers - supports column mapping
    /// </summary>
    Csv = 1,
    
    /// <summary>
    /// Open Financial Exchange - standard XML format
    /// </summary>
    Ofx = 2,
    
    /// <summary>
    /// Quicken Interchange Format - simple text format
    /// </summary>
    Qif = 3,
    
    /// <summary>
    /// QuickBooks Web Connect - OFX subset
    /// </summary>
    Qbo = 4
}
