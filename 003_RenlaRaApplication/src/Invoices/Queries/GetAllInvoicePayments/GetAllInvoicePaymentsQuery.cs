/*
 * Carries optional filters for listing invoice payments by date range, customer, method and
 * whether linked, sorted by payment date descending unless overridden.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Invoices.Queries.GetAllInvoicePayments;

public record GetAllInvoicePaymentsQuery(
    DateTime? StartDate = null,
    DateTime? EndDate = null,
    Guid? CustomerId = null,
    PaymentMethod? Method = null,
    bool? LinkedOnly = null,
    string SortBy = "PaymentDate",
    bool SortDescending = true
) : IQuery<InvoicePaymentsResultDto>;
