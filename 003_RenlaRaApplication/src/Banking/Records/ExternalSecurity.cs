namespace RenlaRa.Application.Banking.Records;

/// <summary>
/// A security referenced by imported holdings and investment transactions, with its
/// identifiers, type and last known closing price.
/// </summary>
public record ExternalSecurity(
    string ExternalId,
    string Name,
    string Ticker,
    string? ISIN = null,
    string? CUSIP = null,
    string? SEDOL = null,
    string SecurityType = "other",
    decimal ClosePrice = 0m,
    DateTime? ClosePriceDate = null,
    string CurrencyCode = "USD",
    bool IsPrivateFund = false);
