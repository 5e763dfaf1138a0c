/*
 * MediatR command wrapping a recurring-invoice create request; its handler returns a
 * RecurringInvoiceDto.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;

namespace RenlaRa.Application.RecurringInvoices.Commands.CreateRecurringInvoice;

public record CreateRecurringInvoiceCommand(CreateRecurringInvoiceRequest Request) : IRequest<RecurringInvoiceDto>;
