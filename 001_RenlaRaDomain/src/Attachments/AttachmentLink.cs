using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Represents an attachment being linked to an entity (transaction, invoice, account, etc.)
/// </summary>
public class AttachmentLink : Entity<AttachmentLinkId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private AttachmentLink() : base() { } // EF Core

    /// <summary>
    /// EntityId is an untyped Guid; EntityType says which table it points to, and the two are not
    /// checked against each other here.
    /// </summary>
    public AttachmentLink(
        AttachmentId attachmentId,
        AttachmentEntityType entityType,
        Guid entityId,
        AttachmentLinkType linkType,
        int displayOrder = 0,
        string? notes = null)
        : base(AttachmentLinkId.New())
    {
        AttachmentId = attachmentId;
        EntityType = entityType;
        EntityId = entityId;
        LinkType = linkType;
        DisplayOrder = displayOrder;
        Notes = notes;
        LinkedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// ID of the linked attachment
    /// </summary>
    public AttachmentId AttachmentId { get; private set; }

    /// <summary>
    /// Type of entity this attachment is linked to
    /// </summary>
    public AttachmentEntityType EntityType { get; private set; }

    /// <summary>
    /// ID of the linked entity
    /// </summary>
    public Guid EntityId { get; private set; }

    /// <summary>
    /// Type of link (receipt, statement, contract, etc.)
    /// </summary>
    public AttachmentLinkType LinkType { get; private set; } = AttachmentLinkType.Supporting;

    /// <summary>
    /// Display order when showing multiple attachments
    /// </summary>
    public int DisplayOrder { get; private set; }

    public string? Notes { get; private set; }

    public DateTime LinkedAt { get; private set; }

    /// <summary>
    /// Updates the link type
    /// </summary>
    public void UpdateLinkType(AttachmentLinkType linkType)
    {
        // No validation; any enum value is accepted.
        LinkType = linkType;
    }

    /// <summary>
    /// Updates the display order
    /// </summary>
    public void UpdateDisplayOrder(int order)
    {
        DisplayOrder = order;
    }
}

/// <summary>
/// Types of entities that can have attachments
/// </summary>
public enum AttachmentEntityType
{
    /// <summary>
    /// Values are persisted as numbers; append new values rather than renumbering.
    /// </summary>
    Transaction = 0,
    Invoice = 1,
    Account = 2,
    Customer = 3,
    Vendor = 4,
    Project = 5,
    Reconciliation = 6,
    Loan = 7,
    InvoicePayment = 8
}

/// <summary>
/// Types of links between attachments and entities
/// </summary>
public enum AttachmentLinkType
{
    /// <summary>
    /// Numbers 6 to 9 are unused; the values from 10 up are separate and must keep their numbers
    /// for stored rows.
    /// </summary>
    Receipt = 0,
    Statement = 1,
    Contract = 2,
    Invoice = 3,
    Supporting = 4,
    Other = 5,
    ClosingDisclosure = 10,
    PromissoryNote = 11,
    DeedOfTrust = 12,
    TitleInsurance = 13,
    HomeownersInsurance = 14,
    PropertySurvey = 15,
    Appraisal = 16,
    HomeInspection = 17,
    HoaDocs = 18,
    EscrowAnalysis = 19,
    TaxDocument = 20
}
