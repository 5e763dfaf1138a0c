/*
 * Holds the value types used by backup handling: a success or failure result, display data for one
 * backup file, and a metadata entry whose creation time, server path and size are optional.
 */
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Result of backup operation
/// </summary>
public record BackupResult(bool Success, string? FilePath = null, string? ErrorMessage = null)
{
    /// <summary>
    /// Named arguments set only the field that applies, so a success has no error message and a
    /// failure has no path.
    /// </summary>
    public static BackupResult Succeeded(string filePath) => new(true, FilePath: filePath);
    public static BackupResult Failed(string errorMessage) => new(false, ErrorMessage: errorMessage);
}

/// <summary>
/// Information about a backup file
/// </summary>
public record BackupFileInfo(
    string FileName,
    string FilePath,
    DateTime CreatedDate,
    long FileSize,
    string? Description = null)
{
    public string FormattedSize => FormatFileSize(FileSize);
    /// <summary>
    /// Uses the current culture, so month names and AM/PM markers follow the user's locale.
    /// </summary>
    public string FormattedDate => CreatedDate.ToString("MMM d, yyyy h:mm tt");
    
    /// <summary>
    /// Divides by 1024 for each step up the unit list and prints one decimal place. For example,
    /// 1536 bytes becomes 1.5 KB, and 500 bytes becomes 500.0 B.
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB" };
        int order = 0;
        double size = bytes;
        // The order cap stops the loop at GB, so larger sizes stay in GB: 2 TB shows as 2048.0 GB
        // rather than going past the end of the array.
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }
        return $"{size:F1} {sizes[order]}";
    }
}

/// <summary>
/// Backup metadata entry
/// </summary>
public record BackupMetadataEntry(
    string Description,
    string Type,
    DateTime? CreatedUtc = null,
    string? ServerPath = null,
    long? SizeBytes = null);
