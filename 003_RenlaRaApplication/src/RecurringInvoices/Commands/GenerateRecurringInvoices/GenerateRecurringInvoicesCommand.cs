/*
 * A MediatR request that may carry one recurring invoice identifier, and the result record holding
 * generated counts, ids and error messages.
 */
using MediatR;

namespace RenlaRa.Application.RecurringInvoices.Commands.GenerateRecurringInvoices;

public record GenerateRecurringInvoicesCommand(Guid? RecurringInvoiceId = null)
    : IRequest<GenerateRecurringInvoicesResult>;

public record GenerateRecurringInvoicesResult
{
    public int InvoicesGenerated { get; init; }
    /// <summary>
    /// Lists default to empty arrays, so they are never null when left unset.
    /// </summary>
    public IReadOnlyList<Guid> GeneratedInvoiceIds { get; init; } = Array.Empty<Guid>();
    public IReadOnlyList<Guid> RecurringInvoiceIds { get; init; } = Array.Empty<Guid>();
    public int ErrorCount { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
}
