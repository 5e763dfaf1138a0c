/*
 * Query for a payments report between a start and end date, optionally narrowed to one customer
 * and one payment method.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoicePaymentsReport;

public record GetInvoicePaymentsReportQuery(
    DateTime StartDate,
    DateTime EndDate,
    Guid? CustomerId = null,
    PaymentMethod? Method = null
) : IQuery<InvoicePaymentsReportDto>;
