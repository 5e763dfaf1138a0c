namespace RenlaRa.Application.Customers.DTOs;

/// <summary>
/// Postal address as shown to the user, with its formatted forms.
/// </summary>
public record AddressDto
{
    public string Line1 { get; init; } = string.Empty;
    public string? Line2 { get; init; }
    public string City { get; init; } = string.Empty;
    public string State { get; init; } = string.Empty;
    public string PostalCode { get; init; } = string.Empty;
    public string Country { get; init; } = string.Empty;
    public string FormattedSingleLine { get; init; } = string.Empty;
    public string FormattedMultiLine { get; init; } = string.Empty;
}

/// <summary>
/// Postal address as entered in a create or update request.
/// </summary>
public record AddressRequest
{
    public string? Line1 { get; init; }
    public string? Line2 { get; init; }
    public string? City { get; init; }
    public string? State { get; init; }
    public string? PostalCode { get; init; }
    public string? Country { get; init; }
}
