using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.ViewModels;
namespace RenlaRa.Desktop.Services;

/// <summary>
/// Model metadata for download options.
/// </summary>
/// <param name="Name">Unique identifier.</param>
/// <param name="FileName">Filename to save as.</param>
/// <param name="DisplayName">User-friendly name.</param>
/// <param name="SizeBytes">Approximate file size in bytes.</param>
/// <param name="MinVramMB">Minimum VRAM required.</param>
/// <param name="MinRamMB">Minimum system RAM required.</param>
/// <param name="DownloadUrl">URL to download the model.</param>
public record ModelMetadata(
    string Name,
    string FileName,
    string DisplayName,
    long SizeBytes,
    int MinVramMB,
    int MinRamMB,
    string DownloadUrl)
{
    /// <summary>
    /// Gets the formatted size string.
    /// </summary>
    public string FormattedSize => FormatFileSize(SizeBytes);

    /// <summary>
    /// Scales by 1024 per step, stopping at TB so the index never passes the end of the unit array.
    /// For example, 1536 bytes gives "1.5 KB", and values under 1024 stay in bytes, such as "512.0
    /// B".
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        int order = 0;
        double len = bytes;
        // Negative sizes never enter the loop and print as bytes.
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }
        return $"{len:F1} {sizes[order]}";
    }
}
