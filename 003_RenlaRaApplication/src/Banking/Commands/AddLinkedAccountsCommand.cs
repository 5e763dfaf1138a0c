using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Adds linked accounts to an existing bank connection, keeping the accounts already linked to it.
/// </summary>
/// <param name="BankConnectionId">Id of the existing bank connection.</param>
/// <param name="AccountMappings">The accounts to link, created or skipped.</param>
public record AddLinkedAccountsCommand(
    Guid BankConnectionId,
    IReadOnlyList<BankAccountMappingDto> AccountMappings) : ICommand<AddLinkedAccountsResult>;

/// <summary>
/// Result of adding linked accounts to a bank connection.
/// </summary>
public record AddLinkedAccountsResult(
    bool Success,
    IReadOnlyList<Guid>? NewLinkedAccountIds = null,
    IReadOnlyList<Guid>? CreatedInternalAccountIds = null,
    IReadOnlyDictionary<string, Guid>? ExternalToLinkedAccountIdMap = null,
    string? ErrorMessage = null)
{
    public static AddLinkedAccountsResult Failed(string errorMessage) =>
        new(false, ErrorMessage: errorMessage);
}
