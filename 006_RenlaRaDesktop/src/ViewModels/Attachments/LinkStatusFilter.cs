namespace RenlaRa.Desktop.ViewModels.Attachments;

/// <summary>
/// Filters the attachment manager by whether an attachment is linked to anything.
/// </summary>
public enum LinkStatusFilter
{
    All,
    Linked,
    Unlinked
}
