/*
 * Checks a create-invoice command before the handler runs, covering the header fields and every
 * line item. Optional text fields are length-checked only when present. The due date must not fall
 * before the issue date, and each line needs a description, a positive quantity and a non-negative
 * rate.
 */
using FluentValidation;

namespace RenlaRa.Application.Invoices.Commands.CreateInvoice;

public class CreateInvoiceCommandValidator : AbstractValidator<CreateInvoiceCommand>
{
    public CreateInvoiceCommandValidator()
    {
        RuleFor(x => x.Request.CustomerId)
            .NotEmpty()
            .WithMessage("Customer is required.");

        // An absent invoice number is allowed, since the handler then generates one.
        When(x => !string.IsNullOrEmpty(x.Request.InvoiceNumber), () =>
        {
            RuleFor(x => x.Request.InvoiceNumber)
                .MaximumLength(50)
                .WithMessage("Invoice number cannot exceed 50 characters.");
        });

        // The prefix has no When guard and is length-checked whenever it is set.
        RuleFor(x => x.Request.InvoiceNumberPrefix)
            .MaximumLength(20)
            .WithMessage("Invoice number prefix cannot exceed 20 characters.");

        RuleFor(x => x.Request.IssueDate)
            .NotEmpty()
            .WithMessage("Issue date is required.");

        // A missing due date skips this check because the handler derives one from payment terms.
        When(x => x.Request.DueDate.HasValue, () =>
        {
            RuleFor(x => x.Request.DueDate)
                .GreaterThanOrEqualTo(x => x.Request.IssueDate)
                .WithMessage("Due date must be on or after issue date.");
        });

        When(x => !string.IsNullOrEmpty(x.Request.Notes), () =>
        {
            RuleFor(x => x.Request.Notes)
                .MaximumLength(2000)
                .WithMessage("Notes cannot exceed 2000 characters.");
        });

        When(x => !string.IsNullOrEmpty(x.Request.Terms), () =>
        {
            RuleFor(x => x.Request.Terms)
                .MaximumLength(2000)
                .WithMessage("Terms cannot exceed 2000 characters.");
        });

        // Both ends are inclusive: a rate of 100 passes, 100.01 fails.
        When(x => x.Request.TaxRate.HasValue, () =>
        {
            RuleFor(x => x.Request.TaxRate)
                .InclusiveBetween(0, 100)
                .WithMessage("Tax rate must be between 0 and 100.");
        });

        When(x => !string.IsNullOrEmpty(x.Request.CustomerReference), () =>
        {
            RuleFor(x => x.Request.CustomerReference)
                .MaximumLength(100)
                .WithMessage("Customer reference cannot exceed 100 characters.");
        });

        // Each line item is validated on its own, and errors are reported per item.
        RuleForEach(x => x.Request.LineItems)
            .ChildRules(li =>
            {
                // A description is required on every line, including lines that reference a
                // service.
                li.RuleFor(x => x.Description)
                    .NotEmpty()
                    .WithMessage("Line item description is required.")
                    .MaximumLength(500)
                    .WithMessage("Line item description cannot exceed 500 characters.");

                li.When(x => !string.IsNullOrEmpty(x.Details), () =>
                {
                    li.RuleFor(x => x.Details)
                        .MaximumLength(2000)
                        .WithMessage("Line item details cannot exceed 2000 characters.");
                });

                li.RuleFor(x => x.Quantity)
                    .GreaterThan(0)
                    .WithMessage("Quantity must be positive.");

                // Zero is allowed; for service lines the handler treats a rate of 0 as no price
                // override.
                li.RuleFor(x => x.Rate)
                    .GreaterThanOrEqualTo(0)
                    .WithMessage("Rate cannot be negative.");

                li.When(x => !string.IsNullOrEmpty(x.UnitLabel), () =>
                {
                    li.RuleFor(x => x.UnitLabel)
                        .MaximumLength(50)
                        .WithMessage("Unit label cannot exceed 50 characters.");
                });
            });
    }
}
