/*
 * Enforces bounds on the update request's optional fields before the handler runs. Each rule
 * passes when its field is absent, so only supplied values are checked, and only the ID is
 * required.
 */
using FluentValidation;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateRecurringInvoice;

public class UpdateRecurringInvoiceCommandValidator : AbstractValidator<UpdateRecurringInvoiceCommand>
{
    public UpdateRecurringInvoiceCommandValidator()
    {
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Recurring invoice ID is required.");

        // A whitespace-only name passes here, but the handler skips it.
        RuleFor(x => x.Request.Name)
            .MaximumLength(200).WithMessage("Name cannot exceed 200 characters.")
            .When(x => x.Request.Name != null);

        RuleFor(x => x.Request.Interval)
            .GreaterThan(0).WithMessage("Interval must be positive.")
            .When(x => x.Request.Interval.HasValue);

        RuleFor(x => x.Request.PaymentTermsDays)
            .GreaterThan(0).WithMessage("Payment terms must be positive.")
            .When(x => x.Request.PaymentTermsDays.HasValue);

        RuleFor(x => x.Request.DaysBeforeDue)
            .GreaterThanOrEqualTo(0).WithMessage("Days before due cannot be negative.")
            .When(x => x.Request.DaysBeforeDue.HasValue);

        // -1 is accepted as the last day of the month, so 0, 32 and -2 fail while 1, 31 and -1
        // pass. Week ordinals follow the same pattern with 1 to 5 or -1.
        RuleFor(x => x.Request.DayOfMonth)
            .Must(x => !x.HasValue || (x >= 1 && x <= 31) || x == -1)
            .WithMessage("Day of month must be 1-31 or -1 for last day.");

        RuleFor(x => x.Request.WeekOrdinal)
            .Must(x => !x.HasValue || (x >= 1 && x <= 5) || x == -1)
            .WithMessage("Week ordinal must be 1-5 or -1 for last.");

        // Both ends are inclusive, so a rate of 0 or 100 is valid.
        RuleFor(x => x.Request.TaxRate)
            .Must(x => !x.HasValue || (x >= 0 && x <= 100))
            .WithMessage("Tax rate must be between 0 and 100.");

        RuleFor(x => x.Request.EndAfterOccurrences)
            .Must(x => !x.HasValue || x > 0)
            .WithMessage("End after occurrences must be positive.");

        RuleFor(x => x.Request.Notes)
            .MaximumLength(2000).WithMessage("Notes cannot exceed 2000 characters.")
            .When(x => x.Request.Notes != null);

        RuleFor(x => x.Request.Terms)
            .MaximumLength(2000).WithMessage("Terms cannot exceed 2000 characters.")
            .When(x => x.Request.Terms != null);
    }
}
