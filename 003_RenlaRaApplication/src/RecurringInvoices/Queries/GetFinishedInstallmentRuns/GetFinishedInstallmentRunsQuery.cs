namespace RenlaRa.Application.RecurringInvoices.Queries.GetFinishedInstallmentRuns;

using MediatR;

/// <summary>
/// Lists the finished instalment plans that the management area's finished-run sections may show.
/// </summary>
public record GetFinishedInstallmentRunsQuery() : IRequest<IReadOnlyList<FinishedInstallmentRunDto>>;
