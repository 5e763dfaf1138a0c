/*
 * Checks editing behaviour in a transaction row and in the transaction editor. The first test
 * loads a stored transfer into a row view model. It checks that toggling business marks the row
 * unsaved and that cancelling restores the transfer account id and its looked-up name. The second
 * test checks that setting a category by name picks the top-level category over a subcategory with
 * the same name.
 */
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Domain.Accounts;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class TransactionEditingTests
{
    [Fact]
    public async Task A_listed_transfer_row_marks_a_business_toggle_unsaved_and_cancel_keeps_its_transfer_account()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var mediator = file.Mediator;
        var checking = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking, FinancialClass = FinancialClass.Asset, InstitutionName = "Bank",
        }));
        var savings = await mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Savings", Type = AccountType.Savings, FinancialClass = FinancialClass.Asset, InstitutionName = "Bank",
        }));
        await mediator.Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = checking, Date = new DateOnly(2025, 3, 5), Amount = -250m, Payee = "Savings", TransferAccountId = savings,
        }));
        var dto = Assert.Single((await mediator.Send(new SearchTransactionsQuery(AccountId: checking))).Items);
        // The lookup maps the real transfer target to "Savings" and any other id to another name,
        // so a wrong restored id would show in TransferAccountName.
        var row = new TransactionRowViewModel(dto, "Checking") { AccountNameLookup = id => id == savings ? "Savings" : "Brokerage" };

        row.BeginEdit();
        row.IsBusiness = true;
        Assert.True(row.IsDirty);

        // An unknown account id is set before cancelling, so the assertions show whether cancel
        // restores the original.
        row.TransferAccountId = Guid.NewGuid();
        row.CancelEdit();
        Assert.Equal(savings, row.TransferAccountId);
        Assert.Equal("Savings", row.TransferAccountName);
    }

    [Fact]
    public void Picking_a_top_level_category_selects_it_rather_than_a_subcategory_of_the_same_name()
    {
        var insurance = Guid.NewGuid();
        var auto = new CategoryItem { Id = Guid.NewGuid(), Name = "Auto", FullPath = "Auto" };
        // The Auto:Insurance subcategory is added first, under Auto, ahead of the top-level
        // Insurance.
        auto.Children.Add(new CategoryItem { Id = Guid.NewGuid(), Name = "Insurance", FullPath = "Auto:Insurance" });
        var editor = new TransactionEditorViewModel(null!);
        editor.Categories.Add(auto);
        editor.Categories.Add(new CategoryItem { Id = insurance, Name = "Insurance", FullPath = "Insurance" });

        // Setting only the text must resolve SelectedCategoryId to the top-level Insurance, whose
        // FullPath equals the name.
        editor.Category = "Insurance";

        Assert.Equal(insurance, editor.SelectedCategoryId);
    }
}
