namespace RenlaRa.Application.Customers.DTOs;

/// <summary>
/// Customer entry for pickers and filters.
/// </summary>
public record CustomerLookupDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Address { get; init; }
    public bool IsActive { get; init; }
}
