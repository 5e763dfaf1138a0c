/*
 * Carries the fields for changing one line item on an invoice; handling it yields a bool.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Commands.UpdateLineItem;

public record UpdateLineItemCommand(
    Guid InvoiceId,
    Guid LineItemId,
    string Description,
    decimal Quantity,
    decimal Rate,
    string? UnitLabel,
    string? Details,
    bool IsTaxable) : ICommand<bool>;
