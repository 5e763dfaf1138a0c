/*
 * Defines the input for editing an existing invoice payment: a request holding every editable
 * field, wrapped in a command whose result is the updated payment as a DTO.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Invoices.Commands.UpdatePayment;

public record UpdateInvoicePaymentRequest
{
    public Guid PaymentId { get; init; }
    public Guid InvoiceId { get; init; }
    public decimal Amount { get; init; }
    public DateTime PaymentDate { get; init; }
    public PaymentMethod Method { get; init; }
    public string? ReferenceNumber { get; init; }
    /// <summary>
    /// Optional; when set, the handler must find that transaction or the update fails.
    /// </summary>
    public Guid? LinkedTransactionId { get; init; }
    public string? Notes { get; init; }
}

public record UpdateInvoicePaymentCommand(UpdateInvoicePaymentRequest Request) 
    : ICommand<InvoicePaymentDto>;
