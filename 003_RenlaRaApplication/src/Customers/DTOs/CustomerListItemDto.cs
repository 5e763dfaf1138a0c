/*
 * Holds one customer row for list views, with contact fields, status and receivables.
 */
namespace RenlaRa.Application.Customers.DTOs;

/// <summary>
/// Customer row for list views.
/// </summary>
public record CustomerListItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public bool IsActive { get; init; }
    public string Summary { get; init; } = string.Empty;
    /// <summary>
    /// Unlike in CustomerDto, this balance is not nullable, so an unset value reads as zero.
    /// </summary>
    public decimal OutstandingBalance { get; init; }
    public DateOnly? LastInvoiceDate { get; init; }
    public DateTime ModifiedAt { get; init; }
}
