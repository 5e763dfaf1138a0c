namespace RenlaRa.Application.RecurringInvoices.Queries.GetInstallmentDraftCandidates;

using MediatR;

/// <summary>
/// Lists the drafts that are eligible to be instalments of the recurring-invoice instalment
/// plan identified by a line item: same customer, and not already carrying an instalment of
/// that plan's run. A finished plan has no candidates.
/// </summary>
public record GetInstallmentDraftCandidatesQuery(
    Guid RecurringInvoiceId,
    Guid LineItemId) : IRequest<IReadOnlyList<InstallmentDraftCandidateDto>>;
