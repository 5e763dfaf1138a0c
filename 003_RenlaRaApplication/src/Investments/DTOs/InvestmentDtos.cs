using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Request to create a new security.
/// </summary>
public record CreateSecurityRequest
{
    /// <summary>
    /// Empty by default, so a missing symbol reaches validation as an empty string rather than
    /// null.
    /// </summary>
    public string Symbol { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public SecurityType Type { get; init; }
    public string? Exchange { get; init; }
    /// <summary>
    /// Null when the caller gives no precision for the new security.
    /// </summary>
    public int? DecimalPlaces { get; init; }
}

/// <summary>
/// Request to update a security's basic info.
/// </summary>
public record UpdateSecurityRequest
{
    public string Name { get; init; } = string.Empty;
    public string? Exchange { get; init; }
    public string? Notes { get; init; }
}

/// <summary>
/// Request to update a security's price.
/// </summary>
public record UpdatePriceRequest
{
    public Guid SecurityId { get; init; }
    public decimal Price { get; init; }
    /// <summary>
    /// Defaults to USD when the caller sends no currency.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    /// <summary>
    /// Null when the request carries no price date.
    /// </summary>
    public DateTime? PriceDate { get; init; }
}

/// <summary>
/// DTO for wallet connection.
/// </summary>
public record WalletConnectionDto
{
    public Guid Id { get; init; }
    public string Address { get; init; } = string.Empty;
    public BlockchainNetwork Chain { get; init; }
    /// <summary>
    /// Carried beside Chain as a separate display string.
    /// </summary>
    public string ChainName { get; init; } = string.Empty;
    public string? Label { get; init; }
    public Guid AccountId { get; init; }
    public DateTime? LastSyncDate { get; init; }
    public string? LastError { get; init; }
    public bool IsEnabled { get; init; }
}
