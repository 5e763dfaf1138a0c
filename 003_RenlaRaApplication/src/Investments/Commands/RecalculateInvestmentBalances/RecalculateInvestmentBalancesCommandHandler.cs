/*
 * Handles the recalculate-balances request by passing it straight to the investment balance
 * service and returning that service's integer result unchanged; the handler keeps no state of its
 * own.
 */
using MediatR;
using RenlaRa.Application.Investments.Services;

namespace RenlaRa.Application.Investments.Commands.RecalculateInvestmentBalances;

public class RecalculateInvestmentBalancesCommandHandler : IRequestHandler<RecalculateInvestmentBalancesCommand, int>
{
    private readonly IInvestmentBalanceService _investmentBalanceService;

    public RecalculateInvestmentBalancesCommandHandler(IInvestmentBalanceService investmentBalanceService)
    {
        _investmentBalanceService = investmentBalanceService;
    }

    public async Task<int> Handle(RecalculateInvestmentBalancesCommand request, CancellationToken cancellationToken)
    {
        // The cancellation token is forwarded so the service's work can be cancelled along with
        // the request.
        return await _investmentBalanceService.RecalculateAllBalancesAsync(cancellationToken);
    }
}
