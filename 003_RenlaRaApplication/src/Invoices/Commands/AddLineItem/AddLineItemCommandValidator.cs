/*
 * Checks AddLineItemCommand before the handler runs. It requires an invoice id, a description of 1
 * to 500 characters, a positive quantity and a rate that is not negative. Details and unit label
 * get a length check only when present.
 */
using FluentValidation;

namespace RenlaRa.Application.Invoices.Commands.AddLineItem;

public class AddLineItemCommandValidator : AbstractValidator<AddLineItemCommand>
{
    public AddLineItemCommandValidator()
    {
        RuleFor(x => x.InvoiceId)
            .NotEmpty().WithMessage("Invoice ID is required.");

        RuleFor(x => x.Request.Description)
            .NotEmpty().WithMessage("Line item description is required.")
            .MaximumLength(500).WithMessage("Line item description cannot exceed 500 characters.");

        // Null or empty details skip the length check and pass as absent.
        RuleFor(x => x.Request.Details)
            .MaximumLength(2000).WithMessage("Line item details cannot exceed 2000 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Details));

        RuleFor(x => x.Request.Quantity)
            .GreaterThan(0).WithMessage("Quantity must be positive.");

        // Zero passes here. The handler then sends no rate override on the service path and a zero
        // USD rate on the custom path.
        RuleFor(x => x.Request.Rate)
            .GreaterThanOrEqualTo(0).WithMessage("Rate cannot be negative.");

        RuleFor(x => x.Request.UnitLabel)
            .MaximumLength(50).WithMessage("Unit label cannot exceed 50 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.UnitLabel));
    }
}
