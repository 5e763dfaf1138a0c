/*
 * Builds the upcoming-bills summary by asking the repository for reminders within the requested
 * day window and handing them, with today's date, to the ToUpcomingSummary mapping.
 */
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Billing.Mappings;
using RenlaRa.Domain.Billing;
using MediatR;

namespace RenlaRa.Application.Billing.Queries.GetUpcomingBills;

public class GetUpcomingBillsQueryHandler
    : IRequestHandler<GetUpcomingBillsQuery, UpcomingBillsSummaryDto>
{
    private readonly IBillReminderRepository _repository;

    public GetUpcomingBillsQueryHandler(IBillReminderRepository repository)
    {
        _repository = repository;
    }

    public async Task<UpcomingBillsSummaryDto> Handle(
        GetUpcomingBillsQuery query, CancellationToken cancellationToken)
    {
        // Today comes from the local system clock and is passed to the summary mapping.
        var today   = DateOnly.FromDateTime(DateTime.Today);
        var reminders = await _repository.GetUpcomingAsync(query.Days, cancellationToken);
        return reminders.ToUpcomingSummary(today);
    }
}
