/*
 * Calls the categorize handler directly on an in-memory transaction marked business under the
 * default business, asks for it to become personal, and checks both its type and its business link
 * afterwards.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Transactions.Commands.CategorizeTransaction;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Transactions;

public class CategorizeTransactionTests
{
    [Fact]
    public async Task Categorizing_a_business_transaction_as_personal_makes_it_personal()
    {
        var (transactions, _) = InMemoryStore.Create<ITransactionRepository>();
        var (categories, categoryStore) = InMemoryStore.Create<ICategoryRepository>();
        // Any category id counts as existing, so the random id passed to the command gets past the
        // handler's existence check.
        categoryStore.Answers["ExistsAsync"] = _ => true;
        var transaction = Transaction.Create(AccountId.New(), new DateOnly(2025, 4, 2), Money.USD(-60m), "Office Depot");
        transaction.SetBusinessType(BusinessType.Business, new BusinessId(BusinessId.DefaultBusinessGuid));
        await transactions.AddAsync(transaction);

        var handler = new CategorizeTransactionCommandHandler(transactions, categories, new CountingUnitOfWork(),
            NullLogger<CategorizeTransactionCommandHandler>.Instance);
        await handler.Handle(new CategorizeTransactionCommand(transaction.Id.Value, Guid.NewGuid(), BusinessType.Personal), CancellationToken.None);

        Assert.Equal(BusinessType.Personal, transaction.BusinessType);
        // Making the transaction personal also drops its business id instead of leaving the old
        // one attached.
        Assert.Null(transaction.BusinessId);
    }
}
