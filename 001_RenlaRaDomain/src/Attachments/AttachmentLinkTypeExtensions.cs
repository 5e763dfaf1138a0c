/*
 * Turns each attachment link type into the label shown to users, with one switch and no other
 * state; link types without a case fall back to the enum member's own name.
 */
namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Extension methods for AttachmentLinkType enum.
/// </summary>
public static class AttachmentLinkTypeExtensions
{
    /// <summary>
    /// Gets the display name for the link type.
    /// </summary>
    public static string ToDisplayName(this AttachmentLinkType linkType)
    {
        // Most labels only put spaces into the member name, but some also reword it: Supporting
        // gives "Supporting Document" and HoaDocs gives "HOA Documents". A number cast to the enum
        // with no defined member reaches the fallback, and ToString then returns the number as
        // text.
        return linkType switch
        {
            AttachmentLinkType.Receipt => "Receipt",
            AttachmentLinkType.Statement => "Statement",
            AttachmentLinkType.Contract => "Contract",
            AttachmentLinkType.Invoice => "Invoice",
            AttachmentLinkType.Supporting => "Supporting Document",
            AttachmentLinkType.Other => "Other",
            AttachmentLinkType.ClosingDisclosure => "Closing Disclosure",
            AttachmentLinkType.PromissoryNote => "Promissory Note",
            AttachmentLinkType.DeedOfTrust => "Deed of Trust",
            AttachmentLinkType.TitleInsurance => "Title Insurance",
            AttachmentLinkType.HomeownersInsurance => "Homeowners Insurance",
            AttachmentLinkType.PropertySurvey => "Property Survey",
            AttachmentLinkType.Appraisal => "Appraisal",
            AttachmentLinkType.HomeInspection => "Home Inspection",
            AttachmentLinkType.HoaDocs => "HOA Documents",
            AttachmentLinkType.EscrowAnalysis => "Escrow Analysis",
            AttachmentLinkType.TaxDocument => "Tax Document",
            _ => linkType.ToString()
        };
    }
}
