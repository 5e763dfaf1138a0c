using MediatR;

namespace RenlaRa.Application.Investments.Commands.DeleteInvestmentTransaction;

/// <summary>
/// Command for deleting an investment transaction.
/// </summary>
/// <param name="TransactionId">The transaction's unique identifier</param>
public record DeleteInvestmentTransactionCommand(Guid TransactionId) : IRequest<bool>;
