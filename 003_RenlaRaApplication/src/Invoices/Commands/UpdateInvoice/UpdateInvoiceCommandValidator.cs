/*
 * Checks an invoice update's id and the length or range limits on its optional fields before the
 * update is handled. Each When block skips its rule when the field is absent, so an omitted field
 * passes that rule.
 */
using FluentValidation;

namespace RenlaRa.Application.Invoices.Commands.UpdateInvoice;

public class UpdateInvoiceCommandValidator : AbstractValidator<UpdateInvoiceCommand>
{
    public UpdateInvoiceCommandValidator()
    {
        // For a Guid, NotEmpty rejects Guid.Empty.
        RuleFor(x => x.InvoiceId)
            .NotEmpty().WithMessage("Invoice ID is required.");

        // IsNullOrEmpty lets a whitespace-only number through to the length check, even though the
        // handler later ignores such a number.
        When(x => !string.IsNullOrEmpty(x.Request.InvoiceNumber), () =>
        {
            RuleFor(x => x.Request.InvoiceNumber)
                .MaximumLength(50).WithMessage("Invoice number cannot exceed 50 characters.");
        });

        When(x => x.Request.Notes is not null, () =>
        {
            RuleFor(x => x.Request.Notes)
                .MaximumLength(2000).WithMessage("Notes cannot exceed 2000 characters.");
        });

        When(x => x.Request.Terms is not null, () =>
        {
            RuleFor(x => x.Request.Terms)
                .MaximumLength(2000).WithMessage("Terms cannot exceed 2000 characters.");
        });

        // Both bounds are inclusive: 0 and 100 pass, while 100.5 fails.
        When(x => x.Request.TaxRate.HasValue, () =>
        {
            RuleFor(x => x.Request.TaxRate)
                .InclusiveBetween(0m, 100m).WithMessage("Tax rate must be between 0 and 100.");
        });

        When(x => x.Request.CustomerReference is not null, () =>
        {
            RuleFor(x => x.Request.CustomerReference)
                .MaximumLength(100).WithMessage("Customer reference cannot exceed 100 characters.");
        });
    }
}
