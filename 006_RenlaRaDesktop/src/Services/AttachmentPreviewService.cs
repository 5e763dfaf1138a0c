/*
 * Opens attachments in the operating system's default viewer. A single attachment is resolved to a
 * local file and launched directly. Several are resolved one at a time and combined with QuestPDF
 * into one temporary PDF, which is then launched; when some are missing, a cover page lists them.
 * A rooted storage path is used in place if the file exists. Otherwise the blob is read from
 * IFileBlobStore by content hash and written to the temp folder through AttachmentTempFiles.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Common.Interfaces;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services;

public class AttachmentPreviewService : IAttachmentPreviewService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly Microsoft.Extensions.Logging.ILogger<AttachmentPreviewService> _logger;

    public AttachmentPreviewService(IServiceProvider serviceProvider, Microsoft.Extensions.Logging.ILogger<AttachmentPreviewService> logger)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
    }

    public async Task PreviewAttachmentsAsync(IReadOnlyList<AttachmentSummaryDto> attachments)
    {
        // An empty list does nothing: no exception is thrown and nothing is launched.
        if (attachments.Count == 0) return;

        // The blob store is resolved from the provider on each call rather than injected once.
        var blobStore = _serviceProvider.GetRequiredService<IFileBlobStore>();

        // A single attachment skips PDF generation, so any file type opens in its native
        // application. If it is missing, a FileNotFoundException is thrown instead.
        if (attachments.Count == 1)
        {
            var fullPath = await ResolveToTempAsync(blobStore, attachments[0]);
            if (fullPath == null)
                throw new FileNotFoundException("This file isn't available on this machine yet. It may not have been migrated to the server.");
            LaunchExternally(fullPath);
            return;
        }

        // Both lists are kept so a preview can still be produced when only some of the files are
        // available.
        var resolved = new List<(AttachmentSummaryDto Attachment, string FullPath)>();
        var missingNames = new List<string>();
        foreach (var attachment in attachments)
        {
            var fullPath = await ResolveToTempAsync(blobStore, attachment);
            if (fullPath == null)
                missingNames.Add(attachment.FileName);
            else
                resolved.Add((attachment, fullPath));
        }

        // The method throws only when every attachment is missing. A partial miss is logged and
        // shown on the PDF's cover page.
        if (resolved.Count == 0)
            throw new FileNotFoundException("None of these files are available on this machine yet. They may not have been migrated to the server.");
        if (missingNames.Count > 0)
            _logger.LogWarning("{Missing} attachment(s) were not available on this machine and were omitted from the preview.", missingNames.Count);

        // A GUID in the name gives each preview its own file, so an earlier preview that is still
        // open is not overwritten. This method never deletes these files.
        var tempPath = Path.Combine(Path.GetTempPath(), $"RenlaRa-Preview-{Guid.NewGuid():N}.pdf");
        // PDF generation runs on the thread pool so the calling thread is not blocked while the
        // document is built.
        await Task.Run(() => GenerateCombinedPdf(resolved, missingNames, tempPath));
        LaunchExternally(tempPath);
    }

    private async Task<string?> ResolveToTempAsync(IFileBlobStore blobStore, AttachmentSummaryDto attachment)
    {
        // A blank storage path counts as missing, and the file's name goes on the cover page.
        if (string.IsNullOrWhiteSpace(attachment.StoragePath))
            return null;

        // A rooted path points at a file on disk and is used in place, but only if that file still
        // exists.
        if (Path.IsPathRooted(attachment.StoragePath))
            return File.Exists(attachment.StoragePath) ? attachment.StoragePath : null;

        // The relative path's file name, without its extension, is the blob key. For example,
        // "ab/cd1234.pdf" gives "cd1234".
        var contentHash = Path.GetFileNameWithoutExtension(attachment.StoragePath);
        try
        {
            // A FileNotFoundException from the blob store becomes null, so the caller treats the
            // attachment as missing. Any other exception propagates.
            var bytes = await blobStore.ReadAllAsync(contentHash);
            return await AttachmentTempFiles.MaterializeAsync(bytes, contentHash, attachment.FileExtension);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }

    private void GenerateCombinedPdf(IReadOnlyList<(AttachmentSummaryDto Attachment, string FullPath)> items, IReadOnlyList<string> missingNames, string outputPath)
    {
        Document.Create(container =>
        {
            // The cover page comes first and is added only when at least one attachment could not
            // be resolved.
            if (missingNames.Count > 0)
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.Letter);
                    page.Margin(0.75f, Unit.Inch);

                    page.Content().Column(col =>
                    {
                        col.Item().Text($"{missingNames.Count} file(s) not available on this machine")
                            .FontSize(16).Bold().FontColor(Colors.Red.Medium);
                        col.Item().PaddingTop(8).Text("These attachments were omitted from this preview because their contents aren't available on this machine yet (they may not have been migrated to the server):")
                            .FontSize(11).FontColor(Colors.Grey.Darken1);
                        foreach (var name in missingNames)
                        {
                            col.Item().PaddingTop(4).Text("• " + name).FontSize(11);
                        }
                    });
                });
            }

            // Adds one page per resolved attachment, in input order.
            foreach (var (attachment, fullPath) in items)
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.Letter);
                    page.Margin(0.5f, Unit.Inch);

                    page.Header().Text(attachment.FileName)
                        .FontSize(10)
                        .FontColor(Colors.Grey.Medium);

                    // Only images are embedded, scaled with FitArea to fill the space between
                    // header and footer. Other types get a placeholder card showing name, type and
                    // size.
                    if (attachment.IsImage)
                    {
                        page.Content().AlignCenter().AlignMiddle().Image(fullPath)
                            .FitArea();
                    }
                    else
                    {
                        page.Content().AlignCenter().AlignMiddle().Column(col =>
                        {
                            col.Item().Text(attachment.FileName)
                                .FontSize(18).Bold();
                            col.Item().Text("Type: " + attachment.FileExtension)
                                .FontSize(12);
                            col.Item().Text("Size: " + attachment.FormattedFileSize)
                                .FontSize(12);
                            col.Item().PaddingTop(20).Text("Open the original file to view this attachment.")
                                .FontSize(11).FontColor(Colors.Grey.Medium);
                        });
                    }

                    // The page numbers count across the whole document, including the cover page
                    // when there is one.
                    page.Footer().AlignCenter().Text(text =>
                    {
                        text.CurrentPageNumber();
                        text.Span(" / ");
                        text.TotalPages();
                    });
                });
            }
        }).GeneratePdf(outputPath);

        _logger.LogDebug("Generated combined preview PDF with {Count} pages at {Path}", items.Count, outputPath);
    }

    private static void LaunchExternally(string filePath)
    {
        // UseShellExecute true lets the OS choose the application by file type. Without it, a
        // document path could not be started as a process.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        });
    }
}
