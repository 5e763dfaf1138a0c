/*
 * Turns a stored invoice into PDF bytes. GenerateInvoicePdfAsync loads the invoice with its line
 * items and then its customer, and hands both to Compose, which builds a QuestPDF document: a
 * header, then a content column with the billing block, the item table, the totals and any terms
 * and notes. SaveInvoicePdfAsync only writes those same bytes to a file. An unknown invoice id
 * throws, while a missing customer only leaves out the billing block.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Services.Pdf;

/// <summary>
/// Lays out an invoice as a one-column PDF: number and dates, the customer's billing block, a
/// table of line items, and the subtotal, tax, total, paid and due amounts. The service is a
/// singleton, so each call reads the invoice in its own scope.
/// </summary>
public class InvoicePdfService : IInvoicePdfService
{
    /// <summary>
    /// Repositories are never kept in fields. Each call resolves them from a new scope.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;

    public InvoicePdfService(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task<byte[]> GenerateInvoicePdfAsync(Guid invoiceId, CancellationToken cancellationToken = default)
    {
        // The scope lasts until the method returns, so the repositories stay usable through both
        // awaits and the render that follows them.
        using var scope = _scopeFactory.CreateScope();
        var invoices = scope.ServiceProvider.GetRequiredService<IInvoiceRepository>();
        var customers = scope.ServiceProvider.GetRequiredService<ICustomerRepository>();

        // The line items must be loaded with the invoice because Compose reads LineItems to build
        // the table rows.
        var invoice = await invoices.GetByIdWithLineItemsAsync(new InvoiceId(invoiceId), cancellationToken)
            ?? throw new InvalidOperationException($"Invoice {invoiceId} was not found.");
        // The customer is not checked for null. Compose accepts a null customer and drops the
        // "Bill to" block.
        var customer = await customers.GetByIdAsync(invoice.CustomerId, cancellationToken);

        // GeneratePdf renders synchronously into an in-memory byte array, so the whole document is
        // built before anything is written.
        return Compose(invoice, customer).GeneratePdf();
    }

    public async Task SaveInvoicePdfAsync(Guid invoiceId, string filePath, CancellationToken cancellationToken = default)
    {
        var bytes = await GenerateInvoicePdfAsync(invoiceId, cancellationToken);
        // File.WriteAllBytesAsync creates or overwrites the file, but the target directory must
        // already exist.
        await File.WriteAllBytesAsync(filePath, bytes, cancellationToken);
    }

    private static Document Compose(Invoice invoice, Customer? customer)
    {
        // The fixed year-month-day pattern with the invariant culture keeps dates the same
        // whatever the thread's culture is.
        static string Date(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        static string Amount(Money m) => m.Format();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                // Letter paper with a margin of 40 points on every side.
                page.Size(PageSizes.Letter);
                page.Margin(40);

                page.Header().Column(col =>
                {
                    col.Item().Text($"Invoice {invoice.InvoiceNumber}").FontSize(20).Bold();
                    col.Item().Text($"Issued {Date(invoice.IssueDate)}    Due {Date(invoice.DueDate)}");
                    // The reference line appears only when the reference has non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(invoice.CustomerReference))
                        col.Item().Text($"Reference: {invoice.CustomerReference}");
                });

                page.Content().PaddingTop(20).Column(col =>
                {
                    col.Spacing(8);
                    // The whole billing block is skipped when no customer was found. Its address
                    // and email lines are optional inside it.
                    if (customer is not null)
                    {
                        col.Item().Text("Bill to").Bold();
                        col.Item().Text(customer.Name);
                        if (customer.BillingAddress is not null)
                            col.Item().Text(customer.BillingAddress.ToMultiLine());
                        if (!string.IsNullOrWhiteSpace(customer.Email))
                            col.Item().Text(customer.Email);
                    }

                    col.Item().PaddingTop(10).Table(table =>
                    {
                        // The relative widths 4:1:2:2 split the table into ninths: description
                        // 4/9, quantity 1/9, and rate and amount 2/9 each.
                        table.ColumnsDefinition(c =>
                        {
                            c.RelativeColumn(4);
                            c.RelativeColumn(1);
                            c.RelativeColumn(2);
                            c.RelativeColumn(2);
                        });
                        table.Header(h =>
                        {
                            h.Cell().BorderBottom(1).Text("Description").Bold();
                            h.Cell().BorderBottom(1).AlignRight().Text("Qty").Bold();
                            h.Cell().BorderBottom(1).AlignRight().Text("Rate").Bold();
                            h.Cell().BorderBottom(1).AlignRight().Text("Amount").Bold();
                        });
                        // Rows are sorted by LineNumber so their order does not depend on how the
                        // repository returned them. The four cells added per item fill the four
                        // columns in order.
                        foreach (var line in invoice.LineItems.OrderBy(l => l.LineNumber))
                        {
                            table.Cell().Text(line.Description);
                            // "0.##" shows at most two decimals and drops trailing zeros, so 2
                            // prints as "2" and 2.50 as "2.5".
                            table.Cell().AlignRight().Text(line.Quantity.ToString("0.##", CultureInfo.InvariantCulture));
                            table.Cell().AlignRight().Text(Amount(line.Rate));
                            table.Cell().AlignRight().Text(Amount(line.Amount));
                        }
                    });

                    col.Item().PaddingTop(10).AlignRight().Column(totals =>
                    {
                        totals.Item().Text($"Subtotal: {Amount(invoice.Subtotal)}");
                        // The tax line needs both ApplyTax and a TaxRate value. If either is
                        // missing, no tax row is printed.
                        if (invoice.ApplyTax && invoice.TaxRate.HasValue)
                            totals.Item().Text($"Tax: {Amount(invoice.TaxAmount)}");
                        totals.Item().Text($"Total: {Amount(invoice.Total)}").Bold();
                        // The Paid row is hidden only when exactly nothing has been paid. Any
                        // non-zero amount, negative included, is shown.
                        if (invoice.AmountPaid.Amount != 0)
                            totals.Item().Text($"Paid: {Amount(invoice.AmountPaid)}");
                        totals.Item().Text($"Amount due: {Amount(invoice.AmountDue)}").Bold();
                    });

                    // Terms get a label and extra top padding. Notes follow without a label. Each
                    // appears only when it has non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(invoice.Terms))
                        col.Item().PaddingTop(10).Text($"Terms: {invoice.Terms}");
                    if (!string.IsNullOrWhiteSpace(invoice.Notes))
                        col.Item().Text(invoice.Notes);
                });
            });
        });
    }
}
