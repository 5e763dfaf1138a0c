using MediatR;

namespace RenlaRa.Application.Investments.Commands.RecalculateInvestmentBalances;

/// <summary>
/// Command to recalculate the cached balances of all investment accounts
/// </summary>
public record RecalculateInvestmentBalancesCommand : IRequest<int>;
