namespace RenlaRa.Application.Customers.DTOs;

/// <summary>
/// Customer counts and receivables for the customers page header.
/// </summary>
public record CustomerSummaryDto
{
    public int TotalCustomers { get; init; }
    public int ActiveCustomers { get; init; }
    public int InactiveCustomers { get; init; }
    public decimal TotalOutstandingAR { get; init; }
    public IReadOnlyList<TopCustomerDto> TopCustomers { get; init; } = Array.Empty<TopCustomerDto>();
}

/// <summary>
/// A customer ranked by revenue in the customer summary.
/// </summary>
public record TopCustomerDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public decimal TotalRevenue { get; init; }
}
