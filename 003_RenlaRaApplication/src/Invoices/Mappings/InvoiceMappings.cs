/*
 * Turns invoicing domain entities into flat DTOs. Strongly typed ids become raw Guid values and
 * money objects become plain decimal amounts. The full invoice mapping nests its line items and
 * payments through the other ToDto overloads. The list-item mapping copies a smaller set of fields
 * and adds attachment information. Nothing is looked up here: customer names, service and category
 * names, attachment counts and check-number summaries all come from the caller.
 */
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Mappings;

/// <summary>
/// Manual mapping extensions for invoice domain entities to DTOs.
/// </summary>
public static class InvoiceMappings
{
    /// <summary>
    /// Maps an Invoice entity to an InvoiceDto.
    /// </summary>
    public static InvoiceDto ToDto(this Invoice invoice, string customerName, string? customerEmail = null)
    {
        // Computed invoice values are read from the entity at the moment of mapping, so the DTO is
        // a snapshot of that moment. These include the subtotals, tax, amount due, IsOverdue,
        // DaysUntilDue and every Can* flag. Line items are mapped with li.ToDto() and no names, so
        // ServiceName and CategoryName are always null in this output. StatusColor is derived from
        // Status, not stored on the invoice.
        return new InvoiceDto
        {
            Id = invoice.Id.Value,
            CustomerId = invoice.CustomerId.Value,
            CustomerName = customerName,
            CustomerEmail = customerEmail,
            InvoiceNumber = invoice.InvoiceNumber,
            IssueDate = invoice.IssueDate,
            DueDate = invoice.DueDate,
            Status = invoice.Status,
            StatusDisplayName = invoice.StatusDisplayName,
            StatusColor = invoice.Status.GetStatusColor(),
            Notes = invoice.Notes,
            Terms = invoice.Terms,
            TaxRate = invoice.TaxRate,
            ApplyTax = invoice.ApplyTax,
            SentDate = invoice.SentDate,
            PaidDate = invoice.PaidDate,
            CustomerReference = invoice.CustomerReference,
            LineItems = invoice.LineItems.Select(li => li.ToDto()).ToList(),
            Subtotal = invoice.Subtotal.Amount,
            TaxableSubtotal = invoice.TaxableSubtotal.Amount,
            TaxAmount = invoice.TaxAmount.Amount,
            Total = invoice.Total.Amount,
            AmountPaid = invoice.AmountPaid.Amount,
            AmountDue = invoice.AmountDue.Amount,
            IsOverdue = invoice.IsOverdue,
            DaysUntilDue = invoice.DaysUntilDue,
            CanEdit = invoice.CanEdit,
            CanSend = invoice.CanSend,
            CanMarkSent = invoice.CanMarkSent,
            CanEditSentDate = invoice.CanEditSentDate,
            CanAcceptPayment = invoice.CanAcceptPayment,
            CanVoid = invoice.CanVoid,
            VoidReason = invoice.VoidReason,
            VoidedDate = invoice.VoidedDate,
            Payments = invoice.Payments.Select(p => p.ToDto()).ToList(),
            CreatedAt = invoice.CreatedAt,
            ModifiedAt = invoice.ModifiedAt
        };
    }

    /// <summary>
    /// Maps an InvoicePayment entity to an InvoicePaymentDto.
    /// </summary>
    public static InvoicePaymentDto ToDto(this InvoicePayment payment)
    {
        // LinkedTransactionId becomes null when the payment is not tied to a transaction.
        // MethodDisplayName is derived from Method through GetDisplayName rather than stored.
        return new InvoicePaymentDto
        {
            Id = payment.Id.Value,
            InvoiceId = payment.InvoiceId.Value,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount.Amount,
            Method = payment.Method,
            MethodDisplayName = payment.Method.GetDisplayName(),
            ReferenceNumber = payment.ReferenceNumber,
            LinkedTransactionId = payment.LinkedTransactionId?.Value,
            Notes = payment.Notes,
            RecordedAt = payment.RecordedAt
        };
    }

    /// <summary>
    /// Maps an Invoice entity to an InvoiceListItemDto.
    /// </summary>
    public static InvoiceListItemDto ToListItemDto(this Invoice invoice, string customerName, int attachmentCount = 0, string? checkNumberSummary = null)
    {
        // HasAttachments is derived only from attachmentCount. With the default of 0 it is false.
        // If a caller passes 3, HasAttachments is true and AttachmentCount is 3.
        // checkNumberSummary is copied unchanged, null included.
        return new InvoiceListItemDto
        {
            Id = invoice.Id.Value,
            CustomerId = invoice.CustomerId.Value,
            CustomerName = customerName,
            InvoiceNumber = invoice.InvoiceNumber,
            IssueDate = invoice.IssueDate,
            DueDate = invoice.DueDate,
            Status = invoice.Status,
            StatusDisplayName = invoice.StatusDisplayName,
            StatusColor = invoice.Status.GetStatusColor(),
            Total = invoice.Total.Amount,
            AmountDue = invoice.AmountDue.Amount,
            AmountPaid = invoice.AmountPaid.Amount,
            IsOverdue = invoice.IsOverdue,
            SentDate = invoice.SentDate,
            PaidDate = invoice.PaidDate,
            ModifiedAt = invoice.ModifiedAt,
            HasAttachments = attachmentCount > 0,
            AttachmentCount = attachmentCount,
            CheckNumberSummary = checkNumberSummary
        };
    }

    /// <summary>
    /// Maps an InvoiceLineItem entity to an InvoiceLineItemDto.
    /// </summary>
    public static InvoiceLineItemDto ToDto(this InvoiceLineItem lineItem, string? serviceName = null, string? categoryName = null)
    {
        // ServiceId and CategoryId become null when the line item has none. ServiceName and
        // CategoryName are whatever the caller passes, so they can be null even when the matching
        // id is set.
        return new InvoiceLineItemDto
        {
            Id = lineItem.Id.Value,
            LineNumber = lineItem.LineNumber,
            ServiceId = lineItem.ServiceId?.Value,
            ServiceName = serviceName,
            Description = lineItem.Description,
            Details = lineItem.Details,
            Quantity = lineItem.Quantity,
            UnitLabel = lineItem.UnitLabel,
            Rate = lineItem.Rate.Amount,
            Amount = lineItem.Amount.Amount,
            CategoryId = lineItem.CategoryId?.Value,
            CategoryName = categoryName,
            IsTaxable = lineItem.IsTaxable,
            IsFromService = lineItem.IsFromService,
            FormattedQuantity = lineItem.FormattedQuantity
        };
    }
}
