namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// User's choice for resolving a potential duplicate during link creation
/// </summary>
public enum DuplicateResolutionChoice
{
    /// <summary>
    /// Replace keeps the existing row marked as a duplicate instead of deleting it.
    /// </summary>
    Skip,      // Don't import, existing is fine
    Replace,   // Mark existing as duplicate, import new
    KeepBoth   // Import as separate (they're legitimately different)
}
