/*
 * Holds a property's details as an immutable record: members are set once in an object
 * initializer, records compare by value, and a change means making a copy with a with expression.
 */
namespace RenlaRa.Domain.Accounts.TypeData;

public record RealEstateData
{
    public string PropertyType { get; init; } = "SingleFamily";
    /// <summary>
    /// The null-forgiving default leaves Address, City, State and Zip null until an initializer
    /// sets them, and nothing here checks that one did.
    /// </summary>
    public string Address { get; init; } = null!;
    public string City { get; init; } = null!;
    public string State { get; init; } = null!;
    public string Zip { get; init; } = null!;
    public string Country { get; init; } = "US";
    public DateOnly? PurchaseDate { get; init; }
    public decimal? PurchasePrice { get; init; }
    /// <summary>
    /// Not nullable, so an unset estimate reads as 0 rather than null.
    /// </summary>
    public decimal EstimatedValue { get; init; }
    public DateOnly? LastAppraisalDate { get; init; }
    public int? SquareFeet { get; init; }
    public int? Bedrooms { get; init; }
    public decimal? Bathrooms { get; init; }
    public int? YearBuilt { get; init; }
    public decimal? LotSizeAcres { get; init; }
    public decimal? PropertyTax { get; init; }
    public decimal? InsuranceAnnual { get; init; }
    public decimal? HoaFeesAnnual { get; init; }
    public Guid? LinkedMortgageAccountId { get; init; }
    public string TenantStatus { get; init; } = "OwnerOccupied";
    public decimal? RentalIncome { get; init; }
    public string? ParcelNumber { get; init; }
    public string? Zoning { get; init; }
}
