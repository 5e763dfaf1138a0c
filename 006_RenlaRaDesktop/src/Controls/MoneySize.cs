using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Text size presets for MoneyText control
/// </summary>
public enum MoneySize
{
    /// <summary>10px - Compact lists</summary>
    XSmall,
    /// <summary>12px - Transaction lists, compact items</summary>
    Small,
    /// <summary>14px - Default detail views</summary>
    Default,
    /// <summary>18px - Important values</summary>
    Large,
    /// <summary>32px - Hero displays, dashboard totals</summary>
    Display
}
