/*
 * Checks invoice totals, customer balances and statements through MediatR. The first test wires
 * the Application over in-memory invoice, customer and service repositories with a counting unit
 * of work. The others use a SQLite company file, so their queries run against stored invoices.
 * Each test creates a customer, then invoices for that customer, then reads the result back
 * through a query.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Customers.Commands.CreateCustomer;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomers;
using RenlaRa.Application.Customers.Queries.GetCustomerSummary;
using RenlaRa.Application.Invoices.Commands.CreateInvoice;
using RenlaRa.Application.Invoices.Commands.MarkSent;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Queries.GetInvoiceById;
using RenlaRa.Application.Invoices.Queries.GetInvoiceStatements;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Services;
using Xunit;

namespace RenlaRa.Tests.Application.Business;

public class InvoiceTotalTests
{
    [Fact]
    public async Task Invoice_total_adds_tax_on_taxable_lines_only()
    {
        var services = new ServiceCollection().AddLogging().AddApplication();
        var (invoices, invoiceStore) = InMemoryStore.Create<IInvoiceRepository>();
        // No invoice number is ever reported as taken, so INV-1001 can be created.
        invoiceStore.Answers["InvoiceNumberExistsAsync"] = _ => false;
        services.AddSingleton(invoices);
        // Only the repository is kept, because these stores need no scripted answers.
        services.AddSingleton(InMemoryStore.Create<ICustomerRepository>().Repository);
        services.AddSingleton(InMemoryStore.Create<IServiceRepository>().Repository);
        services.AddSingleton<IUnitOfWork, CountingUnitOfWork>();
        using var provider = services.BuildServiceProvider();
        var mediator = provider.GetRequiredService<IMediator>();

        var customerId = await mediator.Send(new CreateCustomerCommand(new CreateCustomerRequest { Name = "Acme Co" }));
        // Tax applies at 8.25% to lines left taxable; Travel opts out with IsTaxable false.
        var invoiceId = await mediator.Send(new CreateInvoiceCommand(new CreateInvoiceRequest
        {
            CustomerId = customerId,
            InvoiceNumber = "INV-1001",
            ApplyTax = true,
            TaxRate = 8.25m,
            LineItems =
            [
                new CreateInvoiceLineItemRequest { Description = "Consulting", Quantity = 2, Rate = 99.99m },
                new CreateInvoiceLineItemRequest { Description = "Travel", Quantity = 1, Rate = 50m, IsTaxable = false }
            ]
        }));
        var invoice = await mediator.Send(new GetInvoiceByIdQuery(invoiceId));

        // 8.25% of the taxable 199.98 is 16.49835, rounded to 16.50; the untaxed 50 is added as is.
        Assert.Equal(249.98m, invoice.Subtotal);
        Assert.Equal(16.50m, invoice.TaxAmount);
        Assert.Equal(266.48m, invoice.Total);
        // The invoice request carries only the customer Id, so the name must come from the
        // customer created above.
        Assert.Equal("Acme Co", invoice.CustomerName);
    }

    [Fact]
    public async Task Customer_balance_and_outstanding_receivables_come_from_the_sent_invoices()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var customerId = await mediator.Send(new CreateCustomerCommand(new CreateCustomerRequest { Name = "Acme Co" }));
        // Two units at 150 make a 300 invoice, which is then marked sent.
        var sent = await mediator.Send(new CreateInvoiceCommand(new CreateInvoiceRequest
        {
            CustomerId = customerId,
            IssueDate = new DateTime(2026, 3, 2),
            LineItems = [new CreateInvoiceLineItemRequest { Description = "Consulting", Quantity = 2, Rate = 150m }]
        }));
        await mediator.Send(new MarkInvoiceSentCommand(sent));
        // The second invoice, of 80, is left as a draft.
        await mediator.Send(new CreateInvoiceCommand(new CreateInvoiceRequest
        {
            CustomerId = customerId,
            IssueDate = new DateTime(2026, 3, 9),
            LineItems = [new CreateInvoiceLineItemRequest { Description = "Design", Rate = 80m }]
        }));

        var summary = await mediator.Send(new GetCustomerSummaryQuery());
        var customer = Assert.Single(await mediator.Send(new GetCustomersQuery()));

        // The draft is not owed yet, but it is the newest invoice.
        Assert.Equal(300m, summary.TotalOutstandingAR);
        Assert.Equal(300m, customer.OutstandingBalance);
        // LastInvoiceDate is a DateOnly, while the request's IssueDate is a DateTime.
        Assert.Equal(new DateOnly(2026, 3, 9), customer.LastInvoiceDate);
    }

    [Fact]
    public async Task A_statement_from_a_start_date_leaves_out_earlier_invoices()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var customerId = await mediator.Send(new CreateCustomerCommand(new CreateCustomerRequest { Name = "Acme Co" }));
        await mediator.Send(new CreateInvoiceCommand(new CreateInvoiceRequest
        {
            CustomerId = customerId,
            IssueDate = new DateTime(2026, 3, 2),
            LineItems = [new CreateInvoiceLineItemRequest { Description = "Consulting", Quantity = 2, Rate = 150m }]
        }));
        await mediator.Send(new CreateInvoiceCommand(new CreateInvoiceRequest
        {
            CustomerId = customerId,
            IssueDate = new DateTime(2026, 3, 9),
            LineItems = [new CreateInvoiceLineItemRequest { Description = "Design", Rate = 80m }]
        }));

        // March 5 falls between the two issue dates, so only the March 9 invoice of 80 is in
        // range; neither invoice is marked sent here.
        var statement = await mediator.Send(new GetInvoiceStatementsQuery(StartDate: new DateTime(2026, 3, 5)));

        Assert.Equal(80m, statement.TotalInvoiced);
        Assert.Single(statement.Rows);
    }
}
