using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceWidgetData;

/// <summary>
/// Query to get invoice widget data for the Invoice Management dashboard.
/// </summary>
public record GetInvoiceWidgetDataQuery : IQuery<InvoiceWidgetDataDto>;
