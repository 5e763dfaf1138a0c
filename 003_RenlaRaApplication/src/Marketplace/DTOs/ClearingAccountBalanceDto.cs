/*
 * Holds one clearing account's balance and currency, with an optional platform, and derives from
 * the balance whether the account is balanced.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

public partial record ClearingAccountBalanceDto
{
    public Guid AccountId { get; init; }
    public string AccountName { get; init; }
    public MarketplacePlatform? Platform { get; init; }
    public decimal Balance { get; init; }
    public string CurrencyCode { get; init; }
    /// <summary>
    /// The bound is strict, so a balance of -0.009 counts as balanced and 0.01 does not.
    /// </summary>
    public bool IsBalanced => Math.Abs(Balance) < 0.01m;
}
