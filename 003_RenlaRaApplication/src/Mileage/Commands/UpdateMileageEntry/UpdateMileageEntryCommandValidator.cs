/*
 * FluentValidation rules for UpdateMileageEntryCommand. They require the ids, date and purpose,
 * cap text lengths, and range-check miles and odometer readings. A cross-field rule demands either
 * miles or both odometer readings.
 */
using FluentValidation;

namespace RenlaRa.Application.Mileage.Commands.UpdateMileageEntry;

public class UpdateMileageEntryCommandValidator : AbstractValidator<UpdateMileageEntryCommand>
{
    public UpdateMileageEntryCommandValidator()
    {
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Mileage entry ID is required.");

        RuleFor(x => x.VehicleId)
            .NotEmpty().WithMessage("Vehicle is required.");

        // NotEmpty on a DateOnly fails only for its default value.
        RuleFor(x => x.Date)
            .NotEmpty().WithMessage("Date is required.");

        // For strings, NotEmpty also rejects whitespace-only text.
        RuleFor(x => x.Purpose)
            .NotEmpty().WithMessage("Business purpose is required.")
            .MaximumLength(200).WithMessage("Purpose cannot exceed 200 characters.");

        // Null or empty locations are allowed, because the When guard skips the length check for
        // them.
        RuleFor(x => x.StartLocation)
            .MaximumLength(200).WithMessage("Start location cannot exceed 200 characters.")
            .When(x => !string.IsNullOrEmpty(x.StartLocation));

        RuleFor(x => x.EndLocation)
            .MaximumLength(200).WithMessage("End location cannot exceed 200 characters.")
            .When(x => !string.IsNullOrEmpty(x.EndLocation));

        // Validate miles if provided
        RuleFor(x => x.Miles)
            .GreaterThan(0).WithMessage("Miles must be positive.")
            .LessThanOrEqualTo(10000).WithMessage("Miles cannot exceed 10,000.")
            .When(x => x.Miles.HasValue);

        // Validate odometer readings if provided
        RuleFor(x => x.OdometerStart)
            .GreaterThanOrEqualTo(0).WithMessage("Odometer start must be non-negative.")
            .When(x => x.OdometerStart.HasValue);

        // End must exceed start, so start 1200 and end 1200 fails. The ?? 0 fallback is never
        // used, since When requires both values, and an end without a start goes unchecked here.
        RuleFor(x => x.OdometerEnd)
            .GreaterThan(x => x.OdometerStart ?? 0).WithMessage("Odometer end must be greater than odometer start.")
            .When(x => x.OdometerStart.HasValue && x.OdometerEnd.HasValue);

        // Either miles OR odometer must be provided
        RuleFor(x => x)
            .Must(x => x.Miles.HasValue || (x.OdometerStart.HasValue && x.OdometerEnd.HasValue))
            .WithMessage("Either miles or odometer readings (start and end) must be provided.")
            .WithName("Miles/Odometer");

        // Notes may be null or empty, and only non-empty text is capped at 500 characters.
        RuleFor(x => x.Notes)
            .MaximumLength(500).WithMessage("Notes cannot exceed 500 characters.")
            .When(x => !string.IsNullOrEmpty(x.Notes));
    }
}
