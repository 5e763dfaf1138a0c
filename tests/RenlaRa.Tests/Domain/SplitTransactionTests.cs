/*
 * Checks that a split transaction refuses an amount change before touching any state.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using Xunit;

namespace RenlaRa.Tests.Domain;

public class SplitTransactionTests
{
    [Fact]
    public void Changing_the_amount_of_a_split_transaction_is_refused_and_leaves_it_unchanged()
    {
        var transaction = Transaction.Create(AccountId.New(), DateOnly.FromDateTime(DateTime.Today), Money.USD(-100m), "Costco");
        transaction.ConvertToSplit([(Money.USD(-30m), CategoryId.New(), null), (Money.USD(-70m), CategoryId.New(), null)]);
        var version = transaction.Version;

        // -120 would no longer match the -30 and -70 splits; after the throw, the amount, original
        // amount and version must all be as they were before the call.
        Assert.Throws<InvalidOperationException>(() => transaction.UpdateAmount(Money.USD(-120m)));

        Assert.Equal(Money.USD(-100m), transaction.Amount);
        Assert.Null(transaction.OriginalAmount);
        Assert.Equal(version, transaction.Version);
    }
}
