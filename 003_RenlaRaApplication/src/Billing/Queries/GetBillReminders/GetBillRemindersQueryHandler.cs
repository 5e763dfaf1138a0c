/*
 * Serves a reminder-list request by picking one repository query from the request flags, then
 * mapping every loaded reminder to a DTO with ToDto.
 */
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Billing.Mappings;
using RenlaRa.Domain.Billing;
using MediatR;

namespace RenlaRa.Application.Billing.Queries.GetBillReminders;

public class GetBillRemindersQueryHandler
    : IRequestHandler<GetBillRemindersQuery, IReadOnlyList<BillReminderDto>>
{
    private readonly IBillReminderRepository _repository;

    public GetBillRemindersQueryHandler(IBillReminderRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<BillReminderDto>> Handle(
        GetBillRemindersQuery query, CancellationToken cancellationToken)
    {
        IReadOnlyList<BillReminder> reminders;

        // Flags are tested in order: BusinessOnly wins over PersonalOnly, and either one bypasses
        // IncludeInactive entirely; a null flag counts as false because only true matches.
        if (query.BusinessOnly == true)
        {
            reminders = await _repository.GetBusinessBillsAsync(cancellationToken);
        }
        else if (query.PersonalOnly == true)
        {
            reminders = await _repository.GetPersonalBillsAsync(cancellationToken);
        }
        else if (query.IncludeInactive)
        {
            reminders = await _repository.GetAllAsync(cancellationToken);
        }
        else
        {
            reminders = await _repository.GetActiveAsync(cancellationToken);
        }

        // ToList materialises the mapping, so the caller receives a concrete list.
        return reminders.Select(b => b.ToDto()).ToList();
    }
}
