/*
 * Defines FluentValidation rules for the Request carried by an UpdateCustomerCommand. The ID and
 * name are required. Optional text fields are length-checked only when they are non-empty. Custom
 * payment-term days are checked only for one payment-terms value. Billing and shipping addresses
 * are checked field by field, each under its own condition.
 */
using FluentValidation;

namespace RenlaRa.Application.Customers.Commands.UpdateCustomer;

/// <summary>
/// Validator for UpdateCustomerCommand.
/// </summary>
public class UpdateCustomerCommandValidator : AbstractValidator<UpdateCustomerCommand>
{
    public UpdateCustomerCommandValidator()
    {
        // NotEmpty rejects null and the type's default value, so an ID that was never set fails
        // here.
        RuleFor(x => x.Request.Id)
            .NotEmpty().WithMessage("Customer ID is required.");

        // An empty or whitespace-only name fails NotEmpty, and a 201-character name fails the
        // length rule. Both validators run, because the chain does not stop at the first failure.
        RuleFor(x => x.Request.Name)
            .NotEmpty().WithMessage("Customer name is required.")
            .MaximumLength(200).WithMessage("Customer name cannot exceed 200 characters.");

        // The trailing When covers the whole chain before it, so a null or empty contact name
        // skips every check.
        RuleFor(x => x.Request.ContactName)
            .MaximumLength(200).WithMessage("Contact name cannot exceed 200 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.ContactName));

        // The AspNetCoreCompatible mode only requires a single @ that is neither the first nor the
        // last character. A 300-character malformed address reports both the length error and the
        // format error.
        RuleFor(x => x.Request.Email)
            .MaximumLength(255).WithMessage("Email cannot exceed 255 characters.")
            .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible).WithMessage("Invalid email format.")
            .When(x => !string.IsNullOrEmpty(x.Request.Email));

        RuleFor(x => x.Request.Phone)
            .MaximumLength(50).WithMessage("Phone cannot exceed 50 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Phone));

        RuleFor(x => x.Request.Website)
            .MaximumLength(500).WithMessage("Website cannot exceed 500 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Website));

        RuleFor(x => x.Request.AccountNumber)
            .MaximumLength(50).WithMessage("Account number cannot exceed 50 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.AccountNumber));

        RuleFor(x => x.Request.TaxId)
            .MaximumLength(50).WithMessage("Tax ID cannot exceed 50 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.TaxId));

        // Notes allow up to 4000 characters and follow the same skip-when-empty pattern as the
        // other optional fields above.
        RuleFor(x => x.Request.Notes)
            .MaximumLength(4000).WithMessage("Notes cannot exceed 4000 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Notes));

        // Both custom-days rules run only when DefaultPaymentTerms casts to -1. With any other
        // terms value, whatever days were sent go unchecked. With -1, a value of -3 fails this
        // rule.
        RuleFor(x => x.Request.CustomPaymentTermsDays)
            .GreaterThanOrEqualTo(0).WithMessage("Custom payment terms days must be non-negative.")
            .When(x => (int)x.Request.DefaultPaymentTerms == -1);

        // This rule is separate from the one above because the comparison lets null through. With
        // -1 and null days, only this message is reported.
        RuleFor(x => x.Request.CustomPaymentTermsDays)
            .NotNull().WithMessage("Custom payment terms days is required when using custom terms.")
            .When(x => (int)x.Request.DefaultPaymentTerms == -1);

        // The outer When guarantees a non-null billing address, which is why the ! operators
        // inside are safe to use. Line1, City, State and PostalCode become required, while Line2
        // and Country are only length-checked when present.
        When(x => x.Request.BillingAddress != null, () =>
        {
            RuleFor(x => x.Request.BillingAddress!.Line1)
                .NotEmpty().WithMessage("Billing address line 1 is required.")
                .MaximumLength(200).WithMessage("Billing address line 1 cannot exceed 200 characters.");

            RuleFor(x => x.Request.BillingAddress!.Line2)
                .MaximumLength(200).WithMessage("Billing address line 2 cannot exceed 200 characters.")
                .When(x => !string.IsNullOrEmpty(x.Request.BillingAddress?.Line2));

            RuleFor(x => x.Request.BillingAddress!.City)
                .NotEmpty().WithMessage("Billing city is required.")
                .MaximumLength(100).WithMessage("Billing city cannot exceed 100 characters.");

            RuleFor(x => x.Request.BillingAddress!.State)
                .NotEmpty().WithMessage("Billing state is required.")
                .MaximumLength(50).WithMessage("Billing state cannot exceed 50 characters.");

            RuleFor(x => x.Request.BillingAddress!.PostalCode)
                .NotEmpty().WithMessage("Billing postal code is required.")
                .MaximumLength(20).WithMessage("Billing postal code cannot exceed 20 characters.");

            RuleFor(x => x.Request.BillingAddress!.Country)
                .MaximumLength(50).WithMessage("Billing country cannot exceed 50 characters.")
                .When(x => !string.IsNullOrEmpty(x.Request.BillingAddress?.Country));
        });

        // The shipping address is skipped entirely when ShippingAddressSameAsBilling is true. In
        // that case an incomplete shipping address object passes without errors.
        When(x => x.Request.ShippingAddress != null && !x.Request.ShippingAddressSameAsBilling, () =>
        {
            RuleFor(x => x.Request.ShippingAddress!.Line1)
                .NotEmpty().WithMessage("Shipping address line 1 is required.")
                .MaximumLength(200).WithMessage("Shipping address line 1 cannot exceed 200 characters.");

            RuleFor(x => x.Request.ShippingAddress!.Line2)
                .MaximumLength(200).WithMessage("Shipping address line 2 cannot exceed 200 characters.")
                .When(x => !string.IsNullOrEmpty(x.Request.ShippingAddress?.Line2));

            RuleFor(x => x.Request.ShippingAddress!.City)
                .NotEmpty().WithMessage("Shipping city is required.")
                .MaximumLength(100).WithMessage("Shipping city cannot exceed 100 characters.");

            RuleFor(x => x.Request.ShippingAddress!.State)
                .NotEmpty().WithMessage("Shipping state is required.")
                .MaximumLength(50).WithMessage("Shipping state cannot exceed 50 characters.");

            RuleFor(x => x.Request.ShippingAddress!.PostalCode)
                .NotEmpty().WithMessage("Shipping postal code is required.")
                .MaximumLength(20).WithMessage("Shipping postal code cannot exceed 20 characters.");

            // As with billing, Country stays optional for shipping. An empty string skips the
            // 50-character limit.
            RuleFor(x => x.Request.ShippingAddress!.Country)
                .MaximumLength(50).WithMessage("Shipping country cannot exceed 50 characters.")
                .When(x => !string.IsNullOrEmpty(x.Request.ShippingAddress?.Country));
        });
    }
}
