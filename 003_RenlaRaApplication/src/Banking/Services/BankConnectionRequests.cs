/*
 * Carries the outcome of validating a token, including discovered accounts and an access token.
 * Also carries a per-account choice of mapping an external account to an existing or new internal
 * account.
 */
namespace RenlaRa.Application.Banking.Services;

public class TokenValidationResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public TokenErrorType? ErrorType { get; set; }
    public IReadOnlyList<DiscoveredBankAccount> Accounts { get; set; } = Array.Empty<DiscoveredBankAccount>();
    public string? AccessToken { get; set; }
}

public class AccountMappingInfo
{
    public string ExternalAccountId { get; set; } = string.Empty;
    public Guid? InternalAccountId { get; set; }
    public string? NewAccountName { get; set; }
    public bool CreateNewAccount { get; set; }
    /// <summary>
    /// EnableSync starts as true, so a mapping turns sync on unless it is explicitly set to false.
    /// </summary>
    public bool EnableSync { get; set; } = true;
}
