using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Transactions.Commands.UpdateTransaction;

/// <summary>
/// Command to update all editable fields of an existing transaction.
/// </summary>
public record UpdateTransactionCommand(
	Guid Id,
	UpdateTransactionRequest Request,
	bool AllowReconciledModification = false) : ICommand<Unit>;
