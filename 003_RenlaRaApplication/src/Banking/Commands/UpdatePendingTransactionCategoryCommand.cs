using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Updates the category assignment for a pending bank transaction.
/// </summary>
public record UpdatePendingTransactionCategoryCommand(
    Guid PendingTransactionId,
    Guid? CategoryId,
    bool IsTransfer = false,
    Guid? TransferAccountId = null,
    Guid? TransferMatchTransactionId = null
) : ICommand<bool>;
