using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Attachments.Queries.GetAttachmentById;
using RenlaRa.Application.Attachments.Commands.UpdateAttachment;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Attachments;

/// <summary>
/// ViewModel for the attachment viewer/editor.
/// </summary>
public partial class AttachmentViewerViewModel : ViewModelBase
{
    private readonly IMediator? _mediator;
    private readonly IAttachmentStorageService? _storageService;

    [ObservableProperty]
    private AttachmentDto? _attachment;

    [ObservableProperty]
    private string? _fullFilePath;

    /// <summary>
    /// Optional cached preview/thumbnail image for this attachment.
    /// </summary>
    [ObservableProperty]
    private string? _fullThumbnailPath;

    [ObservableProperty]
    private bool _isEditingDescription;

    [ObservableProperty]
    private string? _editedDescription;

    /// <summary>
    /// CurrentPosition and both navigation flags are derived from CurrentIndex, so they must be
    /// re-raised whenever it changes. AllAttachments also re-raises the ones that depend on the
    /// list count.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentPosition))]
    [NotifyPropertyChangedFor(nameof(CanNavigatePrevious))]
    [NotifyPropertyChangedFor(nameof(CanNavigateNext))]
    [NotifyCanExecuteChangedFor(nameof(NavigatePreviousCommand))]
    [NotifyCanExecuteChangedFor(nameof(NavigateNextCommand))]
    private int _currentIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentPosition))]
    [NotifyPropertyChangedFor(nameof(CanNavigateNext))]
    [NotifyCanExecuteChangedFor(nameof(NavigateNextCommand))]
    private IReadOnlyList<AttachmentItemViewModel> _allAttachments = Array.Empty<AttachmentItemViewModel>();

    /// <summary>
    /// CurrentPosition is 1-based for display, so index 0 of 4 items shows "1/4".
    /// </summary>
    public string CurrentPosition => AllAttachments.Count > 0
        ? $"{CurrentIndex + 1}/{AllAttachments.Count}"
        : "0/0";

    public bool CanNavigatePrevious => CurrentIndex > 0;
    /// <summary>
    /// With an empty list this compares against -1, so it stays false.
    /// </summary>
    public bool CanNavigateNext => CurrentIndex < AllAttachments.Count - 1;

    public Action? OnClose { get; set; }

    /// <summary>
    /// Design-time constructor.
    /// </summary>
    public AttachmentViewerViewModel() { }

    /// <summary>
    /// Runtime constructor with dependencies.
    /// </summary>
    public AttachmentViewerViewModel(
        IMediator mediator,
        IAttachmentStorageService storageService)
    {
        _mediator = mediator;
        _storageService = storageService;
    }

    /// <summary>
    /// Load attachment details.
    /// </summary>
    public async Task LoadAttachmentAsync(Guid attachmentId)
    {
        // The design-time constructor leaves _mediator null, so loading does nothing there.
        if (_mediator == null) return;

        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetAttachmentByIdQuery(attachmentId);
            Attachment = await _mediator.Send(query);

            // Update file paths
            if (Attachment != null)
            {
                await UpdateFilePathsAsync();
                // The edit buffer is reset from the stored value on every load, so navigating away
                // discards unsaved edits.
                EditedDescription = Attachment.Description;
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load attachment: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Set the list of attachments for navigation.
    /// </summary>
    public void SetAttachmentList(IReadOnlyList<AttachmentItemViewModel> attachments, int startIndex)
    {
        AllAttachments = attachments;
        // Clamps into [0, Count-1]; for example, a startIndex of 7 with 3 items gives 2. With an
        // empty list Count-1 is -1, so the result is 0 even though no item exists there.
        CurrentIndex = Math.Max(0, Math.Min(startIndex, attachments.Count - 1));
    }

    /// <summary>
    /// Navigate to previous attachment.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanNavigatePrevious))]
    private async Task NavigatePreviousAsync()
    {
        if (CurrentIndex > 0)
        {
            // The index changes before loading, so if the load fails the counter already shows the
            // new position while the previous Attachment stays displayed.
            CurrentIndex--;
            await LoadCurrentFromListAsync();
        }
    }

    /// <summary>
    /// Navigate to next attachment.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanNavigateNext))]
    private async Task NavigateNextAsync()
    {
        if (CurrentIndex < AllAttachments.Count - 1)
        {
            CurrentIndex++;
            await LoadCurrentFromListAsync();
        }
    }

    /// <summary>
    /// Load the current attachment from the navigation list.
    /// </summary>
    private async Task LoadCurrentFromListAsync()
    {
        if (CurrentIndex >= 0 && CurrentIndex < AllAttachments.Count)
        {
            var current = AllAttachments[CurrentIndex];
            await LoadAttachmentAsync(current.Id);
        }
    }

    /// <summary>
    /// Start editing description.
    /// </summary>
    [RelayCommand]
    private void EditDescription()
    {
        EditedDescription = Attachment?.Description;
        IsEditingDescription = true;
    }

    /// <summary>
    /// Save description changes.
    /// </summary>
    [RelayCommand]
    private async Task SaveDescriptionAsync()
    {
        if (_mediator == null || Attachment == null) return;

        try
        {
            var request = new UpdateAttachmentRequest
            {
                AttachmentId = Attachment.Id,
                Description = EditedDescription
            };

            var command = new UpdateAttachmentCommand(request);
            await _mediator.Send(command);

            // Refresh attachment
            await LoadAttachmentAsync(Attachment.Id);
            // Editing mode is left only after the reload. If the command throws, the editor stays
            // open with the user's text still in place.
            IsEditingDescription = false;
        }
        catch (Exception ex)
        {
            SetError($"Failed to save description: {ex.Message}");
        }
    }

    /// <summary>
    /// Cancel editing description.
    /// </summary>
    [RelayCommand]
    private void CancelEditDescription()
    {
        EditedDescription = Attachment?.Description;
        IsEditingDescription = false;
    }

    /// <summary>
    /// Download the attachment by opening it externally.
    /// </summary>
    [RelayCommand]
    private async Task DownloadAsync()
    {
        // Download shares the open-externally behaviour; no copy is made anywhere.
        await OpenExternallyAsync();
    }

    /// <summary>
    /// Open file externally.
    /// </summary>
    [RelayCommand]
    private async Task OpenExternallyAsync()
    {
        if (string.IsNullOrWhiteSpace(FullFilePath))
            return;

        try
        {
            // UseShellExecute hands the path to the OS default program instead of running it
            // directly.
            Process.Start(new ProcessStartInfo
            {
                FileName = FullFilePath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetError($"Failed to open file: {ex.Message}");
        }

        // Process.Start is synchronous; this await keeps the method async for the RelayCommand.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Close the viewer.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }

    /// <summary>
    /// Update full file paths based on attachment storage info.
    /// </summary>
    private async Task UpdateFilePathsAsync()
    {
        if (Attachment == null)
        {
            FullFilePath = null;
            FullThumbnailPath = null;
            return;
        }

        // The thumbnail is resolved before the Link and path checks, so links and missing files
        // can still show a preview.
        var resolvedThumbnailPath = await ResolveThumbnailPathAsync();
        FullThumbnailPath = resolvedThumbnailPath;

        // A link has no local content, so there's no file to resolve here.
        if (Attachment.SourceType == RenlaRa.Domain.Attachments.AttachmentSourceType.Url)
        {
            FullFilePath = null;
            return;
        }

        // Use verbatim-path attachments as-is
        if (!string.IsNullOrWhiteSpace(Attachment.StoragePath) && Path.IsPathRooted(Attachment.StoragePath))
        {
            // A rooted path is used only while the file still exists; otherwise FullFilePath is
            // null and the open command does nothing.
            FullFilePath = File.Exists(Attachment.StoragePath) ? Attachment.StoragePath : null;
            return;
        }

        // Content-addressed attachment: fetch the raw bytes and materialize
        // them to a temp file a path-based viewer/open can use.
        if (string.IsNullOrWhiteSpace(Attachment.ContentHash))
        {
            FullFilePath = null;
            return;
        }

        if (_mediator == null)
        {
            // Without a mediator the content can't be fetched, so this falls back to the storage
            // service; if that service is also missing, FullFilePath becomes null.
            FullFilePath = _storageService?.GetFullPath(Attachment.StoragePath);
            return;
        }

        try
        {
            var bytes = await _mediator.Send(new RenlaRa.Application.Attachments.Queries.GetAttachmentContent.GetAttachmentContentQuery(Attachment.Id));
            // Content-hash temp files are keyed by ContentHash and FileExtension, so the extension
            // decides which program the shell opens. A null result from the query leaves nothing
            // to open, and no error is shown for it.
            FullFilePath = bytes == null ? null : await AttachmentTempFiles.MaterializeAsync(bytes, Attachment.ContentHash, Attachment.FileExtension);
        }
        catch (FileNotFoundException)
        {
            // Keep the thumbnail but nothing to open natively.
            FullFilePath = null;
            // The content query signals missing local bytes with FileNotFoundException; any other
            // exception propagates to the caller's handler.
            SetError("This file isn't available on this machine yet. It may not have been migrated to the server.");
        }
    }

    private async Task<string?> ResolveThumbnailPathAsync()
    {
        if (Attachment == null)
            return null;

        // Thumbnails always use content-addressing; a verbatim path would load a full-res scan.
        if (_mediator != null && !string.IsNullOrWhiteSpace(Attachment.ThumbnailContentHash))
        {
            try
            {
                var bytes = await _mediator.Send(new RenlaRa.Application.Attachments.Queries.GetAttachmentThumbnailContent.GetAttachmentThumbnailContentQuery(Attachment.Id));
                // An empty or null byte array is treated like a failed fetch and falls through to
                // the stored ThumbnailPath.
                if (bytes is { Length: > 0 })
                    return await AttachmentTempFiles.MaterializeAsync(bytes, Attachment.ThumbnailContentHash, ".jpg");
            }
            catch (Exception)
            {
                // Fall through to the stored thumbnail path.
            }
        }

        if (_storageService != null && !string.IsNullOrWhiteSpace(Attachment.ThumbnailPath))
            return _storageService.GetFullPath(Attachment.ThumbnailPath);

        return null;
    }

    /// <summary>
    /// Load design-time data.
    /// </summary>
    public void LoadDesignData()
    {
        // Design data only sets Attachment; file paths stay null, so preview and open stay
        // inactive in the designer.
        Attachment = new AttachmentDto
        {
            Id = Guid.NewGuid(),
            FileName = "receipt.pdf",
            FileExtension = ".pdf",
            MimeType = "application/pdf",
            FileSize = 250000,
            FormattedFileSize = "245 KB",
            StoragePath = "2026/01/abc123.pdf",
            UploadedAt = DateTime.Now.AddDays(-1),
            IsPdf = true,
            Description = "Monthly electric bill receipt"
        };
    }
}
