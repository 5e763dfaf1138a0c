/*
 * Turns installment actions on a recurring invoice's line items into MediatR requests, so a view
 * model can save, reload, renew, dismiss or pick drafts through one object. Each method builds one
 * command or query from the invoice id and line item data and hands back the mediator's task. The
 * only state is the injected mediator.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.Commands.DismissInstallmentWarning;
using RenlaRa.Application.RecurringInvoices.Commands.RenewInstallment;
using RenlaRa.Application.RecurringInvoices.Commands.UpdateLineItem;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Queries.GetInstallmentDraftCandidates;
using RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceById;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public class RecurringInvoiceInstallmentActions
{
    private readonly IMediator _mediator;

    public RecurringInvoiceInstallmentActions(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task SaveLineEditAsync(Guid recurringInvoiceId, RecurringInvoiceLineItemViewModel lineItem)
    {
        return _mediator.Send(new UpdateRecurringInvoiceLineItemCommand(
            recurringInvoiceId,
            lineItem.Id,
            lineItem.ToUpdateRequest()));
    }

    public async Task<IReadOnlyList<RecurringInvoiceLineItemDto>> GetLinesAsync(Guid recurringInvoiceId)
    {
        RecurringInvoiceDto? dto = await _mediator.Send(new GetRecurringInvoiceByIdQuery(recurringInvoiceId));
        // A missing invoice or a null template list both give an empty list, so callers can
        // enumerate the result without a null check.
        return dto?.TemplateLineItems ?? Array.Empty<RecurringInvoiceLineItemDto>();
    }

    public Task RenewAsync(Guid recurringInvoiceId, RecurringInvoiceLineItemViewModel lineItem)
    {
        return _mediator.Send(new RenewInstallmentCommand(
            recurringInvoiceId,
            lineItem.Id,
            lineItem.Description,
            lineItem.InstallmentTotal ?? 0,
            lineItem.InstallmentCount ?? 0,
            lineItem.InstallmentAppendCounter,
            lineItem.Details,
            lineItem.CategoryId,
            lineItem.IsTaxable));
    }

    public Task DismissAsync(Guid recurringInvoiceId, RecurringInvoiceLineItemViewModel lineItem)
    {
        return _mediator.Send(new DismissInstallmentWarningCommand(recurringInvoiceId, lineItem.Id));
    }

    public async Task<InstallmentDraftPickerViewModel?> CreateDraftPickerAsync(
        Guid recurringInvoiceId,
        Guid lineItemId,
        string title)
    {
        IReadOnlyList<InstallmentDraftCandidateDto> candidates = await _mediator.Send(
            new GetInstallmentDraftCandidatesQuery(recurringInvoiceId, lineItemId));
        // Returns null when no candidates exist, so callers must check for null before showing a
        // picker. Otherwise the picker gets the same mediator plus the candidates already fetched.
        return candidates.Count == 0
            ? null
            : new InstallmentDraftPickerViewModel(_mediator, recurringInvoiceId, lineItemId, title, candidates);
    }
}
