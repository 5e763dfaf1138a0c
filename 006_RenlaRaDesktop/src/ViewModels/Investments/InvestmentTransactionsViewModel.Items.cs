/*
 * Wraps one investment transaction DTO as a read-only display row, and defines two dropdown option
 * records that pair a nullable Id with a label. Every row property reads straight from the stored
 * DTO. Display strings turn null values into "-" and map the transaction type to a label.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;
using System;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// Filter option for account dropdown
/// </summary>
public record AccountFilterItem(Guid? Id, string Name)
{
    /// <summary>
    /// Returning Name makes a control that renders items through ToString show the label rather
    /// than the record's generated member listing.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// Filter option for security dropdown
/// </summary>
public record SecurityFilterItem(Guid? Id, string Name)
{
    public override string ToString() => Name;
}


/// <summary>
/// Display item for investment transaction
/// </summary>
public class InvestmentTransactionItemViewModel : ObservableObject
{
    /// <summary>
    /// Nothing in this class raises property changes, so a row shows the DTO it was built with; new
    /// data needs a new item.
    /// </summary>
    private readonly InvestmentTransactionDto _dto;

    public Guid Id => _dto.Id;
    public DateOnly Date => _dto.Date;
    public string DateDisplay => _dto.Date.ToString("MMM dd, yyyy");
    public string? Symbol => _dto.Symbol;
    public string SecurityName => _dto.SecurityName;
    public string AccountName => _dto.AccountName;
    public InvestmentTransactionType? Type => _dto.Type;
    public string TypeDisplay => GetTypeDisplay(_dto.Type);
    public string? Name => _dto.Name;
    public decimal? Shares => _dto.Shares;
    /// <summary>
    /// N4 gives four decimals with group separators, so 1234.5 shows as "1,234.5000" under a
    /// culture that uses commas for groups.
    /// </summary>
    public string SharesDisplay => _dto.Shares?.ToString("N4") ?? "-";
    public decimal? PricePerShare => _dto.PricePerShare;
    public string PriceDisplay => _dto.PricePerShare?.ToString("C2") ?? "-";
    public decimal? Commission => _dto.Commission;
    public string CommissionDisplay => _dto.Commission?.ToString("C2") ?? "-";
    public decimal Amount => _dto.Amount;
    public string AmountDisplay => _dto.Amount.ToString("C2");
    public string? Memo => _dto.Memo;

    /// <summary>
    /// An amount of zero sets neither IsPositive nor IsNegative.
    /// </summary>
    public bool IsPositive => _dto.Amount > 0;
    public bool IsNegative => _dto.Amount < 0;
    public bool IsBuy => _dto.Type == InvestmentTransactionType.Buy;
    public bool IsSell => _dto.Type == InvestmentTransactionType.Sell;
    /// <summary>
    /// Interest rows also count as dividends for this flag.
    /// </summary>
    public bool IsDividend => _dto.Type == InvestmentTransactionType.Dividend ||
                               _dto.Type == InvestmentTransactionType.Interest;

    public InvestmentTransactionItemViewModel(InvestmentTransactionDto dto)
    {
        _dto = dto;
    }

    private static string GetTypeDisplay(InvestmentTransactionType? type)
    {
        // A null type or an enum value not listed here falls through to "Unknown".
        return type switch
        {
            InvestmentTransactionType.Buy => "Buy",
            InvestmentTransactionType.Sell => "Sell",
            InvestmentTransactionType.Dividend => "Dividend",
            InvestmentTransactionType.Interest => "Interest",
            InvestmentTransactionType.Transfer => "Transfer",
            InvestmentTransactionType.Contribution => "Contribution",
            InvestmentTransactionType.Distribution => "Distribution",
            InvestmentTransactionType.Fee => "Fee",
            InvestmentTransactionType.Tax => "Tax",
            InvestmentTransactionType.Other => "Other",
            _ => "Unknown"
        };
    }
}
