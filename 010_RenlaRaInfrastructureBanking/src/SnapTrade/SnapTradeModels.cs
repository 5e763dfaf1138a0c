using System.Text.Json.Serialization;

namespace RenlaRa.Infrastructure.Banking.SnapTrade;

// Written from the callers (SnapTradeAdapter and the Desktop's SnapTradeSyncService); the JSON
// names follow the SnapTrade REST API's field names.

/// <summary>
/// Settings of the SnapTrade client, bound from "Banking:SnapTrade".
/// </summary>
public class SnapTradeOptions
{
    public const string SectionName = "Banking:SnapTrade";

    public string ClientId { get; set; } = string.Empty;

    public string ConsumerSecret { get; set; } = string.Empty;

    /// <summary>
    /// Address the endpoints are appended to; it must end at the /api/v1 prefix that is signed.
    /// </summary>
    public string BaseUrl { get; set; } = "https://api.snaptrade.com/api/v1";

    public int TimeoutSeconds { get; set; } = 60;
}

public record SnapTradeLoginResponse
{
    [JsonPropertyName("redirectURI")]
    public string? RedirectUri { get; init; }
}

public record SnapTradeErrorResponse
{
    [JsonPropertyName("detail")]
    public string? ErrorMessage { get; init; }
}

/// <summary>A brokerage account of the SnapTrade user.</summary>
public record SnapTradeAccount
{
    [JsonPropertyName("id")]
    public string Id { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("number")]
    public string? Number { get; init; }

    [JsonPropertyName("institution_name")]
    public string? InstitutionName { get; init; }

    [JsonPropertyName("balance")]
    public SnapTradeBalance? Balance { get; init; }

    [JsonPropertyName("meta")]
    public SnapTradeAccountMeta? Meta { get; init; }
}

/// <summary>Descriptive fields of an account; Type is the brokerage's account type (e.g. "TFSA").</summary>
public record SnapTradeAccountMeta
{
    [JsonPropertyName("type")]
    public string? Type { get; init; }
}

public record SnapTradeBalance
{
    [JsonPropertyName("total")]
    public SnapTradeAmount? Total { get; init; }

    [JsonPropertyName("cash")]
    public SnapTradeAmount? Cash { get; init; }
}

public record SnapTradeAmount
{
    [JsonPropertyName("amount")]
    public decimal? Amount { get; init; }

    [JsonPropertyName("currency")]
    public string? Currency { get; init; }
}

/// <summary>A position in one account; Symbol.Symbol is the security itself.</summary>
public record SnapTradePosition
{
    [JsonPropertyName("symbol")]
    public SnapTradePositionSymbol? Symbol { get; init; }

    [JsonPropertyName("units")]
    public decimal TotalUnits { get; init; }

    [JsonPropertyName("price")]
    public decimal Price { get; init; }

    [JsonPropertyName("average_purchase_price")]
    public decimal? AveragePurchasePrice { get; init; }
}

public record SnapTradePositionSymbol
{
    [JsonPropertyName("symbol")]
    public SnapTradeSymbol? Symbol { get; init; }
}

public record SnapTradeSymbol
{
    [JsonPropertyName("symbol")]
    public string? Symbol { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }

    [JsonPropertyName("type")]
    public SnapTradeSecurityType? Type { get; init; }
}

public record SnapTradeSecurityType
{
    [JsonPropertyName("code")]
    public string? Code { get; init; }
}
