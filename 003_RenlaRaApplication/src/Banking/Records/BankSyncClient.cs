namespace RenlaRa.Application.Banking.Records;

/// <summary>A raw downloaded transaction, before canonicalization.</summary>
public record ExternalTransaction(
    string ExternalId,
    DateTime Date,
    decimal Amount,
    string PayeeName,
    string? MerchantName = null,
    string? Category = null,
    bool IsPending = false,
    string? CheckNumber = null,
    string? AccountId = null,
    string? Memo = null);

/// <summary>
/// The result of an investment-account sync: securities, holdings, investment transactions
/// and, optionally, accounts.
/// </summary>
public record InvestmentSyncResult(
    IReadOnlyList<ExternalSecurity> Securities,
    IReadOnlyList<ExternalHolding> Holdings,
    IReadOnlyList<ExternalInvestmentTransaction> Transactions,
    IReadOnlyList<ExternalAccount>? Accounts = null)
{
    /// <summary>
    /// A new instance on every read, with Accounts null rather than an empty list, so callers must
    /// treat null as "no accounts returned".
    /// </summary>
    public static InvestmentSyncResult Empty => new([], [], [], null);
}

/// <summary>
/// Result of a provider link-token request. Failures are returned as a value, not thrown.
/// </summary>
public record LinkTokenResult(
    bool Success,
    string? LinkToken = null,
    string? ErrorMessage = null,
    DateTime? Expiration = null)
{
    /// <summary>
    /// The success path never carries an error message, so ErrorMessage is null exactly when
    /// Success is true.
    /// </summary>
    public static LinkTokenResult Succeeded(string linkToken, DateTime? expiration = null) =>
        new(true, linkToken, null, expiration);

    /// <summary>
    /// Failure carries no token or expiration; callers should check Success before reading
    /// LinkToken.
    /// </summary>
    public static LinkTokenResult Failed(string errorMessage) =>
        new(false, null, errorMessage, null);
}

/// <summary>
/// Result of exchanging a provider public token for an item.
/// </summary>
public record TokenExchangeResult(
    bool Success,
    string? AccessToken = null,
    string? ItemId = null,
    string? ErrorMessage = null)
{
    /// <summary>
    /// Both the access token and the item id are set together, so a successful exchange always has
    /// both.
    /// </summary>
    public static TokenExchangeResult Succeeded(string accessToken, string itemId) =>
        new(true, accessToken, itemId, null);

    /// <summary>
    /// On failure AccessToken and ItemId are both null.
    /// </summary>
    public static TokenExchangeResult Failed(string errorMessage) =>
        new(false, null, null, errorMessage);
}
