/*
 * Describes one email attachment as a file name, raw bytes and a MIME type.
 */
namespace RenlaRa.Application.Common.Interfaces;

public record EmailAttachment(
    string FileName,
    byte[] Content,
    string MimeType
);
