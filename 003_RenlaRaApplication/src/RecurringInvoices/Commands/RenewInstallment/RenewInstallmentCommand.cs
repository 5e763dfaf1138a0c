/*
 * Request to renew an installment line item. When omitted, Details is null, CategoryId is null and
 * IsTaxable is true.
 */
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.RenewInstallment;

public record RenewInstallmentCommand(
    Guid RecurringInvoiceId,
    Guid LineItemId,
    string Description,
    decimal Total,
    int Count,
    bool AppendCounter,
    string? Details = null,
    Guid? CategoryId = null,
    bool IsTaxable = true
) : IRequest;
