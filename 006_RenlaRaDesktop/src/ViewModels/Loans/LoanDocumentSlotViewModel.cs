/*
 * Holds the display state of one document slot on a loan account: link type, category, file
 * details, upload time and whether an attachment is linked, each raising change notifications
 * through generated properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Desktop.ViewModels.Loans;

public partial class LoanDocumentSlotViewModel : ObservableObject
{
    public Guid AccountId { get; set; }

    [ObservableProperty] private AttachmentLinkType _linkType;
    [ObservableProperty] private string _categoryName = string.Empty;
    [ObservableProperty] private string? _fileName;
    [ObservableProperty] private string? _fileSize;
    /// <summary>
    /// Setting UploadedAt also notifies UploadedAtFormatted, so bound views refresh the date text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UploadedAtFormatted))]
    private DateTime? _uploadedAt;
    [ObservableProperty] private Guid? _attachmentId;
    [ObservableProperty] private bool _isAttached;

    public string UploadedAtFormatted =>
        UploadedAt?.ToString("MMM d, yyyy") ?? string.Empty;
}
