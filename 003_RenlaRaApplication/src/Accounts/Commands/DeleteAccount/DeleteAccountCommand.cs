using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.DeleteAccount;

/// <summary>
/// Command to delete an account.
/// By default, archives the account. Use ForceHardDelete to permanently remove.
/// </summary>
public record DeleteAccountCommand(Guid Id, bool ForceHardDelete = false) : ICommand<DeleteAccountResult>;

/// <summary>
/// Result of delete account operation.
/// </summary>
public record DeleteAccountResult(
    bool Success,
    bool WasHardDeleted,
    bool WasArchived,
    int TransactionCount,
    string? Message);
