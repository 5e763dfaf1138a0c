/*
 * Query carrying transaction IDs, answered with a read-only list of TransactionInvoiceLinkDto
 * results.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceLinksForTransactions;

public record GetInvoiceLinksForTransactionsQuery(
    IReadOnlyList<Guid> TransactionIds
) : IQuery<IReadOnlyList<TransactionInvoiceLinkDto>>;
