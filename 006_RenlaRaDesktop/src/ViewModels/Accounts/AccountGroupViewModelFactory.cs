namespace RenlaRa.Desktop.ViewModels.Accounts;

/// <summary>
/// Groups accounts by balance sheet category (e.g. "Asset", "Liability"). Caller
/// sorts the list before calling — this method only groups and wraps. Pass
/// the user's saved expansion states via <paramref name="manualExpansionOverrides"/>
/// when rebuilding an existing grouping so expansion survives repopulation.
/// </summary>
public static class AccountGroupViewModelFactory
{
    /// <summary>
    /// Groups come out ordered by GetSortOrder, and unknown or null categories sort last with order
    /// 99. Rows keep the caller's order within each group.
    /// </summary>
    public static List<AccountGroupViewModel> Group(
        IEnumerable<AccountRowViewModel> accounts,
        bool includeZeroBalances,
        Dictionary<string, bool> manualExpansionOverrides)
    {
        var groups = new List<AccountGroupViewModel>();
        foreach (var grp in accounts.GroupBy(a => a.Category).OrderBy(g =>
            CategoryViewModelFactory.GetSortOrder(g.Key ?? "")))
        {
            // When zero balances are hidden, a bank-linked account still stays visible. For
            // example, balances 5000, 0 unlinked and 0 linked keep two rows.
            var catAccounts = grp
                .Where(a => includeZeroBalances || a.Balance != 0 || a.HasBankLink)
                .ToList();
            // A category whose accounts are all filtered out produces no group at all, not an
            // empty one.
            if (catAccounts.Count == 0) continue;

            // A saved override wins. Otherwise the group opens only if some visible account has a
            // nonzero balance. Overrides are keyed by the raw category, with null read as an empty
            // string.
            var isExpanded = manualExpansionOverrides.TryGetValue(grp.Key ?? "", out var saved)
                ? saved
                : catAccounts.Any(a => a.Balance != 0);

            var group = new AccountGroupViewModel
            {
                DisplayName = CategoryViewModelFactory.GetSubTypeDisplayLabel(grp.Key ?? ""),
                IsExpanded  = isExpanded,
                TotalBalance = catAccounts.Sum(a => a.Balance)
            };
            foreach (var acct in catAccounts) group.Accounts.Add(acct);
            groups.Add(group);
        }
        return groups;
    }
}
