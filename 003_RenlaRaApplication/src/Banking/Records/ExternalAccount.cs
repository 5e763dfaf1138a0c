namespace RenlaRa.Application.Banking.Records;

/// <summary>
///     Represents an account from an external system (Plaid, bank APIs, etc.)
/// </summary>
/// <param name="ExternalId">Unique identifier in the external system</param>
/// <param name="Name">Account name</param>
/// <param name="Balance">Current balance</param>
/// <param name="AccountType">Account type (checking, savings, credit, etc.)</param>
/// <param name="MaskedNumber">Masked account number (last 4 digits)</param>
/// <param name="Currency">Currency code</param>
/// <param name="InstitutionName">Financial institution name</param>
/// <param name="BalanceDate">When the balance was last updated</param>
public record ExternalAccount(
    string ExternalId,
    string Name,
    decimal Balance,
    string AccountType,
    string? MaskedNumber = null,
    string? Currency = "USD",
    string? InstitutionName = null,
    DateTime? BalanceDate = null);
