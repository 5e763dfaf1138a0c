using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.AddInstallmentToDrafts;

/// <summary>
/// Apply-forward for an installment line onto the targeted draft invoices. Returns a count.
/// </summary>
public record AddInstallmentToDraftsCommand(
    Guid RecurringInvoiceId,
    Guid LineItemId,
    IReadOnlyList<Guid> InvoiceIds) : IRequest<int>;
