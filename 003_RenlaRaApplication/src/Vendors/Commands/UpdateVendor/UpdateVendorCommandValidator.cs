/*
 * Validates a vendor update request before it is handled. It checks required fields, maximum
 * lengths and email format. It checks a tax ID's type and digit count only when one is being set
 * rather than cleared, and checks address fields only when an address is supplied. The name rule
 * asks the repository whether another vendor already uses the name, so validation must run
 * asynchronously.
 */
using FluentValidation;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.UpdateVendor;

public class UpdateVendorCommandValidator : AbstractValidator<UpdateVendorCommand>
{
    private readonly IVendorRepository _repository;

    public UpdateVendorCommandValidator(IVendorRepository repository)
    {
        _repository = repository;

        RuleFor(x => x.Request.Id)
            .NotEmpty()
            .WithMessage("Vendor ID is required.");

        RuleFor(x => x.Request.Name)
            .NotEmpty()
            .WithMessage("Vendor name is required.")
            .MaximumLength(200)
            .WithMessage("Vendor name cannot exceed 200 characters.")
            .MustAsync(BeUniqueName)
            .WithMessage("A vendor with this name already exists.");

        RuleFor(x => x.Request.ContactName)
            .MaximumLength(200)
            .WithMessage("Contact name cannot exceed 200 characters.");

        // The When condition covers both preceding validators, so a blank or null email skips the
        // length and format checks entirely.
        RuleFor(x => x.Request.Email)
            .MaximumLength(255)
            .WithMessage("Email cannot exceed 255 characters.")
            .EmailAddress()
            .When(x => !string.IsNullOrWhiteSpace(x.Request.Email))
            .WithMessage("Invalid email format.");

        RuleFor(x => x.Request.Phone)
            .MaximumLength(50)
            .WithMessage("Phone cannot exceed 50 characters.");

        RuleFor(x => x.Request.Website)
            .MaximumLength(500)
            .WithMessage("Website cannot exceed 500 characters.");

        RuleFor(x => x.Request.AccountNumber)
            .MaximumLength(50)
            .WithMessage("Account number cannot exceed 50 characters.");

        RuleFor(x => x.Request.Notes)
            .MaximumLength(4000)
            .WithMessage("Notes cannot exceed 4000 characters.");

        // Uses the same condition as the handler's tax ID branch. A request whose tax ID the
        // handler would silently ignore for lack of a type is rejected here instead.
        RuleFor(x => x.Request.TaxIdType)
            .NotNull()
            .When(x => !string.IsNullOrWhiteSpace(x.Request.TaxId) && !x.Request.ClearTaxId)
            .WithMessage("Tax ID type is required when Tax ID is provided.");

        // Runs only when a tax ID and its type are both given and no clear is requested. The
        // message describes the usual layouts, but only the digit count is enforced.
        RuleFor(x => x.Request.TaxId)
            .Must(BeValidTaxIdFormat)
            .When(x => !string.IsNullOrWhiteSpace(x.Request.TaxId) &&
                       x.Request.TaxIdType.HasValue && !x.Request.ClearTaxId)
            .WithMessage("Invalid Tax ID format. EIN should be XX-XXXXXXX, SSN should be XXX-XX-XXXX.");

        // A null Address skips every address rule; when one is present, Line1, City, State,
        // PostalCode and Country are required.
        When(x => x.Request.Address != null, () =>
        {
            RuleFor(x => x.Request.Address!.Line1)
                .NotEmpty()
                .WithMessage("Address line 1 is required.")
                .MaximumLength(200)
                .WithMessage("Address line 1 cannot exceed 200 characters.");

            RuleFor(x => x.Request.Address!.Line2)
                .MaximumLength(200)
                .WithMessage("Address line 2 cannot exceed 200 characters.");

            RuleFor(x => x.Request.Address!.City)
                .NotEmpty()
                .WithMessage("City is required.")
                .MaximumLength(100)
                .WithMessage("City cannot exceed 100 characters.");

            RuleFor(x => x.Request.Address!.State)
                .NotEmpty()
                .WithMessage("State is required.")
                .MaximumLength(50)
                .WithMessage("State cannot exceed 50 characters.");

            RuleFor(x => x.Request.Address!.PostalCode)
                .NotEmpty()
                .WithMessage("Postal code is required.")
                .MaximumLength(20)
                .WithMessage("Postal code cannot exceed 20 characters.");

            RuleFor(x => x.Request.Address!.Country)
                .NotEmpty()
                .WithMessage("Country is required.")
                .MaximumLength(50)
                .WithMessage("Country cannot exceed 50 characters.");
        });
    }

    private async Task<bool> BeUniqueName(UpdateVendorCommand command, string name, CancellationToken cancellationToken)
    {
        // Passing the vendor's own Id lets the repository leave that vendor out, so resubmitting
        // an unchanged name still passes.
        return !await _repository.ExistsByNameAsync(name, new VendorId(command.Request.Id), cancellationToken);
    }

    private bool BeValidTaxIdFormat(UpdateVendorCommand command, string taxId)
    {
        if (string.IsNullOrWhiteSpace(taxId))
            return true;

        if (!command.Request.TaxIdType.HasValue)
            return true;

        // Hyphens and spaces are removed wherever they sit. '12-3456789' and '123-45-6789' both
        // become nine digits and pass, while '12-345678' leaves eight and fails.
        var digits = taxId.Replace("-", "").Replace(" ", "");

        // EIN and SSN share the same nine-digit rule; any other type is accepted without checks.
        return command.Request.TaxIdType.Value switch
        {
            TaxIdType.EIN => digits.Length == 9 && digits.All(char.IsDigit),
            TaxIdType.SSN => digits.Length == 9 && digits.All(char.IsDigit),
            _ => true
        };
    }
}
