using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services.Events;
using RenlaRa.Domain.Shared.Exceptions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Services;

/// <summary>
/// Represents a service offered to clients (e.g., Web Design, Consulting, etc.)
/// </summary>
public class Service : AggregateRoot<ServiceId>
{
    /// <summary>
    /// Service name (e.g., "Web Design", "WordPress Development")
    /// </summary>
    public string Name { get; private set; } = null!;

    /// <summary>
    /// Optional description of the service
    /// </summary>
    public string? Description { get; private set; }

    /// <summary>
    /// Default hourly rate or fixed price for this service
    /// </summary>
    public Money DefaultRate { get; private set; } = null!;

    /// <summary>
    /// How the service is priced (Hourly, Fixed, PerUnit)
    /// </summary>
    public RateType RateType { get; private set; }

    /// <summary>
    /// Unit label for the service (e.g., "hour", "page", "item")
    /// </summary>
    public string? UnitLabel { get; private set; }

    /// <summary>
    /// Optional category for auto-categorizing income from this service
    /// </summary>
    public CategoryId? DefaultCategoryId { get; private set; }

    /// <summary>
    /// Whether this service is active and can be invoiced
    /// </summary>
    public bool IsActive { get; private set; } = true;

    /// <summary>
    /// Whether tax should be applied by default when using this service
    /// </summary>
    public bool IsTaxable { get; private set; } = true;

    /// <summary>
    /// Display order in service lists
    /// </summary>
    public int SortOrder { get; private set; }

    /// <summary>
    /// Usage count - how many times this service has been used on invoices
    /// </summary>
    public int UsageCount { get; private set; }

    /// <summary>
    /// Optional code/identifier for the service (SKU, internal code)
    /// </summary>
    public string? Code { get; private set; }

    /// <summary>
    /// Gets the effective unit label
    /// </summary>
    public string EffectiveUnitLabel =>
        string.IsNullOrWhiteSpace(UnitLabel)
            ? RateType.GetDefaultUnitLabel()
            : UnitLabel;

    /// <summary>
    /// Gets formatted rate string
    /// </summary>
    public string FormattedRate => RateType == RateType.Fixed
        ? $"{DefaultRate}"
        : $"{DefaultRate} / {EffectiveUnitLabel}";

    /// <summary>
    /// Gets a display-friendly summary
    /// </summary>
    public string DisplaySummary
    {
        // Builds the summary as the formatted rate, optionally followed by a shortened
        // description, e.g. "$80.00 / hour - Custom theme work".
        get
        {
            var parts = new List<string> { FormattedRate };

            if (!string.IsNullOrWhiteSpace(Description))
            {
                // Descriptions over 50 characters are cut to 47 plus "...", so the shown part is
                // at most 50 characters.
                var shortDesc = Description.Length > 50
                    ? Description[..47] + "..."
                    : Description;
                parts.Add(shortDesc);
            }

            return string.Join(" - ", parts);
        }
    }

    /// <summary>
    /// Parameterless constructor for materialization; it skips all guards and raises no event.
    /// </summary>
    private Service() : base() { }

    /// <summary>
    /// Only constructor that enforces the name and rate rules and raises ServiceCreatedEvent, so
    /// every factory and Duplicate go through it.
    /// </summary>
    private Service(ServiceId id, string name, Money rate, RateType rateType) : base(id)
    {
        Guard.NotNullOrWhiteSpace(name);
        Guard.MaxLength(name, 200);
        Guard.NotNull(rate);
        // Zero is allowed, so a free service can exist; only negative amounts are rejected.
        Guard.Require(rate.Amount >= 0, "Rate cannot be negative.");

        Name = name.Trim();
        DefaultRate = rate;
        RateType = rateType;
        // Starts with the rate type's default label; factories may then overwrite it through
        // UpdateUnitLabel.
        UnitLabel = rateType.GetDefaultUnitLabel();

        // Creation raises no version increment, unlike later updates.
        AddDomainEvent(new ServiceCreatedEvent(Id, Name, rate.Amount, rateType));
    }

    #region Factory Methods

    /// <summary>
    /// Creates a new hourly service
    /// </summary>
    public static Service CreateHourly(string name, Money hourlyRate)
    {
        return new Service(ServiceId.New(), name, hourlyRate, RateType.Hourly);
    }

    /// <summary>
    /// Creates a new fixed-price service
    /// </summary>
    public static Service CreateFixed(string name, Money fixedPrice)
    {
        return new Service(ServiceId.New(), name, fixedPrice, RateType.Fixed);
    }

    /// <summary>
    /// Creates a new per-unit service
    /// </summary>
    public static Service CreatePerUnit(string name, Money unitRate, string? unitLabel = null)
    {
        var service = new Service(ServiceId.New(), name, unitRate, RateType.PerUnit);
        if (!string.IsNullOrWhiteSpace(unitLabel))
        {
            // Applying the label after construction also raises a ServiceUpdatedEvent and bumps
            // the version, so a new per-unit service with a custom label carries two events.
            service.UpdateUnitLabel(unitLabel);
        }
        return service;
    }

    /// <summary>
    /// Creates a new service with full options
    /// </summary>
    public static Service Create(
        string name,
        Money rate,
        RateType rateType,
        string? description = null,
        string? unitLabel = null,
        CategoryId? defaultCategoryId = null,
        string? code = null,
        bool isTaxable = true)
    {
        // Optional values are applied through the update methods so their trimming and length
        // rules hold; each one set adds its own event.
        var service = new Service(ServiceId.New(), name, rate, rateType);

        if (!string.IsNullOrWhiteSpace(description))
            service.UpdateDescription(description);

        if (!string.IsNullOrWhiteSpace(unitLabel))
            service.UpdateUnitLabel(unitLabel);

        if (defaultCategoryId != null)
            service.SetDefaultCategory(defaultCategoryId);

        if (!string.IsNullOrWhiteSpace(code))
            service.UpdateCode(code);

        // Set directly rather than through SetTaxable, so no event or version change is recorded
        // for it.
        service.IsTaxable = isTaxable;

        return service;
    }

    #endregion

    #region Update Methods

    /// <summary>
    /// Updates the service name
    /// </summary>
    public void UpdateName(string name)
    {
        Guard.NotNullOrWhiteSpace(name);
        Guard.MaxLength(name, 200);

        var trimmedName = name.Trim();
        // Comparing after trimming means a whitespace-only change raises no event.
        if (Name == trimmedName)
            return;

        Name = trimmedName;
        IncrementVersion();
        AddDomainEvent(new ServiceUpdatedEvent(Id, "Name"));
    }

    /// <summary>
    /// Updates the service description
    /// </summary>
    public void UpdateDescription(string? description)
    {
        var trimmed = description?.Trim();

        // Blank input clears the description to null rather than storing an empty string.
        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 2000);

        if (Description == trimmed)
            return;

        Description = trimmed;
        IncrementVersion();
        AddDomainEvent(new ServiceUpdatedEvent(Id, "Description"));
    }

    /// <summary>
    /// Updates the rate
    /// </summary>
    public void UpdateRate(Money rate)
    {
        Guard.NotNull(rate);
        Guard.Require(rate.Amount >= 0, "Rate cannot be negative.");

        // Compares amount and currency separately, so 10 USD to 10 EUR is still a change.
        if (DefaultRate.Amount == rate.Amount && DefaultRate.Currency == rate.Currency)
            return;

        DefaultRate = rate;
        IncrementVersion();
        AddDomainEvent(new ServiceRateChangedEvent(Id, rate.Amount, RateType));
    }

    /// <summary>
    /// Updates the rate type
    /// </summary>
    public void UpdateRateType(RateType rateType)
    {
        if (RateType == rateType)
            return;

        RateType = rateType;

        // Update unit label if it's a default one
        if (string.IsNullOrWhiteSpace(UnitLabel) ||
            UnitLabel == RateType.Hourly.GetDefaultUnitLabel() ||
            UnitLabel == RateType.Fixed.GetDefaultUnitLabel() ||
            UnitLabel == RateType.PerUnit.GetDefaultUnitLabel())
        {
            UnitLabel = rateType.GetDefaultUnitLabel();
        }

        IncrementVersion();
        // Reuses the rate-changed event even though only the type changed; the amount sent is the
        // current one.
        AddDomainEvent(new ServiceRateChangedEvent(Id, DefaultRate.Amount, rateType));
    }

    /// <summary>
    /// Updates the unit label
    /// </summary>
    public void UpdateUnitLabel(string? unitLabel)
    {
        var trimmed = unitLabel?.Trim();

        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = RateType.GetDefaultUnitLabel();
        else
            Guard.MaxLength(trimmed, 50);

        if (UnitLabel == trimmed)
            return;

        UnitLabel = trimmed;
        IncrementVersion();
        AddDomainEvent(new ServiceUpdatedEvent(Id, "UnitLabel"));
    }

    /// <summary>
    /// Updates the service code
    /// </summary>
    public void UpdateCode(string? code)
    {
        var trimmed = code?.Trim();

        if (string.IsNullOrWhiteSpace(trimmed))
            trimmed = null;
        else
            Guard.MaxLength(trimmed, 50);

        if (Code == trimmed)
            return;

        Code = trimmed;
        IncrementVersion();
        AddDomainEvent(new ServiceUpdatedEvent(Id, "Code"));
    }

    /// <summary>
    /// Sets whether the service is taxable
    /// </summary>
    public void SetTaxable(bool isTaxable)
    {
        if (IsTaxable == isTaxable)
            return;

        IsTaxable = isTaxable;
        IncrementVersion();
        AddDomainEvent(new ServiceUpdatedEvent(Id, "IsTaxable"));
    }

    /// <summary>
    /// Sets the default category for income from this service
    /// </summary>
    public void SetDefaultCategory(CategoryId categoryId)
    {
        // Relies on CategoryId equality; a category can be set here but never cleared, as the
        // parameter is non-nullable.
        if (DefaultCategoryId == categoryId)
            return;

        DefaultCategoryId = categoryId;
        IncrementVersion();
        AddDomainEvent(new ServiceCategoryChangedEvent(Id, categoryId));
    }

    /// <summary>
    /// Sets the sort order
    /// </summary>
    public void SetSortOrder(int sortOrder)
    {
        Guard.Require(sortOrder >= 0, "Sort order cannot be negative.");

        if (SortOrder == sortOrder)
            return;

        SortOrder = sortOrder;
        // Sort order changes bump the version but raise no event.
        IncrementVersion();
    }

    #endregion

    #region State Methods

    /// <summary>
    /// Records usage of this service (called when used on an invoice)
    /// </summary>
    public void RecordUsage()
    {
        // Usage changes raise no event; only the version moves.
        UsageCount++;
        IncrementVersion();
    }

    /// <summary>
    /// Removes usage count (called when service usage is removed)
    /// </summary>
    public void RemoveUsage()
    {
        // The count never goes below zero; removing at zero does nothing at all.
        if (UsageCount > 0)
        {
            UsageCount--;
            IncrementVersion();
        }
    }

    /// <summary>
    /// Deactivates the service
    /// </summary>
    public void Deactivate()
    {
        if (!IsActive)
            return;

        IsActive = false;
        IncrementVersion();
        AddDomainEvent(new ServiceDeactivatedEvent(Id, Name));
    }

    /// <summary>
    /// Reactivates the service
    /// </summary>
    public void Reactivate()
    {
        if (IsActive)
            return;

        IsActive = true;
        IncrementVersion();
        AddDomainEvent(new ServiceReactivatedEvent(Id, Name));
    }

    /// <summary>
    /// Creates a duplicate of this service with a new name
    /// </summary>
    public Service Duplicate(string? newName = null)
    {
        // A blank name gives "Copy of " plus the current name, e.g. "Copy of Web Design"; the
        // given name is trimmed and checked by the constructor.
        var name = string.IsNullOrWhiteSpace(newName) ? $"Copy of {Name}" : newName;
        // Builds a separate Money instance for the copy from the same amount and currency.
        var currencyCopy = new Money(DefaultRate.Amount, DefaultRate.Currency);

        // The initializer runs after the constructor, overriding its default unit label and
        // raising no extra events beyond ServiceCreatedEvent.
        var duplicate = new Service(
            ServiceId.New(),
            name,
            currencyCopy,
            RateType)
        {
            Description = Description,
            UnitLabel = UnitLabel,
            DefaultCategoryId = DefaultCategoryId,
            SortOrder = SortOrder + 1,
            Code = null, // Don't copy code as it should be unique
            IsTaxable = IsTaxable,
            IsActive = true,
            UsageCount = 0 // Reset usage count
        };

        return duplicate;
    }

    /// <summary>
    /// Calculates the total for a given quantity
    /// </summary>
    public Money CalculateTotal(decimal quantity)
    {
        // Fixed services return the whole price and skip the quantity check, so even a negative
        // quantity is accepted here.
        if (RateType == RateType.Fixed)
        {
            return DefaultRate; // Fixed rate is the total regardless of quantity
        }

        // Guard against negative quantity
        Guard.Require(quantity >= 0, "Quantity cannot be negative.");

        // For example 12.5 hours at 80 gives 1000 in the rate's currency.
        return new Money(DefaultRate.Amount * quantity, DefaultRate.Currency);
    }

    /// <summary>
    /// Calculates the total with a custom rate (override default)
    /// </summary>
    public Money CalculateTotal(Money customRate, decimal quantity)
    {
        // Branches on this service's rate type, not on anything about the custom rate.
        if (RateType == RateType.Fixed)
        {
            return customRate; // Fixed rate is the total regardless of quantity
        }

        // Guard against negative quantity
        Guard.Require(quantity >= 0, "Quantity cannot be negative.");

        // The custom rate is not checked for a negative amount, unlike the default rate.
        return new Money(customRate.Amount * quantity, customRate.Currency);
    }

    #endregion
}
