namespace RenlaRa.Application.Investments.Records;

/// <summary>
/// Represents an account as reported by an external broker (e.g. SnapTrade).
/// </summary>
public record ExternalBrokerAccount(
    string ExternalId,
    string Name,
    string InstitutionName,
    string? AccountType = null,
    string? Mask = null,
    decimal? TotalValue = null,
    decimal? CashBalance = null,
    string Currency = "USD");
