/*
 * Command to move an invoice back to draft, returning true on success.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Commands.RevertToDraft;

public record RevertToDraftCommand(Guid InvoiceId) : ICommand<bool>;
