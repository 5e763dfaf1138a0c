/*
 * Handles the by-id query: it wraps the Guid as a bill reminder id and loads that bill together
 * with its payments.
 */
using MediatR;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Billing.Mappings;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Queries.GetBillReminderById;

public class GetBillReminderByIdQueryHandler : IRequestHandler<GetBillReminderByIdQuery, BillReminderDto?>
{
    private readonly IBillReminderRepository _repository;

    public GetBillReminderByIdQueryHandler(IBillReminderRepository repository)
    {
        _repository = repository;
    }

    public async Task<BillReminderDto?> Handle(GetBillReminderByIdQuery query, CancellationToken cancellationToken)
    {
        var id = new BillReminderId(query.Id);
        var bill = await _repository.GetByIdWithPaymentsAsync(id, cancellationToken);

        // A bill that isn't found gives null; a found bill's loaded payments fill the DTO's
        // payment list and statistics.
        return bill?.ToDto();
    }
}
