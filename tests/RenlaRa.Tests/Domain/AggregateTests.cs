/*
 * Exercises three domain aggregates directly, without persistence: event recording on Account,
 * splitting a Transaction, and price updates on a Security. Each test calls the aggregate's
 * methods in a set order, then checks the resulting state or the exception thrown.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Events;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Transactions;
using Xunit;

namespace RenlaRa.Tests.Domain;

public class AggregateTests
{
    private static readonly DateOnly Yesterday = DateOnly.FromDateTime(DateTime.Today).AddDays(-1);

    [Fact]
    public void Account_records_its_events_until_they_are_cleared()
    {
        var account = Account.CreateChecking("Chase", Money.USD(100m), Yesterday);
        account.UpdateBalance(Money.USD(75.25m));

        // Events are expected in call order: first the creation, then the balance change carrying
        // the new 75.25 balance.
        Assert.Collection(account.DomainEvents,
            e => Assert.IsType<AccountCreatedEvent>(e),
            e => Assert.Equal(Money.USD(75.25m), Assert.IsType<AccountBalanceChangedEvent>(e).NewBalance));
        Assert.Equal(Money.USD(75.25m), account.CurrentBalance);

        account.ClearDomainEvents();

        Assert.Empty(account.DomainEvents);
    }

    [Fact]
    public void Split_must_sum_to_the_transaction_amount()
    {
        var groceries = CategoryId.New();
        var household = CategoryId.New();

        var ok = Transaction.Create(AccountId.New(), Yesterday, Money.USD(-100m), "Costco");
        // -30 plus -70 equals the -100 amount exactly, so the conversion is accepted with two
        // parts.
        ok.ConvertToSplit([(Money.USD(-30m), groceries, null), (Money.USD(-70m), household, null)]);
        Assert.True(ok.IsSplit);
        Assert.Equal(2, ok.Splits.Count);

        var bad = Transaction.Create(AccountId.New(), Yesterday, Money.USD(-100m), "Costco");
        // -30 plus -69.99 is -99.99, one cent short of -100, which the conversion must refuse.
        Assert.Throws<InvalidOperationException>(() =>
            bad.ConvertToSplit([(Money.USD(-30m), groceries, null), (Money.USD(-69.99m), household, null)]));
    }

    [Fact]
    public void An_older_price_goes_to_history_and_leaves_the_current_price()
    {
        var acme = Security.CreateStock("ACME", "Acme Corp");
        var today = DateTime.Today;
        acme.UpdatePrice(Money.USD(120m), today);
        // A price dated three days before the current one is kept in history but does not replace
        // the 120 price; both updates count as history entries.
        acme.UpdatePrice(Money.USD(90m), today.AddDays(-3));

        Assert.Equal(Money.USD(120m), acme.LastPrice);
        Assert.Equal(today, acme.LastPriceDate);
        Assert.Equal(2, acme.PriceHistoryEntries.Count);

        // Same date as the current price, so the newer value replaces it.
        acme.UpdatePrice(Money.USD(125m), today);
        Assert.Equal(Money.USD(125m), acme.LastPrice);
    }
}
