/*
 * Records one vehicle trip as a mileage entry. The validator checks field lengths and ranges and
 * requires either miles or a full odometer pair. The handler then resolves the vehicle, falling
 * back to the default one when no id is given, and rejects inactive vehicles. It builds the entry
 * from odometer readings or from a distance, attaches optional notes and project, and saves
 * through the unit of work. It returns the new entry's id.
 */
using FluentValidation;
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;
using ValidationException = RenlaRa.Application.Common.Exceptions.ValidationException;

namespace RenlaRa.Application.Mileage.Commands.CreateMileageEntry;

public record CreateMileageEntryCommand : IRequest<Guid>
{
    public Guid VehicleId { get; init; }
    public DateOnly Date { get; init; }
    /// <summary>
    /// Must be non-empty and at most 200 characters, per the validator.
    /// </summary>
    public string Purpose { get; init; } = null!;

    // Distance-based entry
    public decimal? Miles { get; init; }

    // Odometer-based entry
    public decimal? OdometerStart { get; init; }
    /// <summary>
    /// Only used when OdometerStart is also set, and then both readings take precedence over Miles.
    /// </summary>
    public decimal? OdometerEnd { get; init; }

    // Optional fields
    public string? StartLocation { get; init; }
    public string? EndLocation { get; init; }
    /// <summary>
    /// Only passed to the distance-based factory; odometer entries ignore it.
    /// </summary>
    public bool IsRoundTrip { get; init; } = false;
    public Guid? ProjectId { get; init; }
    public string? Notes { get; init; }
}

public class CreateMileageEntryCommandHandler : IRequestHandler<CreateMileageEntryCommand, Guid>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateMileageEntryCommandHandler(
        IMileageEntryRepository mileageEntryRepository,
        IVehicleRepository vehicleRepository,
        IUnitOfWork unitOfWork)
    {
        _mileageEntryRepository = mileageEntryRepository;
        _vehicleRepository = vehicleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateMileageEntryCommand request, CancellationToken cancellationToken)
    {
        // Get vehicle (use default if VehicleId is empty)
        Vehicle? vehicle;
        // Guid.Empty means use the default vehicle: a missing default gives a validation error,
        // while an unknown explicit id gives NotFoundException.
        if (request.VehicleId == Guid.Empty)
        {
            vehicle = await _vehicleRepository.GetDefaultAsync(cancellationToken);
            if (vehicle == null)
            {
                throw new ValidationException(nameof(request.VehicleId), "No default vehicle configured. Please specify a vehicle or set a default.");
            }
        }
        else
        {
            var vehicleId = new VehicleId(request.VehicleId);
            vehicle = await _vehicleRepository.GetByIdAsync(vehicleId, cancellationToken);
            if (vehicle == null)
            {
                throw new NotFoundException("Vehicle", request.VehicleId);
            }
        }

        // Applies to the default vehicle and to an explicit one alike.
        if (!vehicle.IsActive)
        {
            throw new ValidationException(nameof(request.VehicleId), "Cannot log mileage for an inactive vehicle.");
        }

        // Create mileage entry
        MileageEntry entry;
        // Precedence example: Miles=12, OdometerStart=100, OdometerEnd=130 builds an odometer
        // entry and ignores Miles. If Miles=12 and only OdometerStart=100 is set, it falls through
        // to the distance branch.
        if (request.OdometerStart.HasValue && request.OdometerEnd.HasValue)
        {
            // Odometer-based entry
            entry = MileageEntry.CreateFromOdometer(
                vehicle.Id,
                request.Date,
                request.Purpose,
                request.OdometerStart.Value,
                request.OdometerEnd.Value,
                request.StartLocation,
                request.EndLocation);
        }
        else if (request.Miles.HasValue)
        {
            // Distance-based entry
            entry = MileageEntry.Create(
                vehicle.Id,
                request.Date,
                request.Purpose,
                request.Miles.Value,
                request.IsRoundTrip,
                request.StartLocation,
                request.EndLocation);
        }
        else
        {
            throw new ValidationException(nameof(request.Miles), "Either miles or odometer readings must be provided.");
        }

        // Whitespace-only notes are skipped rather than stored.
        if (!string.IsNullOrWhiteSpace(request.Notes))
        {
            entry.SetNotes(request.Notes);
        }

        if (request.ProjectId.HasValue)
        {
            entry.SetProject(request.ProjectId.Value);
        }

        await _mileageEntryRepository.AddAsync(entry, cancellationToken);
        // The entry is only persisted once SaveChangesAsync runs after AddAsync.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return entry.Id.Value;
    }
}

public class CreateMileageEntryCommandValidator : AbstractValidator<CreateMileageEntryCommand>
{
    public CreateMileageEntryCommandValidator()
    {
        RuleFor(x => x.VehicleId)
            .NotEmpty().WithMessage("Vehicle is required.");

        // NotEmpty rejects the default DateOnly value.
        RuleFor(x => x.Date)
            .NotEmpty().WithMessage("Date is required.");

        RuleFor(x => x.Purpose)
            .NotEmpty().WithMessage("Business purpose is required.")
            .MaximumLength(200).WithMessage("Purpose cannot exceed 200 characters.");

        RuleFor(x => x.StartLocation)
            .MaximumLength(200).WithMessage("Start location cannot exceed 200 characters.")
            .When(x => !string.IsNullOrEmpty(x.StartLocation));

        RuleFor(x => x.EndLocation)
            .MaximumLength(200).WithMessage("End location cannot exceed 200 characters.")
            .When(x => !string.IsNullOrEmpty(x.EndLocation));

        // Allowed range is above 0 up to 10,000 inclusive; 0 fails and 10000 passes.
        RuleFor(x => x.Miles)
            .GreaterThan(0).WithMessage("Miles must be positive.")
            .LessThanOrEqualTo(10000).WithMessage("Miles cannot exceed 10,000.")
            .When(x => x.Miles.HasValue);

        RuleFor(x => x.OdometerStart)
            .GreaterThanOrEqualTo(0).WithMessage("Odometer start must be non-negative.")
            .When(x => x.OdometerStart.HasValue);

        // Strictly greater: start 100 with end 100 fails. The ?? 0 fallback is never used, because
        // the When clause requires a start value.
        RuleFor(x => x.OdometerEnd)
            .GreaterThan(x => x.OdometerStart ?? 0).WithMessage("Odometer end must be greater than odometer start.")
            .When(x => x.OdometerStart.HasValue && x.OdometerEnd.HasValue);

        // Null or empty notes skip the 500-character limit. The whole-object rule below uses the
        // same miles-or-odometer condition as the handler, so a request passing this validator
        // does not reach the handler's final throw.
        RuleFor(x => x.Notes)
            .MaximumLength(500).WithMessage("Notes cannot exceed 500 characters.")
            .When(x => !string.IsNullOrEmpty(x.Notes));

        // Ensure either miles OR (odometerStart AND odometerEnd) is provided
        RuleFor(x => x)
            .Must(x => x.Miles.HasValue || (x.OdometerStart.HasValue && x.OdometerEnd.HasValue))
            .WithMessage("Either miles or odometer readings (start and end) must be provided.")
            .WithName("Miles/Odometer");
    }
}
