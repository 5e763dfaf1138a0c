/*
 * Models a vehicle whose state changes only through its methods, with most of them recording a
 * domain event. Most mutators return early when nothing changes, so the version is not bumped
 * needlessly. Create runs the private constructor, which validates the name and raises the created
 * event, and then fills in make, model and year through an object initializer. The active and
 * default flags are linked: deactivating also clears default, and an inactive vehicle cannot
 * become default. The display helpers build labels from whichever of year, make and model are
 * present.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Mileage.Events;

namespace RenlaRa.Domain.Mileage;

public class Vehicle : AggregateRoot<VehicleId>
{
    public string Name { get; private set; } = null!;
    public string? Make { get; private set; }
    public string? Model { get; private set; }
    public int? Year { get; private set; }
    public bool IsDefault { get; private set; }
    public string? Notes { get; private set; }
    public bool IsActive { get; private set; } = true;

    private Vehicle() { } // EF Core

    private Vehicle(VehicleId id, string name)
        : base(id)
    {
        Guard.NotNullOrWhiteSpace(name);
        Name = name;
        // Raised inside the constructor, before Create's initializer sets make, model and year, so
        // the event carries only the id and name.
        AddDomainEvent(new VehicleCreatedEvent(Id, Name));
    }

    /// <summary>
    /// Factory method for creating a new vehicle
    /// </summary>
    public static Vehicle Create(string name, string? make = null, string? model = null, int? year = null)
    {
        return new Vehicle(VehicleId.New(), name)
        {
            Make = make,
            Model = model,
            Year = year
        };
    }

    /// <summary>
    /// Update vehicle name
    /// </summary>
    public void UpdateName(string name)
    {
        Guard.NotNullOrWhiteSpace(name);
        // An unchanged name returns early, so the version stays the same and no update event is
        // recorded.
        if (Name == name) return;

        Name = name;
        IncrementVersion();
        AddDomainEvent(new VehicleUpdatedEvent(Id, "Name"));
    }

    /// <summary>
    /// Update vehicle details
    /// </summary>
    public void UpdateDetails(string? make, string? model, int? year)
    {
        Make = make;
        Model = model;
        Year = year;
        // There is no equality check here, so passing identical values still increments the
        // version and records an update event.
        IncrementVersion();
        AddDomainEvent(new VehicleUpdatedEvent(Id, "Details"));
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
    /// Deactivate vehicle (soft delete)
    /// </summary>
    public void Deactivate()
    {
        if (!IsActive) return;

        IsActive = false;
        IsDefault = false; // Can't be default if inactive
        IncrementVersion();
        AddDomainEvent(new VehicleDeactivatedEvent(Id));
    }

    /// <summary>
    /// Reactivate vehicle
    /// </summary>
    public void Activate()
    {
        if (IsActive) return;

        IsActive = true;
        IncrementVersion();
        AddDomainEvent(new VehicleActivatedEvent(Id));
    }

    /// <summary>
    /// Mark as default vehicle
    /// </summary>
    public void SetAsDefault()
    {
        if (IsDefault) return;

        // Rejects inactive vehicles, so callers must call Activate before making a vehicle the
        // default.
        Guard.Require(IsActive, "Cannot set inactive vehicle as default.");

        IsDefault = true;
        IncrementVersion();
        AddDomainEvent(new VehicleSetAsDefaultEvent(Id));
    }

    /// <summary>
    /// Clear default status
    /// </summary>
    public void ClearDefault()
    {
        if (!IsDefault) return;

        IsDefault = false;
        // Unlike SetAsDefault, clearing the default raises no domain event.
        IncrementVersion();
    }

    /// <summary>
    /// Get display name with vehicle details
    /// </summary>
    /// <example>"My Prius (2020 Toyota Prius)"</example>
    public string GetDisplayName()
    {
        if (Year.HasValue && !string.IsNullOrWhiteSpace(Make) && !string.IsNullOrWhiteSpace(Model))
        {
            // Year 2020, make Toyota and model Prius give "My Prius (2020 Toyota Prius)". If the
            // make is set but the model is missing, the year-only branch or the plain name is used
            // instead.
            return $"{Name} ({Year} {Make} {Model})";
        }
        
        if (!string.IsNullOrWhiteSpace(Make) && !string.IsNullOrWhiteSpace(Model))
        {
            return $"{Name} ({Make} {Model})";
        }
        
        if (Year.HasValue)
        {
            return $"{Name} ({Year})";
        }

        return Name;
    }

    /// <summary>
    /// Get short description without name
    /// </summary>
    /// <example>"2020 Toyota Prius"</example>
    public string GetShortDescription()
    {
        var parts = new List<string>();
        if (Year.HasValue) parts.Add(Year.Value.ToString());
        if (!string.IsNullOrWhiteSpace(Make)) parts.Add(Make);
        if (!string.IsNullOrWhiteSpace(Model)) parts.Add(Model);
        
        // A make or model made only of whitespace is skipped, and with no parts at all the name is
        // returned.
        return parts.Count > 0 ? string.Join(" ", parts) : Name;
    }
}
