using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.RecurringInvoices.Commands.AddLineItem;

/// <summary>
/// Translates a line request into the installment domain call. An installment line is a fixed total
/// split across a counted series, so a service supplies nothing — it is always custom.
/// </summary>
internal static class InstallmentLineRequestExtensions
{
    public static RecurringInvoiceLineItem AddInstallmentLineItem(
        this RecurringInvoice recurringInvoice,
        CreateRecurringInvoiceLineItemRequest request)
    {
        // A service-based installment is rejected with a ValidationException naming ServiceId
        // before any domain call.
        if (request.ServiceId is not null)
        {
            throw new ValidationException(nameof(request.ServiceId),
                "An installment line can't be based on a service. Use a custom line.");
        }

        // InstallmentTotal and InstallmentCount are read through Value, so the caller must set
        // both. If either is null, this throws InvalidOperationException instead of a validation
        // error.
        return recurringInvoice.AddInstallmentLineItem(
            request.Description,
            Money.USD(request.InstallmentTotal!.Value),
            request.InstallmentCount!.Value,
            request.InstallmentAppendCounter,
            request.Details,
            request.CategoryId is { } categoryId ? new CategoryId(categoryId) : null,
            request.IsTaxable);
    }
}
