/*
 * Wraps account and security records as read-only option items that expose an Id plus display
 * strings built from values copied in at construction.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Desktop.ViewModels.Investments;

public class AccountOptionViewModel
{
    public Guid Id { get; }
    public string Name { get; }
    public string TypeName { get; }
    public string Display => $"{Name} ({TypeName})";

    public AccountOptionViewModel(Guid id, string name, string typeName)
    {
        Id = id;
        Name = name;
        TypeName = typeName;
    }

    public AccountOptionViewModel(AccountDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        // The DTO's AccountType becomes TypeName, which Display shows in parentheses, e.g.
        // "Savings (Brokerage)".
        TypeName = dto.AccountType;
    }
}

public class SecurityOptionViewModel
{
    public Guid Id { get; }
    public string Symbol { get; }
    public string Name { get; }
    public decimal? LastPrice { get; }
    public string Display => $"{Symbol} - {Name}";
    /// <summary>
    /// A null price shows "N/A"; otherwise N2 gives two decimals, so 1234.5 becomes "$1,234.50"
    /// under comma-grouping cultures.
    /// </summary>
    public string PriceDisplay => LastPrice.HasValue ? $"${LastPrice:N2}" : "N/A";

    public SecurityOptionViewModel(SecurityDto dto)
    {
        Id = dto.Id;
        Symbol = dto.Symbol;
        Name = dto.Name;
        LastPrice = dto.LastPrice;
    }
}
