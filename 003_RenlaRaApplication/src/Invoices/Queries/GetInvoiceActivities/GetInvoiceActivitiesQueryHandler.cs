/*
 * Answers GetInvoiceActivitiesQuery by wrapping the Guid in an InvoiceId, loading that invoice's
 * activities from the repository and projecting each into an InvoiceActivityDto, with display name
 * and icon derived from the activity type.
 */
using MediatR;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceActivities;

public class GetInvoiceActivitiesQueryHandler : IRequestHandler<GetInvoiceActivitiesQuery, IReadOnlyList<InvoiceActivityDto>>
{
    private readonly IInvoiceActivityRepository _activityRepository;

    public GetInvoiceActivitiesQueryHandler(IInvoiceActivityRepository activityRepository)
    {
        _activityRepository = activityRepository;
    }

    public async Task<IReadOnlyList<InvoiceActivityDto>> Handle(GetInvoiceActivitiesQuery query, CancellationToken cancellationToken)
    {
        var activities = await _activityRepository.GetByInvoiceIdAsync(new InvoiceId(query.InvoiceId), cancellationToken);
        // The order of the result follows the repository's order, since nothing is sorted here.
        // ToList materialises the projection, so an invoice with no activities yields an empty
        // list, not null.
        return activities
            .Select(a => new InvoiceActivityDto
            {
                Id = a.Id.Value,
                InvoiceId = a.InvoiceId.Value,
                ActivityType = a.ActivityType,
                ActivityTypeName = a.ActivityType.GetDisplayName(),
                Icon = a.ActivityType.GetIcon(),
                Description = a.Description,
                Details = a.Details,
                OccurredAt = a.OccurredAt,
            })
            .ToList();
    }
}
