using FluentValidation;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.CreateVendor;

public class CreateVendorCommandValidator : AbstractValidator<CreateVendorCommand>
{
    private readonly IVendorRepository _repository;

    public CreateVendorCommandValidator(IVendorRepository repository)
    {
        _repository = repository;

        // FluentValidation's default cascade keeps evaluating after a failure, so an empty or
        // over-long name still reaches the repository lookup.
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

        // The When guards the whole chain, so a null or blank email skips both checks and email
        // stays optional.
        RuleFor(x => x.Request.Email)
            .MaximumLength(255)
            .WithMessage("Email cannot exceed 255 characters.")
            .EmailAddress()
            .WithMessage("Invalid email format.")
            .When(x => !string.IsNullOrWhiteSpace(x.Request.Email));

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

        // A type without a tax ID passes here, and the handler then stores no tax ID.
        RuleFor(x => x.Request.TaxIdType)
            .NotNull()
            .When(x => !string.IsNullOrWhiteSpace(x.Request.TaxId))
            .WithMessage("Tax ID type is required when Tax ID is provided.");

        // The format is checked only when both values are present, so a tax ID lacking a type
        // yields only the type error above.
        RuleFor(x => x.Request.TaxId)
            .Must(BeValidTaxIdFormat)
            .When(x => !string.IsNullOrWhiteSpace(x.Request.TaxId) && x.Request.TaxIdType.HasValue)
            .WithMessage("Invalid Tax ID format. EIN should be XX-XXXXXXX, SSN should be XXX-XX-XXXX.");

        // Address validation
        RuleFor(x => x.Request.Address.Line1)
            .NotEmpty()
            .WithMessage("Address line 1 is required.")
            .MaximumLength(200)
            .WithMessage("Address line 1 cannot exceed 200 characters.")
            .When(x => x.Request.Address != null);

        // Each address rule carries the same When, because reading a member of a null Address
        // would throw instead of reporting an error.
        RuleFor(x => x.Request.Address.Line2)
            .MaximumLength(200)
            .WithMessage("Address line 2 cannot exceed 200 characters.")
            .When(x => x.Request.Address != null);

        RuleFor(x => x.Request.Address.City)
            .NotEmpty()
            .WithMessage("City is required.")
            .MaximumLength(100)
            .WithMessage("City cannot exceed 100 characters.")
            .When(x => x.Request.Address != null);

        RuleFor(x => x.Request.Address.State)
            .NotEmpty()
            .WithMessage("State is required.")
            .MaximumLength(50)
            .WithMessage("State cannot exceed 50 characters.")
            .When(x => x.Request.Address != null);

        RuleFor(x => x.Request.Address.PostalCode)
            .NotEmpty()
            .WithMessage("Postal code is required.")
            .MaximumLength(20)
            .WithMessage("Postal code cannot exceed 20 characters.")
            .When(x => x.Request.Address != null);

        RuleFor(x => x.Request.Address.Country)
            .NotEmpty()
            .WithMessage("Country is required.")
            .MaximumLength(50)
            .WithMessage("Country cannot exceed 50 characters.")
            .When(x => x.Request.Address != null);
    }

    /// <summary>
    /// Valid when the repository reports no vendor with this name.
    /// </summary>
    private async Task<bool> BeUniqueName(string name, CancellationToken cancellationToken)
    {
        var exists = await _repository.ExistsByNameAsync(name, null, cancellationToken);
        return !exists;
    }

    /// <summary>
    /// Uses the overload that receives the whole command so it can read TaxIdType. Its own null
    /// checks repeat the When condition, so it passes if called without it.
    /// </summary>
    private bool BeValidTaxIdFormat(CreateVendorCommand command, string? taxId)
    {
        if (string.IsNullOrWhiteSpace(taxId))
            return true;

        if (!command.Request.TaxIdType.HasValue)
            return true;

        // Example: "12-3456789" becomes "123456789", nine digits, so it is valid. "123-45-678"
        // becomes eight digits, so it is invalid. Hyphen placement is not checked, so
        // "123-45-6789" also passes as an EIN, and any type other than EIN or SSN passes.
        var cleaned = taxId.Replace("-", "").Replace(" ", "");

        return command.Request.TaxIdType switch
        {
            TaxIdType.EIN => cleaned.Length == 9 && cleaned.All(char.IsDigit),
            TaxIdType.SSN => cleaned.Length == 9 && cleaned.All(char.IsDigit),
            _ => true
        };
    }
}
