/*
 * Wraps one holding summary as a row item for a list or grid: every value is read from the DTO
 * once, at construction, into get-only properties. The display strings are recomputed from those
 * fixed values on each read. IsSelected is the only state that changes, so new data means building
 * a new item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// Lightweight item ViewModel wrapping HoldingSummaryDto for efficient virtualization in DataGrid/ListBox.
/// Values are copied at construction and exposed with ready-made display strings — no per-cell converter chains.
/// </summary>
public partial class HoldingItemViewModel(HoldingSummaryDto dto) : ObservableObject
{
    /// <summary>
    /// The toolkit generates a public IsSelected property that raises change notifications, so
    /// selection can be bound two-way.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public Guid Id { get; } = dto.Id;
    public Guid SecurityId { get; } = dto.SecurityId;
    public string Symbol { get; } = dto.Symbol;
    public string SecurityName { get; } = dto.SecurityName;
    public SecurityType SecurityType { get; } = dto.SecurityType;
    public string SecurityTypeDisplay => SecurityType.GetDisplayName();
    public string AccountName { get; } = dto.AccountName;
    public decimal Shares { get; } = dto.Shares;
    public string SharesDisplay => Shares.ToString("N2");
    public decimal? CurrentPrice { get; } = dto.CurrentPrice;
    /// <summary>
    /// A null price shows "N/A"; otherwise a literal dollar sign goes before N2 grouping, e.g.
    /// 1234.5 gives "$1,234.50" under en-US.
    /// </summary>
    public string CurrentPriceDisplay => CurrentPrice.HasValue ? $"${CurrentPrice:N2}" : "N/A";
    public decimal? CurrentValue { get; } = dto.CurrentValue;
    public string CurrentValueDisplay => CurrentValue.HasValue ? $"${CurrentValue:N2}" : "N/A";
    public decimal CostBasis { get; } = dto.CostBasis;
    public string CostBasisDisplay => $"${CostBasis:N2}";
    public decimal? GainLoss { get; } = dto.UnrealizedGainLoss;
    /// <summary>
    /// "+" is added for zero or positive values, and negatives use the C2 current-culture pattern,
    /// so 0 gives "+$0.00" under en-US.
    /// </summary>
    public string GainLossDisplay => GainLoss.HasValue
        ? $"{(GainLoss >= 0 ? "+" : "")}{GainLoss:C2}"
        : "N/A";
    public decimal? GainLossPercent { get; } = dto.UnrealizedGainLossPercent;
    /// <summary>
    /// N2 rounds and the sign rule matches the gain/loss amount, e.g. 12.3456 gives "+12.35%" and
    /// -3.5 gives "-3.50%".
    /// </summary>
    public string GainLossPercentDisplay => GainLossPercent.HasValue
        ? $"{(GainLossPercent >= 0 ? "+" : "")}{GainLossPercent:N2}%"
        : "N/A";
    /// <summary>
    /// Zero or null is neither a gain nor a loss, even though zero displays with "+".
    /// </summary>
    public bool HasGain => GainLoss.HasValue && GainLoss.Value > 0;
    public bool HasLoss => GainLoss.HasValue && GainLoss.Value < 0;
    public decimal? DayChange { get; } = dto.DayChange;
    public string DayChangeDisplay => DayChange.HasValue
        ? $"{(DayChange >= 0 ? "+" : "")}{DayChange:C2}"
        : "N/A";
    public decimal? DayChangePercent { get; } = dto.DayChangePercent;
    public string DayChangePercentDisplay => DayChangePercent.HasValue
        ? $"{(DayChangePercent >= 0 ? "+" : "")}{DayChangePercent:N2}%"
        : "N/A";
    /// <summary>
    /// Same rule as HasGain/HasLoss, applied to the day change.
    /// </summary>
    public bool HasDayGain => DayChange.HasValue && DayChange.Value > 0;
    public bool HasDayLoss => DayChange.HasValue && DayChange.Value < 0;
}
