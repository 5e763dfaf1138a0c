namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Display names for the kinds of record an attachment can be linked to.
/// </summary>
public static class AttachmentEntityTypeExtensions
{
    public static string ToDisplayName(this AttachmentEntityType entityType) => entityType switch
    {
        AttachmentEntityType.Transaction => "Transaction",
        AttachmentEntityType.Invoice => "Invoice",
        AttachmentEntityType.Account => "Account",
        AttachmentEntityType.Customer => "Customer",
        AttachmentEntityType.Vendor => "Vendor",
        AttachmentEntityType.Project => "Project",
        AttachmentEntityType.Reconciliation => "Reconciliation",
        AttachmentEntityType.Loan => "Loan",
        AttachmentEntityType.InvoicePayment => "Invoice Payment",
        _ => entityType.ToString()
    };
}
