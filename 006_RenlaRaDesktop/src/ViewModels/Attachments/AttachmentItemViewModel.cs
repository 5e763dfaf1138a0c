/*
 * Wraps one attachment record as an observable view model for the desktop UI, with generated
 * properties that raise change notifications. Instances are built by one of two FromDto factories,
 * which copy fields from a summary or a full attachment DTO. Two computed properties derive
 * display data: ThumbnailBitmap loads an image from ThumbnailPath, and DisplayIcon picks an icon
 * key from the source type and file extension. Neither factory sets IsSelected or LinkType, so
 * they start at their defaults.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Attachments.DTOs;

namespace RenlaRa.Desktop.ViewModels.Attachments;

public partial class AttachmentItemViewModel : ObservableObject
{
    [ObservableProperty]
    private Guid _id;

    [ObservableProperty]
    private string _fileName = string.Empty;

    [ObservableProperty]
    private string _fileExtension = string.Empty;

    [ObservableProperty]
    private string _formattedFileSize = string.Empty;

    /// <summary>
    /// Setting ThumbnailPath also raises a change for ThumbnailBitmap, so a bound image re-reads
    /// the getter and loads the new file.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ThumbnailBitmap))]
    private string? _thumbnailPath;

    [ObservableProperty]
    private string? _thumbnailContentHash;

    [ObservableProperty]
    private string _storagePath = string.Empty;

    [ObservableProperty]
    private bool _isImage;

    [ObservableProperty]
    private bool _isPdf;

    [ObservableProperty]
    private DateTime _uploadedAt;

    [ObservableProperty]
    private string? _description;

    [ObservableProperty]
    private string? _url;

    [ObservableProperty]
    private RenlaRa.Domain.Attachments.AttachmentSourceType _sourceType;

    [ObservableProperty]
    private RenlaRa.Domain.Attachments.AttachmentLinkType _linkType;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Each read constructs a new Bitmap from disk rather than caching one. It returns null when
    /// the path is null or empty, when the file does not exist, or when loading throws.
    /// </summary>
    public Bitmap? ThumbnailBitmap
    {
        get
        {
            if (string.IsNullOrEmpty(ThumbnailPath))
                return null;

            try
            {
                if (System.IO.File.Exists(ThumbnailPath))
                    return new Bitmap(ThumbnailPath);
            }
            catch
            {
                // Thumbnail not available
            }

            return null;
        }
    }

    /// <summary>
    /// Source type is checked before the extension. For example, a Url attachment whose extension
    /// is ".pdf" yields "Link", not "DocumentPdf".
    /// </summary>
    public string DisplayIcon
    {
        get
        {
            if (SourceType == RenlaRa.Domain.Attachments.AttachmentSourceType.Url)
                return "Link";

            if (SourceType == RenlaRa.Domain.Attachments.AttachmentSourceType.LinkedFile)
                return "DocumentLink";

            // The extension is lowercased first, so ".PDF" maps to "DocumentPdf". An unlisted
            // extension such as ".png" falls back to "Image" when IsImage is true, and to
            // "Document" otherwise.
            return FileExtension.ToLowerInvariant() switch
            {
                ".pdf" => "DocumentPdf",
                ".doc" or ".docx" => "Document",
                ".xls" or ".xlsx" => "DocumentTable",
                ".txt" => "DocumentText",
                ".csv" => "DocumentTable",
                ".zip" => "FolderZip",
                _ => IsImage ? "Image" : "Document"
            };
        }
    }

    /// <summary>
    /// The summary overload copies no Url or SourceType, so both keep their defaults.
    /// </summary>
    public static AttachmentItemViewModel FromDto(AttachmentSummaryDto dto) => new()
    {
        Id = dto.Id,
        FileName = dto.FileName,
        FileExtension = dto.FileExtension,
        FormattedFileSize = dto.FormattedFileSize,
        ThumbnailPath = dto.ThumbnailPath,
        ThumbnailContentHash = dto.ThumbnailContentHash,
        StoragePath = dto.StoragePath,
        IsImage = dto.IsImage,
        IsPdf = dto.IsPdf,
        UploadedAt = dto.UploadedAt,
        Description = dto.Description
    };

    /// <summary>
    /// Unlike the summary overload, this one also copies Url and SourceType, which DisplayIcon
    /// uses.
    /// </summary>
    public static AttachmentItemViewModel FromDto(AttachmentDto dto) => new()
    {
        Id = dto.Id,
        FileName = dto.FileName,
        FileExtension = dto.FileExtension,
        FormattedFileSize = dto.FormattedFileSize,
        ThumbnailPath = dto.ThumbnailPath,
        ThumbnailContentHash = dto.ThumbnailContentHash,
        IsImage = dto.IsImage,
        IsPdf = dto.IsPdf,
        UploadedAt = dto.UploadedAt,
        Description = dto.Description,
        StoragePath = dto.StoragePath,
        Url = dto.Url,
        SourceType = dto.SourceType
    };
}
