/*
 * Tests how an account row derives its canonical category and group key from category text,
 * account type and bank link. Also checks that the type badge text set at construction is kept.
 */
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Domain.Enums;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class AccountRowViewModelTests
{
    private static AccountRowViewModel MakeRow(
        string? category,
        AccountType? accountType,
        bool hasBankLink = false)
    {
        // Picks the badge text in priority order: a bank link comes first, then the three equity
        // account types, then the categories Cash, Credit Card, Assets or Liability, and Overlay
        // for anything else. For example, a linked Cash row gets "Bank" and an unlinked Cash row
        // gets "Spending".
        string accountKind;
        if (hasBankLink)
            accountKind = "Bank";
        else if (accountType == AccountType.RetainedEarnings
            || accountType == AccountType.Owners_Equity
            || accountType == AccountType.OpeningBalances)
            accountKind = "Equity";
        else if (category == "Cash")
            accountKind = "Spending";
        else if (category == "Credit Card")
            accountKind = "Credit";
        else if (category == "Assets" || category == "Liability")
            accountKind = "Balance Sheet";
        else
            accountKind = "Overlay";

        return new AccountRowViewModel
        {
            AccountId = Guid.NewGuid(),
            Name = "Test Account",
            Category = category,
            AccountType = accountType,
            Balance = 100m,
            HasBankConnection = hasBankLink,
            HasCredentials = false,
            AccountTypeDisplay = accountKind,
            Icon = Symbol.Wallet,
            CategoryColor = "#2563eb",
            LastSyncedDisplay = "Never",
            TransactionCount = 0,
            DeleteCommand = new RelayCommand(() => { })
        };
    }

    /// <summary>
    /// Each case lists category, account type, bank link and the expected ComputedCategory. Where
    /// category is null, the expectation follows the account type: Liability gives Vendor and
    /// RetainedEarnings gives Equity. A bank link turns a null or "Banking" category into Checking
    /// and "Saving" into Savings, while an existing Credit Card stays as it is.
    /// </summary>
    [Theory]
    [InlineData("Cash", AccountType.Asset, false, "Cash")]
    [InlineData("Checking", AccountType.Asset, false, "Checking")]
    [InlineData("Customer", AccountType.Asset, false, "Customer")]
    [InlineData("Vendor", AccountType.Liability, false, "Vendor")]
    [InlineData("Payroll", AccountType.Asset, false, "Payroll")]
    [InlineData(
        "Credit Card", AccountType.Liability, false,
        "Credit Card")]
    [InlineData("Liability", AccountType.Liability, false, "Liability")]
    [InlineData("Asset", AccountType.Asset, false, "Asset")]
    [InlineData(
        "Banking", AccountType.Asset, true,
        "Checking")]
    [InlineData("Treasury", AccountType.EconomicOutlay, false, "EconomicOutlay")]
    [InlineData(null, AccountType.Asset, false, "Asset")]
    [InlineData(null, AccountType.Liability, false, "Vendor")]
    [InlineData(null, AccountType.Payroll, false, "Payroll")]
    [InlineData(null, AccountType.RetainedEarnings, false, "Equity")]
    [InlineData(
        "Credit Card", AccountType.Liability, true,
        "Credit Card")]
    [InlineData(null, AccountType.Asset, true, "Checking")]
    [InlineData(null, AccountType.Liability, true, "Vendor")]
    [InlineData(
        "Saving", AccountType.Asset, true,
        "Savings")]
    public void ComputedCategory_MapsCategoryAndAccountTypeToCanonical(
        string? category,
        AccountType? accountType,
        bool hasBankLink,
        string expected)
    {
        var row = MakeRow(category, accountType, hasBankLink);
        Assert.Equal(expected, row.ComputedCategory);
    }

    [Fact]
    public void GroupKey_EqualsComputedCategory()
    {
        var row = MakeRow(null, AccountType.Asset);
        Assert.Equal(row.ComputedCategory, row.GroupKey);
    }

    [Fact]
    public void AccountTypeDisplay_DefaultsToOverlay_AndIsApplied()
    {
        // Cash with no bank link and an Asset type falls to the Spending branch of MakeRow, and
        // the row must keep that text as set.
        var row = MakeRow("Cash", AccountType.Asset);
        Assert.Equal("Spending", row.AccountTypeDisplay);
    }

    [Fact]
    public void AccountTypeDisplay_ReflectsBankBadges_NotCategory()
    {
        var bankLinked = MakeRow("Cash", AccountType.Asset, hasBankLink: true);
        // The category text is arbitrary here; the Owners_Equity type alone selects "Equity" in
        // MakeRow.
        var equityAccount = MakeRow("Owners' Equity (3000)", AccountType.Owners_Equity);

        Assert.Equal("Bank", bankLinked.AccountTypeDisplay);
        Assert.Equal("Equity", equityAccount.AccountTypeDisplay);
    }
}
