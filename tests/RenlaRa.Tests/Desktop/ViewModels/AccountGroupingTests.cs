/*
 * Checks the grouping factory's zero-balance filter and its expansion rule, using minimal Cash
 * rows built by a local helper.
 */
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Accounts;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class AccountGroupingTests
{
    /// <summary>
    /// Only category, balance and bank link vary. hasBankLink is passed as HasBankConnection, and
    /// the other required fields get fixed placeholders.
    /// </summary>
    private static AccountRowViewModel MakeRow(
        string category,
        decimal balance = 0m,
        bool hasBankLink = false) =>
        new AccountRowViewModel
        {
            AccountId = Guid.NewGuid(),
            Name = "Test",
            Category = category,
            AccountType = null,
            Balance = balance,
            HasBankConnection = hasBankLink,
            HasCredentials = false,
            AccountTypeDisplay = "Spending",
            Icon = Symbol.Wallet,
            CategoryColor = "#000000",
            LastSyncedDisplay = "Never",
            TransactionCount = 0,
            DeleteCommand = new RelayCommand(() => { })
        };

    [Fact]
    public void ZeroBalanceAccounts_FilteredWhenIncludeZeroBalancesFalse()
    {
        // Of the three Cash rows, the 5000 row passes on its balance and the linked zero row is
        // expected to pass on its bank link. Only the unlinked zero row is dropped, so one group
        // with 2 accounts remains.
        var accounts = new List<AccountRowViewModel>
        {
            MakeRow("Cash", balance: 5000m),
            MakeRow("Cash", balance: 0m, hasBankLink: false),
            MakeRow("Cash", balance: 0m, hasBankLink: true)
        };

        var groups = AccountGroupViewModelFactory.Group(accounts, includeZeroBalances: false, new());

        var cashGroup = Assert.Single(groups);
        Assert.Equal(2, cashGroup.Accounts.Count);
    }

    [Fact]
    public void ExpandedState_RespectsManualOverride_OverAutoDefault()
    {
        var accounts = new List<AccountRowViewModel> { MakeRow("Cash", balance: 5000m) };
        // Without this entry the group would open, because its one account has a non-zero balance;
        // the saved false must win.
        var overrides = new Dictionary<string, bool> { ["Cash"] = false };

        var groups = AccountGroupViewModelFactory.Group(accounts, true, overrides);

        var group = Assert.Single(groups);
        Assert.False(group.IsExpanded);
    }
}
