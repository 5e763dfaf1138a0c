/*
 * Lists installment lines on schedules that can still generate whose installment runs are already
 * finished, so the user can be warned. All schedules are loaded and filtered in memory to
 * non-terminal ones with installment lines whose warning is not dismissed. One batch call then
 * fetches billed installment numbers for every candidate run id, and only lines whose plan reports
 * finished are returned.
 */
using MediatR;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetFinishedInstallmentRuns;

public class GetFinishedInstallmentRunsQueryHandler : IRequestHandler<GetFinishedInstallmentRunsQuery, IReadOnlyList<FinishedInstallmentRunDto>>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IInvoiceRepository _invoiceRepository;

    public GetFinishedInstallmentRunsQueryHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IInvoiceRepository invoiceRepository)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _invoiceRepository = invoiceRepository;
    }

    public async Task<IReadOnlyList<FinishedInstallmentRunDto>> Handle(GetFinishedInstallmentRunsQuery query, CancellationToken cancellationToken)
    {
        // Loads every schedule and filters in memory rather than in the repository.
        var schedules = await _recurringInvoiceRepository.GetAllAsync(cancellationToken);

        // Only consider schedules that can still generate, with an opted-in, non-dismissed installment line.
        var candidates = schedules
            .Where(s => !s.Status.IsTerminal())
            .SelectMany(s => s.TemplateLineItems
                .Where(li => li.IsInstallment && !li.InstallmentWarningDismissed)
                .Select(li => (Schedule: s, Line: li, Plan: li.Installment!)))
            .ToList();

        // Returns early so the invoice repository is not queried with an empty run id list.
        if (candidates.Count == 0)
        {
            return Array.Empty<FinishedInstallmentRunDto>();
        }

        // Makes one batch call with all candidate run ids instead of one query per line.
        var billed = await _invoiceRepository.GetBilledInstallmentNumbersAsync(
            candidates.Select(c => c.Plan.RunId).ToList(), cancellationToken);

        return candidates
            .Where(c => c.Plan.IsFinished(billed.TryGetValue(c.Plan.RunId, out var numbers) ? numbers : Array.Empty<int>()))
            .Select(c => new FinishedInstallmentRunDto
            {
                RecurringInvoiceId = c.Schedule.Id.Value,
                ScheduleName = c.Schedule.Name,
                LineItemId = c.Line.Id.Value,
                Description = c.Line.Description,
                Total = c.Plan.Total.Amount,
                Count = c.Plan.Count
            })
            .ToList();
    }
}
