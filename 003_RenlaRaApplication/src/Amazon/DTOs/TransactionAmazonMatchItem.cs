/*
 * Immutable record for one order line: product title, quantity, line total and optional category
 * data.
 */
namespace RenlaRa.Application.Amazon.DTOs;

public record TransactionAmazonMatchItem
{
    public Guid ItemId { get; init; }
    public string ProductTitle { get; init; } = null!;
    public int Quantity { get; init; }
    public decimal LineTotal { get; init; }
    /// <summary>
    /// All three category fields are nullable and stay null when not set.
    /// </summary>
    public Guid? CategoryId { get; init; }
    public string? CategoryName { get; init; }
    public string? AmazonCategory { get; init; }
}
