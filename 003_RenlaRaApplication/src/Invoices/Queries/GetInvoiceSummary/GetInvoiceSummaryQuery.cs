/*
 * Parameterless request for an invoice summary, answered with an InvoiceSummaryDto.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceSummary;

public record GetInvoiceSummaryQuery : IQuery<InvoiceSummaryDto>;
