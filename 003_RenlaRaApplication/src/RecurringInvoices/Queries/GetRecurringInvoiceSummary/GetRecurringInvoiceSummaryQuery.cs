/*
 * Parameterless request for aggregate figures across all recurring invoice schedules.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceSummary;

public record GetRecurringInvoiceSummaryQuery : IRequest<RecurringInvoiceSummaryDto>;
