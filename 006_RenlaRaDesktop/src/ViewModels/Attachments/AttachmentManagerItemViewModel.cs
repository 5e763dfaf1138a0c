/*
 * Turns an attachment DTO into a list item that carries the base attachment fields plus link
 * details, which the toolkit exposes as change-notifying properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Attachments.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Desktop.ViewModels.Attachments;

public partial class AttachmentManagerItemViewModel : AttachmentItemViewModel
{
    [ObservableProperty]
    private int _linkCount;

    [ObservableProperty]
    private string? _linkedEntityType;

    /// <summary>
    /// Starts as an empty list so bindings see no links, not null, until FromDto assigns the DTO's
    /// links.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<AttachmentLinkDto> _links = Array.Empty<AttachmentLinkDto>();

    /// <summary>
    /// Hides the base FromDto, so a caller must name this type to get the link fields.
    /// </summary>
    public static new AttachmentManagerItemViewModel FromDto(AttachmentDto dto)
    {
        // LinkedEntityType takes only the first link's type name and stays null when there are no
        // links.
        return new AttachmentManagerItemViewModel
        {
            Id = dto.Id,
            FileName = dto.FileName,
            FileExtension = dto.FileExtension,
            FormattedFileSize = dto.FormattedFileSize,
            ThumbnailPath = dto.ThumbnailPath,
            SourceType = dto.SourceType,
            Url = dto.Url,
            StoragePath = dto.StoragePath,
            ThumbnailContentHash = dto.ThumbnailContentHash,
            IsImage = dto.IsImage,
            IsPdf = dto.IsPdf,
            UploadedAt = dto.UploadedAt,
            Description = dto.Description,
            LinkCount = dto.LinkCount,
            Links = dto.Links,
            LinkedEntityType = dto.Links.FirstOrDefault()?.EntityTypeName
        };
    }
}
