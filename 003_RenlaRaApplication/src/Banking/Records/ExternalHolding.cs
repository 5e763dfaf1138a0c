namespace RenlaRa.Application.Banking.Records;

/// <summary>
/// A position in a security held in an external investment account, as reported by the
/// institution, with its quantity, cost basis, price and value.
/// </summary>
public record ExternalHolding(
    string AccountExternalId,
    string SecurityExternalId,
    decimal Quantity,
    decimal CostBasis,
    decimal InstitutionPrice,
    decimal InstitutionValue,
    decimal? VestedQuantity = null,
    decimal? VestedValue = null,
    string CurrencyCode = "USD");
