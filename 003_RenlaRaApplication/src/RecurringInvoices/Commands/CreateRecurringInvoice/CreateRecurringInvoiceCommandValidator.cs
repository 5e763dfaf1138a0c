/*
 * Checks a create-recurring-invoice command by validating the fields of its nested request, with
 * each rule reporting its own message. The constructor registers every rule once, and each rule
 * checks a single property. Optional schedule and tax fields pass when null. Each line item is
 * then checked on its own through child rules.
 */
using FluentValidation;
using RenlaRa.Application.RecurringInvoices.DTOs;

namespace RenlaRa.Application.RecurringInvoices.Commands.CreateRecurringInvoice;

/// <summary>
/// Validator for <see cref="CreateRecurringInvoiceCommand"/>.
/// </summary>
public class CreateRecurringInvoiceCommandValidator : AbstractValidator<CreateRecurringInvoiceCommand>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CreateRecurringInvoiceCommandValidator"/> class.
    /// </summary>
    public CreateRecurringInvoiceCommandValidator()
    {
        this.RuleFor(x => x.Request.CustomerId)
            .NotEmpty()
            .WithMessage("Customer ID is required.");

        this.RuleFor(x => x.Request.Name)
            .NotEmpty()
            .WithMessage("Name is required.")
            .MaximumLength(200)
            .WithMessage("Name cannot exceed 200 characters.");

        this.RuleFor(x => x.Request.Interval)
            .GreaterThan(0)
            .WithMessage("Interval must be positive.");

        this.RuleFor(x => x.Request.PaymentTermsDays)
            .GreaterThan(0)
            .WithMessage("Payment terms must be positive.");

        this.RuleFor(x => x.Request.DaysBeforeDue)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Days before due cannot be negative.");

        // A null day passes, meaning none is set. Values 1 to 31 and -1 (last day) pass, while 0
        // or 32 fail. A 31 passes here whatever the month's length.
        this.RuleFor(x => x.Request.DayOfMonth)
            .Must(x => !x.HasValue || (x >= 1 && x <= 31) || x == -1)
            .WithMessage("Day of month must be 1-31 or -1 for last day.");

        // The same pattern as the day rule: null passes, 1 to 5 and -1 pass, and 0 or 6 fail.
        this.RuleFor(x => x.Request.WeekOrdinal)
            .Must(x => !x.HasValue || (x >= 1 && x <= 5) || x == -1)
            .WithMessage("Week ordinal must be 1-5 or -1 for last.");

        // Both bounds are inclusive, so 0 and 100 pass and 100.5 fails.
        this.RuleFor(x => x.Request.TaxRate)
            .Must(x => !x.HasValue || (x >= 0 && x <= 100))
            .WithMessage("Tax rate must be between 0 and 100.");

        // The two-argument Must gives access to the whole command, so the end date is compared
        // with StartDate from the same request. Equal dates pass.
        this.RuleFor(x => x.Request.EndDate)
            .Must((cmd, endDate) => !endDate.HasValue || (endDate >= cmd.Request.StartDate))
            .WithMessage("End date must be on or after start date.");

        this.RuleFor(x => x.Request.EndAfterOccurrences)
            .Must(x => !x.HasValue || x > 0)
            .WithMessage("End after occurrences must be positive.");

        this.RuleFor(x => x.Request.Notes)
            .MaximumLength(2000)
            .WithMessage("Notes cannot exceed 2000 characters.");

        this.RuleFor(x => x.Request.Terms)
            .MaximumLength(2000)
            .WithMessage("Terms cannot exceed 2000 characters.");

        // NotEmpty rejects both a null list and an empty one.
        this.RuleFor(x => x.Request.LineItems)
            .NotEmpty()
            .WithMessage("At least one line item is required.");

        // Each item runs through these child rules separately, so errors are reported per item.
        this.RuleForEach(x => x.Request.LineItems).ChildRules(lineItem =>
        {
            // The When condition applies only to NotEmpty, which precedes it. Items with a
            // ServiceId may omit the description, but the 500-character limit is still checked for
            // every item.
            lineItem.RuleFor(x => x.Description)
                .NotEmpty()
                .When(x => !x.ServiceId.HasValue)
                .WithMessage("Description is required for custom line items.")
                .MaximumLength(500)
                .WithMessage("Description cannot exceed 500 characters.");

            lineItem.RuleFor(x => x.Quantity)
                .GreaterThan(0)
                .WithMessage("Quantity must be positive.");

            // Zero is allowed, so free items pass; only negative rates fail.
            lineItem.RuleFor(x => x.Rate)
                .GreaterThanOrEqualTo(0)
                .WithMessage("Rate cannot be negative.");

            lineItem.RuleFor(x => x.UnitLabel)
                .MaximumLength(50)
                .WithMessage("Unit label cannot exceed 50 characters.");

            lineItem.RuleFor(x => x.Details)
                .MaximumLength(2000)
                .WithMessage("Details cannot exceed 2000 characters.");
        });
    }
}
