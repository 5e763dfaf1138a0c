namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Where the content of an attachment comes from
/// </summary>
public enum AttachmentSourceType
{
    /// <summary>
    /// Values are persisted as numbers; append new values rather than renumbering.
    /// </summary>
    EmbeddedFile = 0,
    LinkedFile = 1,
    Url = 2,
    CapturedImage = 3
}
