/*
 * Declares FluentValidation rules for the update command, all read from its Request. The ID must
 * be non-empty and the name present and at most 200 characters. The optional text fields are
 * length-capped only when given. Rate and sort order must not be negative, and the rate type must
 * be a defined enum value. DefaultCategoryId and IsActive have no rules.
 */
using FluentValidation;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Commands.UpdateService;

/// <summary>
/// Validator for UpdateServiceCommand.
/// </summary>
public class UpdateServiceCommandValidator : AbstractValidator<UpdateServiceCommand>
{
    public UpdateServiceCommandValidator()
    {
        // NotEmpty on a Guid rejects the default Guid value.
        RuleFor(x => x.Request.Id)
            .NotEmpty()
            .WithMessage("Service ID is required.");

        RuleFor(x => x.Request.Name)
            .NotEmpty()
            .WithMessage("Service name is required.")
            .MaximumLength(200)
            .WithMessage("Service name cannot exceed 200 characters.");

        // The When clause skips the length check for a null or empty description; a 2001-character
        // description fails.
        RuleFor(x => x.Request.Description)
            .MaximumLength(2000)
            .WithMessage("Description cannot exceed 2000 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Description));

        // A rate of zero passes; only a negative rate such as -0.01 fails.
        RuleFor(x => x.Request.Rate)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Rate cannot be negative.");

        RuleFor(x => x.Request.RateType)
            .IsInEnum()
            .WithMessage("Invalid rate type.");

        RuleFor(x => x.Request.UnitLabel)
            .MaximumLength(50)
            .WithMessage("Unit label cannot exceed 50 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.UnitLabel));

        RuleFor(x => x.Request.Code)
            .MaximumLength(50)
            .WithMessage("Service code cannot exceed 50 characters.")
            .When(x => !string.IsNullOrEmpty(x.Request.Code));

        // A sort order of zero passes, and the update handler applies it as given.
        RuleFor(x => x.Request.SortOrder)
            .GreaterThanOrEqualTo(0)
            .WithMessage("Sort order cannot be negative.");
    }
}
