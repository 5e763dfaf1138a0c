using RenlaRa.Application.Import.DTOs;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Information about an import file parsed from OFX/QFX/QBO format
/// </summary>
public class ImportFileInfo
{
    /// <summary>
    /// File path
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// File name
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// Parsed metadata from file
    /// </summary>
    public ParsedFileMetadata? Metadata { get; set; }

    /// <summary>
    /// File size in bytes
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    /// File format (OFX, QFX, QBO, QIF, CSV, PDF)
    /// </summary>
    public ImportFileFormat Format { get; set; }

    /// <summary>
    /// Human-readable format: "OFX (Open Financial Exchange)", "QFX (Quicken Financial Exchange)", etc
    /// </summary>
    public string FormatDisplayName
    {
        get
        {
            // Any format value without its own case, including one added to the enum later, falls
            // to "Unknown Format".
            return Format switch
            {
                ImportFileFormat.OFX => "OFX (Open Financial Exchange)",
                ImportFileFormat.QFX => "QFX (Quicken Financial Exchange)",
                ImportFileFormat.QBO => "QBO (QuickBooks Online)",
                ImportFileFormat.QIF => "QIF (Quicken Interchange Format)",
                ImportFileFormat.CSV => "CSV (Comma-Separated Values)",
                ImportFileFormat.PDF => "PDF (Bank Statement)",
                _ => "Unknown Format"
            };
        }
    }

    /// <summary>
    /// Start date of transactions in file
    /// </summary>
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// End date of transactions in file
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Count of transactions in file
    /// </summary>
    public int TransactionCount { get; set; }

    /// <summary>
    /// Human-readable date range: "Jan 1, 2025 - Jan 31, 2025" or "Unknown"
    /// </summary>
    public string DateRangeDisplay
    {
        get
        {
            if (!StartDate.HasValue || !EndDate.HasValue)
                return "Unknown";

            // Both ends are required; a file with only one known date shows "Unknown" rather than
            // a half-open range. Month names follow the current culture.
            return $"{StartDate:MMM d, yyyy} - {EndDate:MMM d, yyyy}";
        }
    }

    /// <summary>
    /// Human-readable file size: "2.3 MB"
    /// </summary>
    public string FileSizeDisplay
    {
        get
        {
            // Thresholds are binary (1024), so 1536 bytes shows "1.5 KB" and 2,411,724 bytes shows
            // "2.3 MB". Sizes of a gigabyte or more stay in MB.
            if (FileSize < 1024)
                return $"{FileSize} B";
            // At exactly 1024 bytes this branch gives "1.0 KB"; values just under 1 MB can round
            // up to "1,024.0 KB".
            if (FileSize < 1024 * 1024)
                return $"{FileSize / 1024.0:N1} KB";
            return $"{FileSize / (1024.0 * 1024.0):N1} MB";
        }
    }

    /// <summary>
    /// Account header from file (e.g., bank account number)
    /// </summary>
    public string? AccountInFile { get; set; }

    /// <summary>
    /// Detected account type from file (e.g., "checking", "savings", "creditcard")
    /// </summary>
    public string? DetectedAccountType { get; set; }
}
