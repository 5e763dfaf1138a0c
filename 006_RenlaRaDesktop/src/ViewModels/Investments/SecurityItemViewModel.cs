/*
 * Wraps a security DTO for list display, exposing formatted read-only text for price, price change
 * and price date, plus an editable NewPrice for inline price entry. When a price is entered that
 * differs from LastPrice, the item calls the OnPriceChanged callback that the owning list assigns,
 * without awaiting it. Two constructors cover detailed and summary DTOs. The summary path leaves
 * every price field null and marks the item active.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel wrapper for displaying a security in lists.
/// </summary>
public partial class SecurityItemViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private decimal? _newPrice;

    public Guid Id { get; }
    public string Symbol { get; }
    public string Name { get; }
    public string DisplayName => $"{Symbol} - {Name}";
    public SecurityType Type { get; }
    public string TypeDisplay => Type.GetDisplayName();
    public string? Exchange { get; }
    public decimal? LastPrice { get; }
    /// <summary>
    /// Uses a literal dollar sign with N2, while PriceChangeDisplay uses the culture's C2 currency
    /// format.
    /// </summary>
    public string LastPriceDisplay => LastPrice.HasValue ? $"${LastPrice:N2}" : "N/A";
    public decimal? PriceChange { get; }
    public decimal? PriceChangePercent { get; }
    /// <summary>
    /// A "+" is added only for zero or positive changes, because C2 already supplies the sign for
    /// negatives. For example, a percent of 2.3 renders as "(2.30%)".
    /// </summary>
    public string PriceChangeDisplay => PriceChange.HasValue
        ? $"{(PriceChange >= 0 ? "+" : "")}{PriceChange:C2} ({PriceChangePercent:N2}%)"
        : "N/A";
    public bool HasPriceGain => PriceChange.HasValue && PriceChange > 0;
    public bool HasPriceLoss => PriceChange.HasValue && PriceChange < 0;
    public DateTime? LastPriceDate { get; }
    /// <summary>
    /// ToLocalTime leaves a Local-kind value unchanged and treats Utc or Unspecified values as UTC
    /// before formatting.
    /// </summary>
    public string LastPriceDateDisplay => LastPriceDate.HasValue
        ? LastPriceDate.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt")
        : "Never";
    public bool IsActive { get; }
    public bool IsInUse { get; }
    /// <summary>
    /// Summary-built items never set IsInUse, so they always report that they can be deleted.
    /// </summary>
    public bool CanDelete => !IsInUse;
    public string DeleteTooltip => CanDelete ? "Delete security" : "Cannot delete - security has holdings";

    public Func<SecurityItemViewModel, Task>? OnPriceChanged { get; set; }

    /// <summary>
    /// New price as string for XAML binding.
    /// </summary>
    public string NewPriceText
    {
        // Uses the same parsing as the editor: blank input clears the value, and invalid or
        // negative text keeps the prior value, with the notification reverting the box.
        get => NewPrice?.ToString("F2") ?? string.Empty;
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                NewPrice = null;
            }
            else if (decimal.TryParse(value, out var price) && price >= 0)
            {
                NewPrice = price;
            }
            OnPropertyChanged(nameof(NewPriceText));
        }
    }

    /// <summary>
    /// False when the entered price equals the current one, e.g. LastPrice 10 and NewPrice 10.
    /// </summary>
    public bool HasNewPrice => NewPrice.HasValue && NewPrice != LastPrice;

    partial void OnNewPriceChanged(decimal? value)
    {
        OnPropertyChanged(nameof(NewPriceText));
        OnPropertyChanged(nameof(HasNewPrice));

        // The returned task is discarded, so exceptions from the callback are not observed here.
        // Clearing the price to null never invokes it.
        if (value.HasValue && value != LastPrice)
        {
            _ = OnPriceChanged?.Invoke(this);
        }
    }

    /// <summary>
    /// Creates view model from detailed DTO.
    /// </summary>
    public SecurityItemViewModel(SecurityDto dto)
    {
        Id = dto.Id;
        Symbol = dto.Symbol;
        Name = dto.Name;
        Type = dto.Type;
        Exchange = dto.Exchange;
        LastPrice = dto.LastPrice;
        PriceChange = dto.PriceChange;
        PriceChangePercent = dto.PriceChangePercent;
        LastPriceDate = dto.LastPriceDate;
        IsActive = dto.IsActive;
        IsInUse = dto.IsInUse;
    }

    /// <summary>
    /// Creates view model from summary DTO.
    /// </summary>
    public SecurityItemViewModel(SecuritySummaryDto dto)
    {
        Id = dto.Id;
        Symbol = dto.Symbol;
        Name = dto.Name;
        Type = dto.Type;
        Exchange = dto.Exchange;
        // The summary DTO supplies no activity or usage flags here, so the item is forced active
        // and IsInUse keeps its default of false. Price displays then show "N/A" and "Never".
        IsActive = true;
    }
}
