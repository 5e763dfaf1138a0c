namespace RenlaRa.Application.Banking.Records;

/// <summary>
/// An investment transaction imported from an external brokerage or retirement source,
/// tied to an account and a security by their external ids.
/// </summary>
public record ExternalInvestmentTransaction(
    string ExternalId,
    string AccountExternalId,
    string SecurityExternalId,
    DateOnly Date,
    string Name,
    string Type,
    string? Subtype = null,
    decimal Quantity = 0m,
    decimal Price = 0m,
    decimal Amount = 0m,
    decimal? Fees = null,
    string CurrencyCode = "USD");
