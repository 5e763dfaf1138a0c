/*
 * Answers a MediatR query for one invoice's payments: the handler wraps the raw Guid in an
 * InvoiceId, loads that invoice's payments through the payment repository and projects each one
 * into an InvoicePaymentDto.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoicePayments;

public record GetInvoicePaymentsQuery(Guid InvoiceId) : IQuery<IReadOnlyList<InvoicePaymentDto>>;

public class GetInvoicePaymentsQueryHandler : IRequestHandler<GetInvoicePaymentsQuery, IReadOnlyList<InvoicePaymentDto>>
{
    private readonly IInvoicePaymentRepository _paymentRepository;

    public GetInvoicePaymentsQueryHandler(IInvoicePaymentRepository paymentRepository)
    {
        _paymentRepository = paymentRepository;
    }

    public async Task<IReadOnlyList<InvoicePaymentDto>> Handle(GetInvoicePaymentsQuery query, CancellationToken cancellationToken)
    {
        var payments = await _paymentRepository.GetByInvoiceIdAsync(new InvoiceId(query.InvoiceId), cancellationToken);

        // No sorting happens here, so the list keeps the repository's order. Amount is unwrapped
        // from its money value, and LinkedTransactionId stays null when a payment has no linked
        // transaction.
        return payments.Select(p => new InvoicePaymentDto
        {
            Id = p.Id.Value,
            InvoiceId = p.InvoiceId.Value,
            PaymentDate = p.PaymentDate,
            Amount = p.Amount.Amount,
            Method = p.Method,
            MethodDisplayName = p.Method.GetDisplayName(),
            ReferenceNumber = p.ReferenceNumber,
            LinkedTransactionId = p.LinkedTransactionId?.Value,
            Notes = p.Notes,
            RecordedAt = p.RecordedAt
        }).ToList();
    }
}
