/*
 * Command that carries a payment request and is answered with an InvoicePaymentDto.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Commands.RecordPayment;

public record RecordInvoicePaymentCommand(RecordInvoicePaymentRequest Request)
    : ICommand<InvoicePaymentDto>;
