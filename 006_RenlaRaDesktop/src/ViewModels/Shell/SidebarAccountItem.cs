/*
 * Immutable account entry whose balance yields currency text and a sign flag.
 */
using System;

namespace RenlaRa.Desktop.ViewModels.Shell;

public class SidebarAccountItem
{
    public Guid Id { get; }
    public string Name { get; }
    public decimal Balance { get; }
    /// <summary>
    /// C2 formats with the current culture's currency symbol and two decimals.
    /// </summary>
    public string FormattedBalance => Balance.ToString("C2");
    /// <summary>
    /// A zero balance counts as positive.
    /// </summary>
    public bool IsPositive => Balance >= 0;

    public SidebarAccountItem(Guid id, string name, decimal balance)
    {
        Id = id;
        Name = name;
        Balance = balance;
    }
}
