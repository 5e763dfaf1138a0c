/*
 * Asks to set the sent date on one invoice; handling it yields a bool.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Commands.UpdateSentDate;

public record UpdateInvoiceSentDateCommand(Guid InvoiceId, DateTime SentDate) : ICommand<bool>;
