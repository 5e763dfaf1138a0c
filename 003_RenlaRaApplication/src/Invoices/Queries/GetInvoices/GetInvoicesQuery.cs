/*
 * Filters for listing invoices; every filter is optional, so a default instance asks for all
 * invoices.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoices;

public record GetInvoicesQuery(
    Guid? CustomerId = null,
    InvoiceStatus? Status = null,
    DateTime? StartDate = null,
    DateTime? EndDate = null,
    string? SearchTerm = null,
    bool IncludeOverdueOnly = false) : IQuery<IReadOnlyList<InvoiceListItemDto>>;
