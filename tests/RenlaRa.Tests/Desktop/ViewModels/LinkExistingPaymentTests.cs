/*
 * Checks that a failed link of a selected payment writes nothing to the loan and reports no
 * success. The loan account is created through the mediator of a fresh SQLite company file. A
 * search result is then added straight into the view model's results and marked selected. After
 * the link command runs, the loan's stored entries are read back through the mediator, and the
 * status text is checked for the word "successfully".
 */
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Transactions.Queries.GetTransactionsByAccount;
using RenlaRa.Desktop.ViewModels.Loans;
using RenlaRa.Domain.Accounts;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class LinkExistingPaymentTests
{
    [Fact]
    public async Task A_payment_that_fails_to_link_leaves_no_loan_entry_and_is_not_reported_as_linked()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var loan = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Car Loan",
            Type = AccountType.AutoLoan,
            FinancialClass = AccountType.AutoLoan.GetDefaultFinancialClass(),
            InstitutionName = "First Bank"
        }));

        // A listed payment whose transaction no longer exists cannot be linked.
        var vm = new LinkExistingPaymentViewModel(mediator, loan);
        // Polls up to 200 times, 25 ms apart (about 5 s), until the view model's account list has
        // filled. This lets its own loading finish before the results are touched and the link
        // runs.
        for (var i = 0; i < 200 && vm.Accounts.Count == 0; i++)
            await Task.Delay(25);
        // The id is a fresh Guid that was never stored, so no transaction exists behind this row.
        vm.SearchResults.Add(new TransactionSearchResultViewModel
        {
            Id = Guid.NewGuid(),
            Date = DateOnly.FromDateTime(DateTime.Today),
            PayeeName = "Car payment",
            Amount = -250m,
            IsSelected = true
        });
        await vm.LinkCommand.ExecuteAsync(null);

        var loanEntries = await mediator.Send(new GetTransactionsByAccountQuery(loan));
        Assert.Empty(loanEntries.Items);
        // StatusMessage must not contain "successfully", so the view model must not report a link
        // that did not happen.
        Assert.DoesNotContain("successfully", vm.StatusMessage);
    }
}
