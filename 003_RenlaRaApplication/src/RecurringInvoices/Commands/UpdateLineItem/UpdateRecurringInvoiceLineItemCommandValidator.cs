/*
 * Checks the command's IDs and the line's description, quantity and rate before the handler runs.
 * The description must be 1 to 500 characters, the quantity above zero and the rate zero or more.
 * None of these rules looks at IsInstallment or the installment fields.
 */
using FluentValidation;

namespace RenlaRa.Application.RecurringInvoices.Commands.UpdateLineItem;

public class UpdateRecurringInvoiceLineItemCommandValidator : AbstractValidator<UpdateRecurringInvoiceLineItemCommand>
{
    public UpdateRecurringInvoiceLineItemCommandValidator()
    {
        RuleFor(x => x.RecurringInvoiceId)
            .NotEmpty().WithMessage("Recurring invoice ID is required.");

        RuleFor(x => x.LineItemId)
            .NotEmpty().WithMessage("Line item ID is required.");

        RuleFor(x => x.LineItem.Description)
            .NotEmpty().WithMessage("Description is required.")
            .MaximumLength(500).WithMessage("Description cannot exceed 500 characters.");

        RuleFor(x => x.LineItem.Quantity)
            .GreaterThan(0).WithMessage("Quantity must be greater than 0.");

        RuleFor(x => x.LineItem.Rate)
            .GreaterThanOrEqualTo(0).WithMessage("Rate cannot be negative.");
    }
}
