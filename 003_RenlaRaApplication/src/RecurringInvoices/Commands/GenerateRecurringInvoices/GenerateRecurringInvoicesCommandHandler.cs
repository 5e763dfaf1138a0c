/*
 * Generates invoices from recurring templates that are ready on today's date, optionally limited
 * to one template. For each template it loads the customer and the installment numbers already
 * billed, then loops once per due occurrence, up to 24 times, building an invoice from the
 * template lines and, for non-manual send modes, a scheduled send. Each occurrence moves the
 * template's schedule forward, through RecordGeneration or, when no lines remain, through
 * SkipNext. A failure in one template is stored as an error string and does not stop the others,
 * and all changes are committed in one save at the end.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Commands.GenerateRecurringInvoices;

public class GenerateRecurringInvoicesCommandHandler
    : IRequestHandler<GenerateRecurringInvoicesCommand, GenerateRecurringInvoicesResult>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IScheduledInvoiceSendRepository _scheduledSendRepository;
    private readonly IUnitOfWork _unitOfWork;

    public GenerateRecurringInvoicesCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository,
        IScheduledInvoiceSendRepository scheduledSendRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
        _scheduledSendRepository = scheduledSendRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<GenerateRecurringInvoicesResult> Handle(
        GenerateRecurringInvoicesCommand command,
        CancellationToken cancellationToken)
    {
        // Uses the local server clock, so "today" follows the host's time zone.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var generatedInvoiceIds = new List<Guid>();
        var recurringInvoiceIds = new List<Guid>();
        var errors = new List<string>();
        var scheduleChanged = false; // skipped-empty occurrences still move NextGenerationDate

        var recurringInvoices = await _recurringInvoiceRepository.GetReadyToGenerateAsync(today, cancellationToken);

        // The single-template filter is applied to the ready list, so an id whose template is not
        // ready yields no work rather than forcing generation.
        if (command.RecurringInvoiceId.HasValue)
        {
            var onlyId = command.RecurringInvoiceId.Value;
            recurringInvoices = recurringInvoices
                .Where(ri => ri.Id.Value == onlyId)
                .ToList();
        }

        foreach (var recurringInvoice in recurringInvoices)
        {
            try
            {
                var customer = await _customerRepository.GetByIdAsync(recurringInvoice.CustomerId, cancellationToken);
                if (customer is null)
                {
                    // The template is neither advanced nor updated here, so it stays ready for the
                    // next run.
                    errors.Add($"Customer not found for recurring invoice '{recurringInvoice.Name}'");
                    continue;
                }

                // Loaded once per template, before the catch-up loop, so installments billed by
                // one occurrence in this run are seen by the next even though nothing is saved
                // yet.
                var billedByRun = await LoadBilledInstallmentsAsync(recurringInvoice, cancellationToken);

                var catchUpCount = 0;
                // Caps catch-up per run: a template twelve months behind on a monthly schedule
                // generates all twelve, while one further behind than 24 occurrences finishes
                // catching up on later runs. Skipped occurrences count toward the cap too.
                const int maxCatchUpIterations = 24;

                while (recurringInvoice.ShouldGenerateOn(today) && catchUpCount < maxCatchUpIterations)
                {
                    catchUpCount++;

                    var invoiceNumber = await _invoiceRepository.GetNextInvoiceNumberAsync("INV-", cancellationToken);

                    // Dates come from the occurrence being generated, not from today, so caught-up
                    // invoices keep their own dates; with PaymentTermsDays of 30 the due date is
                    // 30 days after that occurrence at midnight.
                    var scheduledDate = recurringInvoice.NextGenerationDate;
                    var invoiceDate = scheduledDate.ToDateTime(TimeOnly.MinValue);
                    var dueDate = invoiceDate.AddDays(recurringInvoice.PaymentTermsDays);

                    var invoice = Invoice.Create(
                        customer.Id,
                        invoiceNumber,
                        invoiceDate,
                        dueDate);

                    invoice.UpdateNotes(recurringInvoice.Notes);
                    invoice.UpdateTerms(recurringInvoice.Terms);

                    // Tax is only configured when the template asks for it; otherwise the invoice
                    // keeps whatever default Invoice.Create gives it.
                    if (recurringInvoice.ApplyTax)
                    {
                        invoice.ConfigureTax(true, recurringInvoice.TaxRate);
                    }

                    CopyTemplateLines(recurringInvoice, invoice, billedByRun);

                    if (invoice.LineItems.Count == 0)
                    {
                        // All installments billed — skip this occurrence, don't create an empty invoice.
                        recurringInvoice.SkipNext();
                        scheduleChanged = true;
                        continue;
                    }

                    ScheduledInvoiceSend? scheduledSend = null;
                    if (recurringInvoice.SendMode != InvoiceSendMode.Manual)
                    {
                        // The invoice is still created and saved, just without a scheduled send,
                        // and the problem is reported through the error list.
                        if (string.IsNullOrWhiteSpace(customer.Email))
                        {
                            errors.Add($"'{recurringInvoice.Name}' is set to send automatically but " +
                                       $"customer '{customer.Name}' has no email address. " +
                                       $"Invoice {invoiceNumber} was created as a draft.");
                        }
                        else
                        {
                            // The send date is derived from the occurrence's scheduled date rather
                            // than today.
                            var sendDate = recurringInvoice.CalculateSendDate(scheduledDate);

                            scheduledSend = ScheduledInvoiceSend.Create(
                                invoice.Id,
                                recurringInvoice.Id,
                                customer.Email,
                                sendDate,
                                recurringInvoice.CcEmail,
                                recurringInvoice.BccEmail);
                        }
                    }

                    // This is recorded before the invoice and its send are queued. It advances the
                    // schedule so the loop condition is re-evaluated for the next period.
                    recurringInvoice.RecordGeneration(invoice.Id, invoiceNumber, today);

                    await _invoiceRepository.AddAsync(invoice, cancellationToken);
                    if (scheduledSend is not null)
                    {
                        await _scheduledSendRepository.AddAsync(scheduledSend, cancellationToken);
                    }

                    generatedInvoiceIds.Add(invoice.Id.Value);
                    // Each template id is listed once, however many occurrences it produced in
                    // this run.
                    if (!recurringInvoiceIds.Contains(recurringInvoice.Id.Value))
                    {
                        recurringInvoiceIds.Add(recurringInvoice.Id.Value);
                    }
                }

                // Runs after the loop so every schedule move from this template, generated or
                // skipped, is persisted.
                await _recurringInvoiceRepository.UpdateAsync(recurringInvoice, cancellationToken);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, and UpdateAsync for this template is not
                // reached.
                errors.Add($"Error generating invoice for '{recurringInvoice.Name}': {ex.Message}");
            }
        }

        // scheduleChanged covers runs where every due occurrence was skipped, which would
        // otherwise leave the moved schedule unsaved.
        if (generatedInvoiceIds.Count > 0 || scheduleChanged)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return new GenerateRecurringInvoicesResult
        {
            InvoicesGenerated = generatedInvoiceIds.Count,
            GeneratedInvoiceIds = generatedInvoiceIds,
            RecurringInvoiceIds = recurringInvoiceIds,
            ErrorCount = errors.Count,
            Errors = errors
        };
    }

    /// <summary>
    /// Returns, for each installment run on the template, the set of installment numbers already
    /// billed on invoices.
    /// </summary>
    private async Task<Dictionary<Guid, HashSet<int>>> LoadBilledInstallmentsAsync(
        RecurringInvoice recurringInvoice,
        CancellationToken cancellationToken)
    {
        // The null-forgiving access relies on IsInstallment implying a non-null Installment.
        var runIds = recurringInvoice.TemplateLineItems
            .Where(li => li.IsInstallment)
            .Select(li => li.Installment!.RunId)
            .ToList();

        if (runIds.Count == 0)
        {
            // An empty dictionary is enough when the template has no installment lines, because
            // CopyTemplateLines never indexes it for non-installment lines.
            return [];
        }

        var billed = await _invoiceRepository.GetBilledInstallmentNumbersAsync(runIds, cancellationToken);

        // Every collected run id gets a set, empty when nothing is billed yet, so the indexer in
        // CopyTemplateLines finds its key; run ids must be distinct, since ToDictionary throws on
        // a repeated key.
        return runIds.ToDictionary(
            id => id,
            id => billed.TryGetValue(id, out var numbers) ? numbers.ToHashSet() : new HashSet<int>());
    }

    /// <summary>
    /// Copies the template's lines onto an invoice, expanding installment lines to the
    /// amount owed as of the occurrence's invoice date and recording what got billed so
    /// the next occurrence doesn't repeat it.
    /// </summary>
    private static void CopyTemplateLines(
        RecurringInvoice recurringInvoice,
        Invoice invoice,
        Dictionary<Guid, HashSet<int>> billedByRun)
    {
        foreach (var lineItem in recurringInvoice.TemplateLineItems)
        {
            var installment = lineItem.Installment;
            if (installment is null)
            {
                // Plain lines are copied as-is, with the rate rebuilt as USD money from the
                // template amount.
                invoice.AddLineItem(
                    lineItem.Description,
                    lineItem.Quantity,
                    Money.USD(lineItem.Rate.Amount),
                    lineItem.UnitLabel,
                    lineItem.Details,
                    lineItem.CategoryId,
                    lineItem.IsTaxable);
                continue;
            }

            // Passing the run's shared set lets TryBill skip installments already billed and add
            // the ones billed now.
            var billed = InstallmentBilling.TryBill(invoice, lineItem, billedByRun[installment.RunId]);

            // An occurrence where nothing is scheduled doesn't warrant a warning the
            // next time something actually is billed.
            if (billed.HasValue)
            {
                // Passing false clears any earlier dismissal, so a later under-billing warning on
                // this line shows again.
                recurringInvoice.SetInstallmentWarningDismissed(lineItem.Id, false);
            }
        }
    }
}
