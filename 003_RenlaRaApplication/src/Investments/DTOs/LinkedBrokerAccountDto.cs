/*
 * Immutable data carriers for investment features: a broker account summary with derived link
 * status and display label, a per-date price bar, and a price-history result whose success needs
 * both no error and some data.
 */
namespace RenlaRa.Application.Investments.DTOs;

public record LinkedBrokerAccountDto
{
    public Guid Id { get; init; }
    public string ExternalAccountId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string AccountType { get; init; } = string.Empty;
    public string? Mask { get; init; }
    public string CurrencyCode { get; init; } = "USD";
    public Guid? InternalAccountId { get; init; }
    public bool IsEnabled { get; init; }
    public DateTime? LastSyncDate { get; init; }
    public decimal? TotalValue { get; init; }
    public decimal? CashBalance { get; init; }

    /// <summary>
    /// Linked only means an internal account id is set, independent of IsEnabled.
    /// </summary>
    public bool IsLinked => InternalAccountId.HasValue;
    /// <summary>
    /// A non-empty Mask is appended in parentheses, e.g. "Checking" with "1234" gives "Checking
    /// (1234)"; a null or empty Mask yields Name alone.
    /// </summary>
    public string DisplayName => !string.IsNullOrEmpty(Mask) ? $"{Name} ({Mask})" : Name;
}

public record HistoricalPricePointDto(
    DateOnly Date,
    decimal Open,
    decimal High,
    decimal Low,
    decimal Close,
    long Volume);

public record HistoricalDataResult
{
    public List<HistoricalPricePointDto> Prices { get; init; } = [];
    public string? Error { get; init; }
    /// <summary>
    /// An empty price list counts as failure even when Error is null.
    /// </summary>
    public bool Success => Error == null && Prices.Count > 0;
    public string Summary { get; init; } = string.Empty;
}
