/*
 * Checks on a real SQLite company file that the mortgage wizard opens a loan account owing exactly
 * its loan amount.
 */
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Loans.Commands.CompleteMortgageWizard;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Loans;

public class MortgageWizardTests
{
    [Fact]
    public async Task Closing_costs_net_to_zero_so_a_new_mortgage_owes_its_loan_amount()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var closing = new DateOnly(2026, 6, 1);

        var id = await file.Mediator.Send(new CompleteMortgageWizardCommand(
            null, "Home Loan", "USD", 400000m, 6.5m, "Fixed", 360, null, closing, closing.AddMonths(1),
            "Lender", null, null, null, null, null, false, null, 400000m,
            [new ClosingCostEntry("Origination", 3000m, "Loan Fees"), new ClosingCostEntry("Appraisal", 2000m, "Loan Fees")],
            false, null, null));

        var account = await file.Mediator.Send(new GetAccountByIdQuery(id));
        // Closing costs of 3000 and 2000 total 5000, yet the account must show -400000: the loan
        // amount as a negative balance, with nothing added.
        Assert.Equal(-400000m, account!.CurrentBalance);
    }
}
