using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Invoices.Queries.GetNextInvoiceNumber;

/// <summary>
/// Query to get the next available invoice number.
/// </summary>
public record GetNextInvoiceNumberQuery(string Prefix = "INV-") : IQuery<string>;
