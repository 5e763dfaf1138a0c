/*
 * Carries an invoice id plus optional To, Cc and Bcc addresses as a request answered with a bool.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Commands.EmailInvoice;

public record EmailInvoiceCommand : ICommand<bool>
{
    public EmailInvoiceCommand(Guid InvoiceId, string? RecipientEmail, string? CcEmail, string? BccEmail)
    {
        this.InvoiceId = InvoiceId;
        this.RecipientEmail = RecipientEmail;
        this.CcEmail = CcEmail;
        this.BccEmail = BccEmail;
    }

    public Guid InvoiceId { get; init; }
    public string? RecipientEmail { get; init; }
    public string? CcEmail { get; init; }
    public string? BccEmail { get; init; }

    /// <summary>
    /// Outputs come in constructor order, so the record can be taken apart positionally, as `var
    /// (id, to, cc, bcc) = command;`.
    /// </summary>
    public void Deconstruct(out Guid InvoiceId, out string? RecipientEmail, out string? CcEmail, out string? BccEmail)
    {
        InvoiceId = this.InvoiceId;
        RecipientEmail = this.RecipientEmail;
        CcEmail = this.CcEmail;
        BccEmail = this.BccEmail;
    }
}
