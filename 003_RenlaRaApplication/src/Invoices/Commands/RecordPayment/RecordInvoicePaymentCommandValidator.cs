/*
 * Declares FluentValidation rules for the request inside RecordInvoicePaymentCommand: an invoice
 * id and a payment date are required, the amount must be positive, the method must be a defined
 * enum value, the optional reference number and notes have length caps, and a deposit account is
 * required when a transaction is to be created.
 */
using FluentValidation;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Commands.RecordPayment;

/// <summary>
/// Validator for RecordInvoicePaymentCommand.
/// </summary>
public class RecordInvoicePaymentCommandValidator : AbstractValidator<RecordInvoicePaymentCommand>
{
    public RecordInvoicePaymentCommandValidator()
    {
        RuleFor(x => x.Request.InvoiceId)
            .NotEmpty()
            .WithMessage("Invoice ID is required.");

        RuleFor(x => x.Request.Amount)
            .GreaterThan(0)
            .WithMessage("Payment amount must be positive.");

        // DateTime.Today is evaluated when this constructor runs, so the 90-day limit is fixed at
        // construction; a validator built on day D accepts dates up to D+90.
        RuleFor(x => x.Request.PaymentDate)
            .NotEmpty()
            .WithMessage("Payment date is required.")
            .LessThanOrEqualTo(DateTime.Today.AddDays(90))
            .WithMessage("Payment date cannot be more than 90 days in the future.");

        RuleFor(x => x.Request.Method)
            .IsInEnum()
            .WithMessage("Invalid payment method.");

        // The When condition skips null and empty values, so only non-empty references are checked
        // against the 100-character cap.
        RuleFor(x => x.Request.ReferenceNumber)
            .MaximumLength(100)
            .WithMessage("Reference number cannot exceed 100 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.ReferenceNumber));

        RuleFor(x => x.Request.Notes)
            .MaximumLength(500)
            .WithMessage("Notes cannot exceed 500 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Notes));

        // NotEmpty on the nullable id rejects both null and an empty Guid. Without this rule, the
        // handler would skip creating the transaction and record the payment unlinked.
        RuleFor(x => x.Request.DepositAccountId)
            .NotEmpty()
            .WithMessage("Deposit account is required when creating a transaction.")
            .When(x => x.Request.CreateTransaction);
    }
}
