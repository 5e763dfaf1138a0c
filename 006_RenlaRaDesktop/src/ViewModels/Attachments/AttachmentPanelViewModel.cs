using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Attachments.Commands.DeleteAttachment;
using RenlaRa.Application.Attachments.Commands.UploadAttachment;
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Attachments.Queries.GetAttachmentContent;
using RenlaRa.Application.Attachments.Queries.GetAttachmentsByEntity;
using RenlaRa.Application.Attachments.Queries.GetAttachmentThumbnailContent;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Attachments.Commands.AddLinkedFileAttachment;
using RenlaRa.Application.Attachments.Commands.LinkAttachment;
using RenlaRa.Application.Attachments.Commands.UnlinkAttachment;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Attachments;
using AttachmentLinkType = RenlaRa.Domain.Attachments.AttachmentLinkType;

namespace RenlaRa.Desktop.ViewModels.Attachments;

/// <summary>
/// ViewModel for the attachment panel that can be embedded in document detail views.
/// </summary>
public partial class AttachmentPanelViewModel : ViewModelBase
{
    /// <summary>
    /// These are null when the design-time constructor is used. Every command checks the fields it
    /// needs and quietly does nothing without them.
    /// </summary>
    private readonly IMediator? _mediator;
    private readonly IAttachmentStorageService? _storageService;
    private readonly IServiceProvider? _serviceProvider;

    /// <summary>
    /// Maximum allowed file size for upload in bytes. Default is 1 MB.
    /// </summary>
    public long MaxFileSizeBytes { get; set; } = 1024 * 1024;

    /// <summary>
    /// This has the same value as the MaxFileSizeBytes initializer. Changing one does not change
    /// the other.
    /// </summary>
    public const long DefaultMaxFileSizeBytes = 1024 * 1024;

    [ObservableProperty]
    private AttachmentEntityType _entityType;

    [ObservableProperty]
    private Guid _entityId;

    [ObservableProperty]
    private AttachmentLinkType _defaultLinkType;

    [ObservableProperty]
    private bool _isCompact;

    [ObservableProperty]
    private bool _isUploading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedAttachment))]
    private AttachmentItemViewModel? _selectedAttachment;

    [ObservableProperty]
    private bool _isViewerOpen;

    /// <summary>
    /// Collection of attachments linked to this entity.
    /// </summary>
    public ObservableCollection<AttachmentItemViewModel> Attachments { get; } = new();

    /// <summary>
    /// Staged attachment IDs from the Add flow, to be linked after entity save.
    /// </summary>
    public List<Guid> PendingAttachmentIds { get; } = [];

    /// <summary>
    /// SelectedAttachment's NotifyPropertyChangedFor attribute raises change for this property.
    /// </summary>
    public bool HasSelectedAttachment => SelectedAttachment is not null;
    public int AttachmentCount => Attachments.Count;
    public bool HasAttachments => Attachments.Count > 0;

    /// <summary>
    /// Called when an attachment is added (for parent to track changes).
    /// </summary>
    public Action<AttachmentItemViewModel>? OnAttachmentAdded { get; set; }

    /// <summary>
    /// Called when an attachment is removed.
    /// </summary>
    public Action<Guid>? OnAttachmentRemoved { get; set; }

    /// <summary>
    /// Called when the user wants to view an attachment.
    /// </summary>
    public Action<AttachmentItemViewModel>? OnViewRequested { get; set; }

    /// <summary>
    /// Parameterless constructor for design-time preview.
    /// </summary>
    public AttachmentPanelViewModel()
    {
    }

    /// <summary>
    /// Creates a new AttachmentPanelViewModel with dependencies.
    /// </summary>
    public AttachmentPanelViewModel(IMediator mediator, IAttachmentStorageService storageService, IServiceProvider? serviceProvider = null)
    {
        _mediator = mediator;
        _storageService = storageService;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Initializes the panel for a specific entity.
    /// </summary>
    public void Initialize(AttachmentEntityType entityType, Guid entityId)
    {
        EntityType = entityType;
        EntityId = entityId;
    }

    public void SetEntity(AttachmentEntityType entityType, Guid entityId)
    {
        EntityType = entityType;
        EntityId = entityId;
    }

    public void ClearEntity()
    {
        // Resetting to default and Guid.Empty puts the panel back in the unsaved state, so later
        // uploads are staged as pending. PendingAttachmentIds is not cleared here.
        EntityType = default;
        EntityId = Guid.Empty;
        Attachments.Clear();
        SelectedAttachment = null;
        ClearError();
        OnPropertyChanged(nameof(AttachmentCount));
        OnPropertyChanged(nameof(HasAttachments));
    }

    /// <summary>
    /// Loads attachments for the current entity.
    /// </summary>
    [RelayCommand]
    public async Task LoadAttachmentsAsync()
    {
        // Nothing loads for an unsaved entity (Guid.Empty), so staged pending items are not wiped
        // by a reload.
        if (_mediator is null || EntityId == Guid.Empty)
            return;

        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetAttachmentsByEntityQuery(EntityType, EntityId);
            var attachments = await _mediator.Send(query);

            // The list is cleared only after the query returns. A failed query leaves the previous
            // items visible alongside the error.
            Attachments.Clear();
            foreach (var dto in attachments)
            {
                var item = AttachmentItemViewModel.FromDto(dto);
                // The thumbnail is resolved before the item is added, so the UI never binds a
                // relative thumbnail path.
                await ResolveThumbnailPathAsync(item);
                // Normalize to full path for image loading. Skip rooted DB paths:
                // server-stored DB rows hold a Windows path rooted on the machine
                // that wrote them, and Path.Combine would treat the rooted segment
                // as absolute and discard the storage root,
                // pointing the bitmap loader at a path that crashes Avalonia.
                if (_storageService is not null
                    && !string.IsNullOrEmpty(item.StoragePath)
                    && !Path.IsPathRooted(item.StoragePath))
                {
                    item.StoragePath = _storageService.GetFullPath(item.StoragePath);
                }
                Attachments.Add(item);
            }

            // Count and HasAttachments are computed from the collection and raise no change
            // notification of their own. Each code path that changes Attachments raises them by
            // hand.
            OnPropertyChanged(nameof(AttachmentCount));
            OnPropertyChanged(nameof(HasAttachments));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load attachments: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Resolves the thumbnail path for an attachment item. Local mode reads the
    /// thumbnail file directly from disk; server mode pulls the thumbnail bytes
    /// from the API and writes them to a temp file the bitmap loader can read.
    /// Leaves <see cref="AttachmentItemViewModel.ThumbnailPath"/> null when no
    /// thumbnail exists so the UI can show a paper-note placeholder.
    /// </summary>
    private async Task ResolveThumbnailPathAsync(AttachmentItemViewModel item)
    {
        // Fetching the thumbnail through the mediator is tried only when a content hash exists.
        // The hash doubles as the temp file's base name, so identical thumbnails map to the same
        // file. An empty or failed fetch falls through to the stored-path branch below rather than
        // returning.
        if (_mediator is not null && !string.IsNullOrWhiteSpace(item.ThumbnailContentHash))
        {
            try
            {
                var bytes = await _mediator.Send(new GetAttachmentThumbnailContentQuery(item.Id));
                if (bytes is { Length: > 0 })
                {
                    item.ThumbnailPath = await AttachmentTempFiles.MaterializeAsync(
                        bytes, item.ThumbnailContentHash!, ".jpg");
                    return;
                }
            }
            catch (Exception)
            {
                // Fall through to the local-path branch; tolerate missing thumbnails.
            }
        }

        // A rooted ThumbnailPath is left as is, because Path.Combine would drop the storage root
        // in front of it. A null or empty path stays null so the placeholder shows.
        if (_storageService is not null
            && !string.IsNullOrEmpty(item.ThumbnailPath)
            && !Path.IsPathRooted(item.ThumbnailPath))
        {
            item.ThumbnailPath = _storageService.GetFullPath(item.ThumbnailPath);
        }
    }

    /// <summary>
    /// Upload a file as an attachment.
    /// </summary>
    [RelayCommand]
    public async Task UploadFileAsync(string filePath)
    {
        if (_mediator is null || string.IsNullOrWhiteSpace(filePath))
            return;

        IsUploading = true;
        ClearError();

        try
        {
            var fileInfo = new FileInfo(filePath);
            // FileInfo.Length throws for a missing file, and that lands in the catch as an upload
            // error. For example, 1,572,864 bytes against the 1,048,576 default reads "1.50 MB"
            // against "1 MB". F0 rounds the limit, so 1.5 MB would show as "2 MB".
            if (fileInfo.Length > MaxFileSizeBytes)
            {
                var maxMb = MaxFileSizeBytes / (1024.0 * 1024.0);
                var actualMb = fileInfo.Length / (1024.0 * 1024.0);
                SetError($"File is too large ({actualMb:F2} MB). Maximum allowed size is {maxMb:F0} MB.");
                return;
            }

            var fileName = Path.GetFileName(filePath);
            var content = await File.ReadAllBytesAsync(filePath);
            var mimeType = GetMimeType(filePath);

            var request = new UploadAttachmentRequest
            {
                FileName = fileName,
                MimeType = mimeType,
                Content = content,
                EntityType = EntityId != Guid.Empty ? EntityType : null,
                EntityId = EntityId != Guid.Empty ? EntityId : null,
                LinkType = DefaultLinkType
            };

            var command = new UploadAttachmentCommand(request);
            var attachmentId = await _mediator.Send(command);

            // If entity is already saved, reload the list; otherwise stage as pending
            if (EntityId != Guid.Empty)
            {
                await LoadAttachmentsAsync();

                // Find the newly added attachment
                var item = Attachments.FirstOrDefault(a => a.Id == attachmentId);
                if (item is not null)
                {
                    OnAttachmentAdded?.Invoke(item);
                }
            }
            else
            {
                StagePendingAttachment(attachmentId, fileName, fileInfo.Length);
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to upload file: {ex.Message}");
        }
        finally
        {
            IsUploading = false;
        }
    }

    /// <summary>
    /// Upload a file from a stream/bytes (used by ClipboardImageInputBehavior).
    /// </summary>
    public async Task<Guid?> UploadFileAsync(string fileName, byte[] content)
    {
        if (_mediator is null)
            return null;

        IsUploading = true;
        ClearError();

        try
        {
            // The check is on the byte count already in memory, before any request is sent, using
            // the same limit and message as the path overload.
            if (content.Length > MaxFileSizeBytes)
            {
                var maxMb = MaxFileSizeBytes / (1024.0 * 1024.0);
                var actualMb = content.Length / (1024.0 * 1024.0);
                SetError($"File is too large ({actualMb:F2} MB). Maximum allowed size is {maxMb:F0} MB.");
                return null;
            }

            var mimeType = GetMimeType(fileName);

            var request = new UploadAttachmentRequest
            {
                FileName = fileName,
                MimeType = mimeType,
                Content = content,
                EntityType = EntityId != Guid.Empty ? EntityType : null,
                EntityId = EntityId != Guid.Empty ? EntityId : null,
                LinkType = DefaultLinkType
            };

            var command = new UploadAttachmentCommand(request);
            var attachmentId = await _mediator.Send(command);

            // If entity is already saved, reload the list; otherwise stage as pending
            if (EntityId != Guid.Empty)
            {
                await LoadAttachmentsAsync();

                // Find the newly added attachment
                var item = Attachments.FirstOrDefault(a => a.Id == attachmentId);
                if (item is not null)
                {
                    OnAttachmentAdded?.Invoke(item);
                }
            }
            else
            {
                StagePendingAttachment(attachmentId, fileName, content.Length);
            }

            // A null return means no upload happened, through a missing mediator, an oversize file
            // or a failure. The error text is set in the latter two cases.
            return attachmentId;
        }
        catch (Exception ex)
        {
            SetError($"Failed to upload file: {ex.Message}");
            return null;
        }
        finally
        {
            IsUploading = false;
        }
    }

    /// <summary>
    /// Lists an attachment uploaded before its entity is saved, to be linked on save.
    /// </summary>
    private void StagePendingAttachment(Guid attachmentId, string fileName, long size)
    {
        // Entity not saved yet - add as pending attachment
        PendingAttachmentIds.Add(attachmentId);
        // This item is built locally because an unsaved entity has nothing to reload. Its
        // fields mirror what FromDto would supply. StoragePath and thumbnail stay unset.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        var item = new AttachmentItemViewModel
        {
            Id = attachmentId,
            FileName = fileName,
            FileExtension = ext,
            FormattedFileSize = Attachment.FormatFileSize(size),
            IsImage = Attachment.ImageExtensions.Contains(ext),
            IsPdf = ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase),
            UploadedAt = DateTime.UtcNow,
            LinkType = DefaultLinkType
        };
        Attachments.Add(item);
        OnPropertyChanged(nameof(AttachmentCount));
        OnPropertyChanged(nameof(HasAttachments));
        OnAttachmentAdded?.Invoke(item);
    }

    /// <summary>
    /// Removes an attachment link from the current entity.
    /// </summary>
    [RelayCommand]
    public async Task RemoveAttachmentAsync(AttachmentItemViewModel? attachment)
    {
        if (_mediator is null || attachment is null)
            return;

        try
        {
            // Unlink removes only this entity's link. The attachment and its file remain, unlike
            // DeleteAttachmentAsync.
            var command = new UnlinkAttachmentCommand(attachment.Id, EntityType, EntityId);
            await _mediator.Send(command);

            // The local list changes only after the command succeeds. A failure leaves the item in
            // place with an error.
            Attachments.Remove(attachment);
            PendingAttachmentIds.Remove(attachment.Id);
            OnPropertyChanged(nameof(AttachmentCount));
            OnPropertyChanged(nameof(HasAttachments));
            OnAttachmentRemoved?.Invoke(attachment.Id);
        }
        catch (Exception ex)
        {
            SetError($"Failed to remove attachment: {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes an attachment completely (removes from storage and DB).
    /// </summary>
    [RelayCommand]
    public async Task DeleteAttachmentAsync(AttachmentItemViewModel? attachment)
    {
        if (_mediator is null || attachment is null)
            return;

        try
        {
            // PermanentDelete true removes the stored file as well as the record.
            var command = new DeleteAttachmentCommand(attachment.Id, PermanentDelete: true);
            await _mediator.Send(command);

            Attachments.Remove(attachment);
            PendingAttachmentIds.Remove(attachment.Id);
            OnPropertyChanged(nameof(AttachmentCount));
            OnPropertyChanged(nameof(HasAttachments));
            OnAttachmentRemoved?.Invoke(attachment.Id);
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete attachment: {ex.Message}");
        }
    }

    /// <summary>
    /// View an attachment in the viewer dialog.
    /// </summary>
    [RelayCommand]
    public void ViewAttachment(AttachmentItemViewModel? attachment)
    {
        if (attachment is null)
            return;

        // Selection is set before the callback, so a handler opening the viewer can read
        // SelectedAttachment.
        SelectedAttachment = attachment;
        OnViewRequested?.Invoke(attachment);
    }

    /// <summary>
    /// Add a linked file from a file path (main process file - no copy).
    /// </summary>
    [RelayCommand]
    public async Task AddLinkedFileAsync(string? filePath)
    {
        if (_mediator is null || string.IsNullOrWhiteSpace(filePath))
            return;

        IsUploading = true;
        ClearError();

        try
        {
            // The local file path is passed as is, with no size check and no read here, unlike
            // UploadFileAsync.
            var command = new AddLinkedFileAttachmentCommand(
                FilePath: filePath,
                EntityType: EntityType,
                EntityId: EntityId,
                LinkType: DefaultLinkType);

            await _mediator.Send(command);
            await LoadAttachmentsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to link file: {ex.Message}");
        }
        finally
        {
            IsUploading = false;
        }
    }

    /// <summary>
    /// Live phone capture: opens the capture dialog and, when an image was
    /// captured, uploads it as an attachment and reloads the list.
    /// On cancel, nothing is persisted.
    /// </summary>
    public async Task CaptureFromPhoneAsync(Avalonia.Controls.Window? ownerWindow)
    {
        if (_mediator is null || _storageService is null)
            return;

        ClearError();

        try
        {
            // The logger is optional. Without a service provider, or without a registration, a
            // no-op logger is used.
            var logger = _serviceProvider?.GetService(typeof(Microsoft.Extensions.Logging.ILogger<PhoneCaptureDialogViewModel>))
                            as Microsoft.Extensions.Logging.ILogger<PhoneCaptureDialogViewModel>
                         ?? NullLogger<PhoneCaptureDialogViewModel>.Instance;

            var sessionVm = new PhoneCaptureDialogViewModel(_storageService, logger);
            var dialog = new RenlaRa.Desktop.Dialogs.PhoneCaptureDialog(sessionVm);
            // Cancel, close or false all count as not accepted. Nothing is uploaded unless the
            // dialog returns true and a capture path exists.
            var accepted = await dialog.ShowDialog<bool?>(ownerWindow!);

            if (accepted != true || sessionVm.CapturedStoragePath is null)
                return;

            // The fallback name is used when the dialog supplied none. The MIME type is fixed to
            // JPEG whatever the name says.
            var fileName = sessionVm.CapturedFileName ?? "captured.jpg";
            var fullPath = _storageService.GetFullPath(sessionVm.CapturedStoragePath);
            var fi = new FileInfo(fullPath);

            var request = new UploadAttachmentRequest
            {
                FileName = fileName,
                MimeType = "image/jpeg",
                Content = await File.ReadAllBytesAsync(fullPath),
                EntityType = EntityId != Guid.Empty ? EntityType : null,
                EntityId = EntityId != Guid.Empty ? EntityId : null,
                LinkType = DefaultLinkType
            };

            var command = new UploadAttachmentCommand(request);
            var attachmentId = await _mediator.Send(command);
            if (EntityId != Guid.Empty)
            {
                await LoadAttachmentsAsync();
            }
            else
            {
                StagePendingAttachment(attachmentId, fileName, fi.Length);
            }
        }
        catch (Exception ex)
        {
            SetError($"Phone capture failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Add a URL reference as a linked attachment.
    /// </summary>
    public async Task AddUrlAsync(string url, string? displayName = null)
    {
        if (_mediator is null || string.IsNullOrWhiteSpace(url))
            return;

        ClearError();

        try
        {
            var command = new RenlaRa.Application.Attachments.Commands.AddUrlAttachment.AddUrlAttachmentCommand(
                Url: url,
                EntityType: EntityType,
                EntityId: EntityId,
                DisplayName: displayName,
                LinkType: DefaultLinkType);

            await _mediator.Send(command);
            await LoadAttachmentsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to add URL: {ex.Message}");
        }
    }

    /// <summary>
    /// Update the description/notes of the selected attachment.
    /// </summary>
    public async Task UpdateNotesAsync(AttachmentItemViewModel? attachment, string? description)
    {
        if (_mediator is null || attachment is null)
            return;

        try
        {
            var request = new UpdateAttachmentRequest
            {
                AttachmentId = attachment.Id,
                Description = description
            };

            var command = new RenlaRa.Application.Attachments.Commands.UpdateAttachment.UpdateAttachmentCommand(request);
            await _mediator.Send(command);

            // Update local item
            attachment.Description = description;
        }
        catch (Exception ex)
        {
            SetError($"Failed to update notes: {ex.Message}");
        }
    }

    /// <summary>
    /// Open an attachment in its default external application, or in the browser for URL references.
    /// </summary>
    [RelayCommand]
    public async Task OpenExternallyAsync(AttachmentItemViewModel? attachment)
    {
        if (attachment is null || _storageService is null)
            return;

        try
        {
            // Handle URL references
            if (!string.IsNullOrWhiteSpace(attachment.Url))
            {
                // Only absolute http and https addresses are handed to the shell. Any other
                // scheme, or text that is not a URI, stops here with an error and nothing is
                // launched.
                if (!Uri.TryCreate(attachment.Url.Trim(), UriKind.Absolute, out var webUri)
                    || (webUri.Scheme != Uri.UriSchemeHttp && webUri.Scheme != Uri.UriSchemeHttps))
                {
                    SetError("This link is not a web address and cannot be opened.");
                    return;
                }

                // UseShellExecute makes the OS open the address with the default browser instead
                // of trying to run it as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(webUri.AbsoluteUri)
                {
                    UseShellExecute = true
                });
                return;
            }

            // Local-mode absolute paths are already on disk and need no temp file.
            // For a relative path (server-mode), pull the bytes from the API and
            // write to a temp file before launching the OS handler.
            string? pathToOpen = null;

            if (!string.IsNullOrWhiteSpace(attachment.StoragePath))
            {
                // A rooted path is opened in place with no copy. A relative path is fetched
                // through the API when a mediator exists, and otherwise resolved against local
                // storage.
                if (Path.IsPathRooted(attachment.StoragePath))
                {
                    pathToOpen = attachment.StoragePath;
                }
                else if (_mediator is not null)
                {
                    try
                    {
                        // A null result leaves pathToOpen null, which ends in the "File not found"
                        // error below.
                        var bytes = await _mediator.Send(new GetAttachmentContentQuery(attachment.Id));
                        if (bytes is not null)
                        {
                            // Extension and base name come from the stored path so the temp file
                            // keeps its extension. The OS picks the handler from that extension.
                            var ext = Path.GetExtension(attachment.StoragePath);
                            var baseName = Path.GetFileNameWithoutExtension(attachment.StoragePath);
                            pathToOpen = await AttachmentTempFiles.MaterializeAsync(bytes, baseName, ext);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        SetError("This file isn't available on this machine yet. It may not have been migrated to the server.");
                        return;
                    }
                }
                else
                {
                    pathToOpen = _storageService.GetFullPath(attachment.StoragePath);
                }
            }

            // File.Exists is checked even for resolved paths, so a moved or deleted file gives a
            // message instead of a shell error.
            if (pathToOpen is not null && File.Exists(pathToOpen))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(pathToOpen)
                {
                    UseShellExecute = true
                });
            }
            else
            {
                SetError("File not found. It may have been moved or deleted.");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to open file: {ex.Message}");
        }

        // This method awaits nothing on the URL and rooted-path routes. This line keeps every
        // route asynchronous.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Links any pending attachments (staged during the Add flow) to the now-saved entity.
    /// Call this after the entity's HandleSaveAsync completes with the real entity Id.
    /// </summary>
    public async Task LinkPendingAttachmentsAsync(AttachmentEntityType entityType, Guid entityId)
    {
        if (_mediator is null || PendingAttachmentIds.Count == 0)
            return;

        // Links are sent one at a time. One failure is swallowed so the remaining ids still get
        // linked.
        foreach (var attachmentId in PendingAttachmentIds)
        {
            try
            {
                var request = new RenlaRa.Application.Attachments.DTOs.LinkAttachmentRequest
                {
                    AttachmentId = attachmentId,
                    EntityType = entityType,
                    EntityId = entityId,
                    LinkType = DefaultLinkType
                };
                var command = new RenlaRa.Application.Attachments.Commands.LinkAttachment.LinkAttachmentCommand(request);
                await _mediator.Send(command);
            }
            catch (Exception)
            {
                // Best-effort: link failed for one attachment, continue with the rest
            }
        }

        // The list is cleared only after the loop ends. Removing items while the foreach runs
        // would throw. Ids whose link failed are dropped too, not retried.
        PendingAttachmentIds.Clear();
        // Switching to the saved entity makes later uploads link directly instead of being staged.
        SetEntity(entityType, entityId);
    }

    /// <summary>
    /// Links all pending attachments to multiple entities in parallel.
    /// Used by the background document pool so one single file can be
    /// linked to many documents (e.g. multiple bills at once).
    /// </summary>
    public async Task LinkPendingAttachmentsToManyAsync(
        IReadOnlyList<(AttachmentEntityType EntityType, Guid EntityId)> targets,
        (AttachmentEntityType EntityType, Guid EntityId) primaryEntity)
    {
        if (_mediator is null || PendingAttachmentIds.Count == 0 || targets.Count == 0)
            return;

        // Every pending id is linked to every target, one request after another. For example, 2
        // files and 3 targets send 6 link commands.
        foreach (var attachmentId in PendingAttachmentIds)
        {
            foreach (var (type, id) in targets)
            {
                try
                {
                    var request = new LinkAttachmentRequest
                    {
                        AttachmentId = attachmentId,
                        EntityType = type,
                        EntityId = id,
                        LinkType = DefaultLinkType
                    };
                    var command = new LinkAttachmentCommand(request);
                    await _mediator.Send(command);
                }
                catch (Exception)
                {
                    // Best-effort: one failed link shouldn't stop the others
                }
            }
        }

        // After this call only primaryEntity becomes the panel's entity. The other targets are
        // linked but not shown here.
        PendingAttachmentIds.Clear();
        SetEntity(primaryEntity.EntityType, primaryEntity.EntityId);
    }

    /// <summary>
    /// Lower-casing makes the match case-insensitive. Unknown or missing extensions map to
    /// application/octet-stream.
    /// </summary>
    private static string GetMimeType(string filePath)
    {
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        return ext switch
        {
            ".pdf" => "application/pdf",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".txt" => "text/plain",
            ".csv" => "text/csv",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".bmp" => "image/bmp",
            ".tiff" => "image/tiff",
            ".zip" => "application/zip",
            _ => "application/octet-stream"
        };
    }

    /// <summary>
    /// Load design-time data for preview.
    /// </summary>
    public void LoadDesignData()
    {
        Attachments.Add(new AttachmentItemViewModel
        {
            Id = Guid.NewGuid(),
            FileName = "receipt.pdf",
            FileExtension = ".pdf",
            FormattedFileSize = "245 KB",
            IsPdf = true,
            UploadedAt = DateTime.Now.AddDays(-1)
        });

        Attachments.Add(new AttachmentItemViewModel
        {
            Id = Guid.NewGuid(),
            FileName = "photo.jpg",
            FileExtension = ".jpg",
            FormattedFileSize = "1.2 MB",
            IsImage = true,
            UploadedAt = DateTime.Now.AddHours(-2)
        });
    }
}
