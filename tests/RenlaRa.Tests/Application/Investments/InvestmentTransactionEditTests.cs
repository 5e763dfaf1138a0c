/*
 * Checks that editing a sale's price through UpdateInvestmentTransactionCommandHandler leaves the
 * holding's shares and cost as they were. Every dependency is an InMemoryStore repository or a
 * CountingUnitOfWork. The handler is built directly, so no service provider is involved.
 */
using RenlaRa.Application.Investments.Commands.UpdateInvestmentTransaction;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Investments;

public class InvestmentTransactionEditTests
{
    [Fact]
    public async Task Editing_a_sells_price_reverses_the_original_sale_and_keeps_the_holdings_cost()
    {
        var (securities, _) = InMemoryStore.Create<ISecurityRepository>();
        var (holdings, holdingStore) = InMemoryStore.Create<IHoldingRepository>();
        var (transactions, _) = InMemoryStore.Create<IInvestmentTransactionRepository>();
        var (balances, balanceStore) = InMemoryStore.Create<IInvestmentBalanceService>();
        // The balance recalculation answers 0, so the handler can finish without real cash
        // balances.
        balanceStore.Answers["RecalculateAndSaveBalanceAsync"] = _ => 0m;

        var accountId = AccountId.New();
        var security = Security.Create("ABC", "ABC Corp", SecurityType.Equity);
        await securities.AddAsync(security);
        // 10 shares bought for 100, then 5 sold at 10 for 50: 5 shares costing 50 remain.
        var holding = Holding.Create(accountId, security.Id, 10, Money.USD(100));
        holding.Sell(5, Money.USD(50));
        // Whatever account and security are asked for, the handler gets this same holding object,
        // so the asserts read the state the handler left on it.
        holdingStore.Answers["GetByAccountAndSecurityAsync"] = _ => holding;
        var sale = InvestmentTransaction.CreateSell(accountId, security.Id, new DateOnly(2025, 3, 1), 5, 10);
        await transactions.AddAsync(sale);

        var handler = new UpdateInvestmentTransactionCommandHandler(securities, holdings, transactions, balances, new CountingUnitOfWork());
        // The user corrects the sale price from 10 to 20; the shares sold stay the same.
        await handler.Handle(new UpdateInvestmentTransactionCommand
        {
            TransactionId = sale.Id.Value,
            Date = new DateOnly(2025, 3, 1),
            SecurityId = security.Id.Value,
            Action = InvestmentAction.Sell,
            Shares = 5,
            PricePerShare = 20,
        }, CancellationToken.None);

        // Reversing the sale puts 5 shares back, giving 10 costing 100. Selling 5 again leaves 5
        // costing 50, the same as before the edit.
        Assert.Equal(5, holding.Shares);
        Assert.Equal(50m, holding.CostBasis.Amount);
    }
}
