using RenlaRa.Domain.Common;
using RenlaRa.Domain.Mileage.Events;

namespace RenlaRa.Domain.Mileage;

public class MileageEntry : AggregateRoot<MileageEntryId>
{
    public VehicleId VehicleId { get; private set; } = null!;
    public DateOnly Date { get; private set; }
    
    /// <summary>
    /// Marks whether this mileage is for a business purpose (true) or personal (false)
    /// Default is true.
    /// </summary>
    public bool IsBusiness { get; private set; } = true;

    public string? StartLocation { get; private set; }
    public string? EndLocation { get; private set; }
    public string Purpose { get; private set; } = null!;

    /// <summary>
    /// One-way miles entered by user
    /// </summary>
    public decimal Miles { get; private set; }

    /// <summary>
    /// If true, effective miles are doubled (round trip)
    /// </summary>
    public bool IsRoundTrip { get; private set; }

    /// <summary>
    /// IRS mileage rate for this entry (locked in at creation)
    /// </summary>
    public decimal RatePerMile { get; private set; }

    /// <summary>
    /// Additional notes about the trip
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Odometer reading at start of trip (optional)
    /// </summary>
    public decimal? OdometerStart { get; private set; }

    /// <summary>
    /// Odometer reading at end of trip (optional)
    /// </summary>
    public decimal? OdometerEnd { get; private set; }

    /// <summary>
    /// Reference to linked project/client (optional)
    /// </summary>
    public Guid? ProjectId { get; private set; }

    /// <summary>
    /// Calculated effective miles (doubled if round trip)
    /// </summary>
    public decimal EffectiveMiles => IsRoundTrip ? Miles * 2 : Miles;

    /// <summary>
    /// Calculated deduction amount
    /// </summary>
    public decimal DeductionAmount => Math.Round(EffectiveMiles * RatePerMile, 2);

    /// <summary>
    /// Deduction as Money value object
    /// </summary>
    public Money Deduction => Money.USD(DeductionAmount);

    private MileageEntry() { } // EF Core

    private MileageEntry(
        MileageEntryId id,
        VehicleId vehicleId,
        DateOnly date,
        string purpose,
        decimal miles)
        : base(id)
    {
        Guard.NotNull(vehicleId);
        Guard.NotNullOrWhiteSpace(purpose);
        Guard.Require(miles > 0, "Miles must be positive.");

        VehicleId = vehicleId;
        Date = date;
        Purpose = purpose;
        Miles = miles;
        // The rate is fixed by the trip's year at creation, so later edits to the rate table do
        // not change existing deductions.
        RatePerMile = MileageRates.GetRate(date);

        // The created event is raised by the factory methods once all fields, including
        // round-trip, are set, so it carries the final effective miles and deduction.
    }

    /// <summary>
    /// Factory method for creating a new mileage entry
    /// </summary>
    public static MileageEntry Create(
        VehicleId vehicleId,
        DateOnly date,
        string purpose,
        decimal miles,
        bool isRoundTrip = false,
        string? startLocation = null,
        string? endLocation = null)
    {
        // Object initializer runs after the constructor, so the created event is recorded
        // after IsRoundTrip and locations are set.
        var entry = new MileageEntry(MileageEntryId.New(), vehicleId, date, purpose, miles)
        {
            IsRoundTrip = isRoundTrip,
            StartLocation = startLocation,
            EndLocation = endLocation
        };
        entry.AddDomainEvent(new MileageEntryCreatedEvent(entry.Id, entry.VehicleId, entry.Date, entry.EffectiveMiles, entry.DeductionAmount));
        return entry;
    }

    /// <summary>
    /// Factory method for creating from odometer readings
    /// </summary>
    public static MileageEntry CreateFromOdometer(
        VehicleId vehicleId,
        DateOnly date,
        string purpose,
        decimal odometerStart,
        decimal odometerEnd,
        string? startLocation = null,
        string? endLocation = null)
    {
        // Equal or decreasing readings are rejected here; the constructor would also reject zero
        // miles, but this gives a clearer message.
        Guard.Require(odometerEnd > odometerStart, "Ending odometer must be greater than starting odometer.");

        // Example: 12,345.6 to 12,376.8 gives 31.2 miles.
        var miles = odometerEnd - odometerStart;
        
        var entry = new MileageEntry(MileageEntryId.New(), vehicleId, date, purpose, miles)
        {
            IsRoundTrip = false, // Already calculated from odometer
            StartLocation = startLocation,
            EndLocation = endLocation,
            OdometerStart = odometerStart,
            OdometerEnd = odometerEnd
        };
        entry.AddDomainEvent(new MileageEntryCreatedEvent(entry.Id, entry.VehicleId, entry.Date, entry.EffectiveMiles, entry.DeductionAmount));
        return entry;
    }

    /// <summary>
    /// Update trip details
    /// </summary>
    public void UpdateTrip(DateOnly date, string purpose, decimal miles, bool isRoundTrip)
    {
        Guard.NotNullOrWhiteSpace(purpose);
        Guard.Require(miles > 0, "Miles must be positive.");

        // Captured before assignment; comparing afterwards would always see no change and never
        // refresh the rate.
        var dateChanged = Date != date;
        
        Date = date;
        Purpose = purpose;
        Miles = miles;
        IsRoundTrip = isRoundTrip;

        // Recalculate rate if date changed (different tax year might have different rate)
        if (dateChanged)
        {
            // Only a date change refreshes the rate, so editing miles alone keeps the rate locked
            // at creation.
            RatePerMile = MileageRates.GetRate(date);
        }

        IncrementVersion();
        // Emitted after the new values are set, so the event reports the recalculated deduction.
        AddDomainEvent(new MileageEntryUpdatedEvent(Id, EffectiveMiles, DeductionAmount));
    }

    /// <summary>
    /// Update locations
    /// </summary>
    public void UpdateLocations(string? startLocation, string? endLocation)
    {
        StartLocation = startLocation;
        EndLocation = endLocation;
        IncrementVersion();
    }

    /// <summary>
    /// Update odometer readings and recalculate miles
    /// </summary>
    public void UpdateFromOdometer(decimal odometerStart, decimal odometerEnd)
    {
        // Same rule as CreateFromOdometer; both readings must move forward for miles to stay
        // positive.
        Guard.Require(odometerEnd > odometerStart, "Ending odometer must be greater than starting odometer.");

        OdometerStart = odometerStart;
        OdometerEnd = odometerEnd;
        Miles = odometerEnd - odometerStart;
        // Odometer distance already covers the whole trip, so doubling it would count the return
        // leg twice.
        IsRoundTrip = false; // Already calculated from odometer

        IncrementVersion();
        AddDomainEvent(new MileageEntryUpdatedEvent(Id, EffectiveMiles, DeductionAmount));
    }

    /// <summary>
    /// Clear odometer readings
    /// </summary>
    public void ClearOdometer()
    {
        // Miles keep their last odometer-derived value; only the readings are removed.
        OdometerStart = null;
        OdometerEnd = null;
        IncrementVersion();
    }

    /// <summary>
    /// Set notes
    /// </summary>
    public void SetNotes(string? notes)
    {
        if (Notes == notes) return;
        Notes = notes;
        IncrementVersion();
    }

    /// <summary>
    /// Link to a project/client
    /// </summary>
    public void SetProject(Guid? projectId)
    {
        if (ProjectId == projectId) return;
        ProjectId = projectId;
        IncrementVersion();
    }

    /// <summary>
    /// Change vehicle (e.g., if logged against wrong vehicle)
    /// </summary>
    public void ChangeVehicle(VehicleId vehicleId)
    {
        Guard.NotNull(vehicleId);
        // No version bump or change when the vehicle is the same.
        if (VehicleId == vehicleId) return;

        VehicleId = vehicleId;
        IncrementVersion();
    }

    /// <summary>
    /// Get formatted trip description
    /// </summary>
    /// <example>
    /// Local to Fremont
    /// </example>
    public string GetDescription()
    {
        // Both locations are needed for the route form; otherwise the purpose is shown.
        if (!string.IsNullOrWhiteSpace(StartLocation) && !string.IsNullOrWhiteSpace(EndLocation))
        {
            return $"{StartLocation} to {EndLocation}";
        }
        return Purpose;
    }

    /// <summary>
    /// Get mileage display string
    /// </summary>
    /// <example>
    /// "31.2 mi (round trip) = 62.4 mi"
    /// </example>
    public string GetMileageString()
    {
        if (IsRoundTrip)
        {
            // Example: 31.2 one-way shows "31.2 mi (round trip) = 62.4 mi".
            return $"{Miles:N1} mi (round trip) = {EffectiveMiles:N1} mi";
        }
        return $"{Miles:N1} mi";
    }
}
