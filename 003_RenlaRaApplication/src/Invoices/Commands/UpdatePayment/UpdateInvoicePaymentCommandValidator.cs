/*
 * Declares FluentValidation rules for an update-payment command: both ids must be non-empty, the
 * amount must be above zero, the method must be a defined enum value, and the optional text fields
 * have length caps.
 */
using FluentValidation;

namespace RenlaRa.Application.Invoices.Commands.UpdatePayment;

public class UpdateInvoicePaymentCommandValidator : AbstractValidator<UpdateInvoicePaymentCommand>
{
    public UpdateInvoicePaymentCommandValidator()
    {
        RuleFor(x => x.Request.PaymentId)
            .NotEmpty().WithMessage("Payment ID is required.");

        RuleFor(x => x.Request.InvoiceId)
            .NotEmpty().WithMessage("Invoice ID is required.");

        RuleFor(x => x.Request.Amount)
            .GreaterThan(0).WithMessage("Payment amount must be positive.");

        // NotEmpty rejects default(DateTime); the cut-off is today plus 90 days, so a date 91 days
        // ahead fails while any past date passes.
        RuleFor(x => x.Request.PaymentDate)
            .NotEmpty().WithMessage("Payment date is required.")
            .LessThanOrEqualTo(DateTime.Today.AddDays(90)).WithMessage("Payment date cannot be more than 90 days in the future.");

        RuleFor(x => x.Request.Method)
            .IsInEnum().WithMessage("Invalid payment method.");

        RuleFor(x => x.Request.ReferenceNumber)
            .MaximumLength(100).WithMessage("Reference number cannot exceed 100 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.ReferenceNumber));

        RuleFor(x => x.Request.Notes)
            .MaximumLength(500).WithMessage("Notes cannot exceed 500 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Notes));
    }
}
