using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Command to remove linked accounts from a bank connection by their IDs.
/// </summary>
public record RemoveLinkedAccountsCommand(
    Guid BankConnectionId,
    IReadOnlyList<Guid> LinkedAccountIds,
    bool DisableOnly = false) : ICommand<RemoveLinkedAccountsResult>;

/// <summary>
/// Result of removing linked accounts.
/// </summary>
public record RemoveLinkedAccountsResult(
    bool Success,
    int RemovedCount = 0,
    string? ErrorMessage = null)
{
    /// <summary>
    /// RemovedCount is only meaningful on success; a failure always reports zero.
    /// </summary>
    public static RemoveLinkedAccountsResult Ok(int removedCount) =>
        new(true, removedCount);

    public static RemoveLinkedAccountsResult Failed(string errorMessage) =>
        new(false, 0, errorMessage);
}
