/*
 * Immutable record for an order offered as a candidate, with its order number, dates, totals, item
 * lines, shipping, integer score and reason and warning lists. Each line in Items is a
 * TransactionAmazonMatchItem.
 */
namespace RenlaRa.Application.Amazon.DTOs;

public record TransactionAmazonMatchCandidate
{
    public Guid OrderId             { get; init; }
    public string AmazonOrderNumber { get; init; } = null!;
    public DateOnly ShipDate        { get; init; }
    public DateOnly OrderDate       { get; init; }
    public decimal GrandTotal       { get; init; }
    public int ItemCount            { get; init; }
    public string? ItemsSummary     { get; init; }

    /// <summary>
    /// Defaults to an empty array, so code can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<TransactionAmazonMatchItem> Items { get; init; } =
        Array.Empty<TransactionAmazonMatchItem>();

    public decimal ShippingTotal   { get; init; }
    public int Score               { get; init; }

    /// <summary>
    /// Like Items, both text lists start empty when not set.
    /// </summary>
    public IReadOnlyList<string> MatchReasons { get; init; } =
        Array.Empty<string>();

    public IReadOnlyList<string> Warnings { get; init; } =
        Array.Empty<string>();
    /// <summary>
    /// Defaults to false when not set.
    /// </summary>
    public bool IsRefundMatch { get; init; }
    /// <summary>
    /// Nullable, so it stays null unless an initializer sets it.
    /// </summary>
    public Guid? ChargeId { get; init; }
}
