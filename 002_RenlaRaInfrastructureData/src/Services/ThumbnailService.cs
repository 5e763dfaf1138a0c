using RenlaRa.Application.Common.Interfaces;
using SkiaSharp;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Makes PNG thumbnails of attached images, scaled to fit a 256-pixel square with the aspect
/// ratio kept; images already that small are only re-encoded. Storage paths are those of the
/// attachment store.
/// </summary>
public class ThumbnailService : IThumbnailService
{

    private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp"
    };

    private readonly IAttachmentStorageService _storage;

    public ThumbnailService(IAttachmentStorageService storage)
    {
        _storage = storage;
    }

    public int ThumbnailSize => 256;

    public bool SupportsThumbnail(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
            return false;
        return SupportedExtensions.Contains(extension.StartsWith('.') ? extension : "." + extension);
    }

    /// <summary>
    /// Reads the stored image, stores its thumbnail in the attachment store and returns the
    /// thumbnail's storage path.
    /// </summary>
    public async Task<string> GenerateThumbnailAsync(string sourceStoragePath, CancellationToken ct = default)
    {
        var content = await _storage.ReadFileAsync(sourceStoragePath, ct);
        var thumbnail = Render(content)
            ?? throw new InvalidOperationException($"'{sourceStoragePath}' is not an image that can be thumbnailed.");
        var (storagePath, _) = await _storage.StoreFileAsync("thumbnail.png", thumbnail, ct);
        return storagePath;
    }

    /// <summary>
    /// Writes the thumbnail of the given content at the given storage path and returns that path.
    /// </summary>
    public async Task<string> GenerateThumbnailAsync(byte[] content, string destinationStoragePath, CancellationToken ct = default)
    {
        var thumbnail = Render(content)
            ?? throw new InvalidOperationException("The content is not an image that can be thumbnailed.");
        var fullPath = _storage.GetFullPath(destinationStoragePath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        await File.WriteAllBytesAsync(fullPath, thumbnail, ct);
        return destinationStoragePath;
    }

    public Task<byte[]?> GenerateThumbnailBytesAsync(byte[] content, CancellationToken ct = default)
        => Task.FromResult(Render(content));

    /// <summary>
    /// PNG bytes of the scaled image, or null when the bytes are not a decodable image.
    /// </summary>
    private byte[]? Render(byte[] content)
    {
        using var source = SKBitmap.Decode(content);
        if (source is null)
            return null;

        var scale = Math.Min(1f, (float)ThumbnailSize / Math.Max(source.Width, source.Height));
        var width = Math.Max(1, (int)Math.Round(source.Width * scale));
        var height = Math.Max(1, (int)Math.Round(source.Height * scale));

        using var scaled = scale < 1f
            ? source.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear))
            : source.Copy();
        if (scaled is null)
            return null;

        using var image = SKImage.FromBitmap(scaled);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
