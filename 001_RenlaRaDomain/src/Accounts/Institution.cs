using System.Linq;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Financial institution (bank) reference data.
/// Immutable value object containing institution identification.
/// </summary>
public record Institution : ValueObject
{
    public string Name { get; init; }
    public string? RoutingNumber { get; init; }
    public string? Website { get; init; }
    public string? Phone { get; init; }

    // Private constructor for EF Core
    private Institution()
    {
        Name = string.Empty;
    }
    
    public Institution(string name, string? routingNumber = null, string? website = null, string? phone = null)
    {
        // The name is not checked here, unlike Create, so an empty name can reach this
        // constructor.
        Name = name;
        RoutingNumber = routingNumber;
        Website = website;
        Phone = phone;
    }

    /// <summary>
    /// Validates routing number format (ABA standard).
    /// </summary>
    public bool HasValidRoutingNumber => 
        RoutingNumber is null || (RoutingNumber.Length == 9 && RoutingNumber.All(char.IsDigit));
    
    public static Institution Create(string name)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        return new Institution(name, null, null, null);
    }

    public override string ToString() => Name;
}
