/*
 * Finds draft invoices that could become instalments of one line item's plan on a recurring
 * invoice. It loads the recurring invoice and the line item's plan, then gets the instalment
 * numbers already billed for the plan's run. If the plan is finished it returns nothing; otherwise
 * it filters all drafts to the same customer and to drafts without that run.
 */
namespace RenlaRa.Application.RecurringInvoices.Queries.GetInstallmentDraftCandidates;

using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Domain.Invoicing;

/// <summary>
/// Resolves the candidate list by composing two domain predicates: the plan's own completion
/// rule (<c>InstallmentPlan.IsFinished</c>) and the draft's own run rule
/// (<c>Invoice.HasInstallmentRun</c>).
/// </summary>
public class GetInstallmentDraftCandidatesQueryHandler : IRequestHandler<GetInstallmentDraftCandidatesQuery, IReadOnlyList<InstallmentDraftCandidateDto>>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IInvoiceRepository _invoiceRepository;

    public GetInstallmentDraftCandidatesQueryHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IInvoiceRepository invoiceRepository)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _invoiceRepository = invoiceRepository;
    }

    public async Task<IReadOnlyList<InstallmentDraftCandidateDto>> Handle(GetInstallmentDraftCandidatesQuery query, CancellationToken cancellationToken)
    {
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdAsync(new RecurringInvoiceId(query.RecurringInvoiceId), cancellationToken)
            ?? throw new NotFoundException(nameof(RecurringInvoice), query.RecurringInvoiceId);

        var lineItemId = new RecurringInvoiceLineItemId(query.LineItemId);
        // An unknown line item id and a line item without a plan both end here as null, so both
        // give an empty list rather than an error.
        var plan = recurringInvoice.TemplateLineItems.FirstOrDefault(li => li.Id == lineItemId)?.Installment;
        if (plan is null)
        {
            return Array.Empty<InstallmentDraftCandidateDto>();
        }

        var runs = await _invoiceRepository.GetBilledInstallmentNumbersAsync(new[] { plan.RunId }, cancellationToken);
        // If the result has no entry for this run, the plan is judged as having no billed
        // instalments.
        var billed = runs.TryGetValue(plan.RunId, out var numbers) ? numbers : Array.Empty<int>();

        if (plan.IsFinished(billed))
        {
            return Array.Empty<InstallmentDraftCandidateDto>();
        }

        var drafts = await _invoiceRepository.GetDraftsAsync(cancellationToken);
        return drafts
            .Where(i => i.CustomerId == recurringInvoice.CustomerId && !i.HasInstallmentRun(plan.RunId))
            .OrderBy(i => i.IssueDate)
            .ThenBy(i => i.InvoiceNumber)
            .Select(i => new InstallmentDraftCandidateDto
            {
                InvoiceId = i.Id.Value,
                InvoiceNumber = i.InvoiceNumber,
                IssueDate = i.IssueDate,
                Total = i.Total.Amount
            })
            .ToList();
    }
}
