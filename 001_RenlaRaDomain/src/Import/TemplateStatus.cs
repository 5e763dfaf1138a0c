namespace RenlaRa.Domain.Import;

/// <summary>
/// Template status in the approval workflow
/// </summary>
public enum TemplateStatus
{
    /// <summary>
    /// Template is being created/edited locally
    /// </summary>
    Draft = 0,

    /// <summary>
    /// Submitted for review, being tested
    /// </summary>
    Testing = 1,

    /// <summary>
    /// Approved by moderators for use
    /// </summary>
    Approved = 2,

    /// <summary>
    /// Published to community library (public, approved)
    /// </summary>
    Published = 3,

    /// <summary>
    /// Deprecated - replaced by newer version
    /// </summary>
    Deprecated = 4
}
