namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// The name the health-check grid binds for the balance's currency.
/// </summary>
public partial record ClearingAccountBalanceDto
{
    public string Currency => CurrencyCode;
}
