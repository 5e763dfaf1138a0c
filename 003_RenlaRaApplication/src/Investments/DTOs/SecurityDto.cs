using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// DTO for security display
/// </summary>
public record SecurityDto
{
    public Guid Id { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public SecurityType Type { get; init; }
    public string? Exchange { get; init; }
    public int DecimalPlaces { get; init; }
    public bool IsActive { get; init; }

    // Last quote information
    public decimal? LastPrice { get; init; }
    /// <summary>
    /// Defaults to "USD" when no currency is assigned, so it is never empty.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    public DateTime? LastPriceDate { get; init; }

    // Price change information
    public decimal? PreviousClosePrice { get; init; }
    /// <summary>
    /// Nullable because a change needs both a last price and a previous close.
    /// </summary>
    public decimal? PriceChange { get; init; }
    /// <summary>
    /// Held as its own value, so whether it is a fraction or a whole-number percent depends on what
    /// fills it.
    /// </summary>
    public decimal? PriceChangePercent { get; init; }

    // For identifying fields
    public string? Cusip { get; init; }

    public string? Notes { get; init; }

    // For UI display
    public bool IsInUse { get; init; }

    /// <summary>
    /// Gets the display name for this security
    /// </summary>
    public string DisplayName => $"{Symbol} - {Name}";

    /// <summary>
    /// Gets the type display name
    /// </summary>
    public string TypeDisplayName => Type.GetDisplayName();

    /// <summary>
    /// Indicates whether this security can be deleted
    /// </summary>
    public bool CanDelete => !IsInUse;
}

/// <summary>
/// Simplified DTO for dropdowns and lookups
/// </summary>
public record SecuritySummaryDto
{
    public Guid Id { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public SecurityType Type { get; init; }
    public string? Exchange { get; init; }
}
