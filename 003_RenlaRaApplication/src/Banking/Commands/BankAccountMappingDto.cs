/*
 * Carries one external bank account's details along with the choice to link it to an internal
 * account or create a new one.
 */
namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// When not given, the currency is USD, sync is enabled and no new account is created.
/// </summary>
public record BankAccountMappingDto(
    string ExternalAccountId,
    string AccountName,
    string AccountType,
    string? Subtype = null,
    string? Mask = null,
    string CurrencyCode = "USD",
    decimal? Balance = null,
    Guid? InternalAccountId = null,
    bool CreateNewAccount = false,
    string? NewAccountName = null,
    bool EnableSync = true);
