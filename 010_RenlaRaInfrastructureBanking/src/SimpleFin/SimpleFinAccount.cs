/*
 * Plain classes that System.Text.Json fills from a SimpleFIN accounts response. Each account holds
 * an optional organization and an optional list of transactions, and the attributes map the wire's
 * lowercase and hyphenated keys onto these properties.
 */
using System.Text.Json.Serialization;

namespace RenlaRa.Infrastructure.Banking.SimpleFin;

/// <summary>One account of GET /accounts (SimpleFIN protocol). Amounts come as decimal strings.</summary>
public class SimpleFinAccount
{
    [JsonPropertyName("org")]
    public SimpleFinOrganization? Org { get; set; }

    /// <summary>
    /// Stays an empty string, not null, when the payload has no "id".
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The deserializer only sets properties present in the JSON, so an account sent without
    /// "currency" keeps "USD".
    /// </summary>
    [JsonPropertyName("currency")]
    public string Currency { get; set; } = "USD";

    [JsonPropertyName("balance")]
    public string Balance { get; set; } = string.Empty;

    /// <summary>
    /// The hyphenated key cannot match a C# name, so this attribute is what binds it; an absent
    /// field leaves null.
    /// </summary>
    [JsonPropertyName("available-balance")]
    public string? AvailableBalance { get; set; }

    /// <summary>Unix seconds.</summary>
    [JsonPropertyName("balance-date")]
    public long BalanceDate { get; set; }

    /// <summary>
    /// Null when the response has no "transactions" key, which is not the same as an empty list.
    /// </summary>
    [JsonPropertyName("transactions")]
    public List<SimpleFinTransaction>? Transactions { get; set; }
}

/// <summary>The institution an account belongs to.</summary>
public class SimpleFinOrganization
{
    [JsonPropertyName("domain")]
    public string? Domain { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>One transaction of an account; Posted is Unix seconds (0 while pending).</summary>
public class SimpleFinTransaction
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("posted")]
    public long Posted { get; set; }

    [JsonPropertyName("amount")]
    public string Amount { get; set; } = string.Empty;

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("payee")]
    public string? Payee { get; set; }

    [JsonPropertyName("memo")]
    public string? Memo { get; set; }

    /// <summary>
    /// Reads as false when the field is missing.
    /// </summary>
    [JsonPropertyName("pending")]
    public bool Pending { get; set; }
}
