using System.Globalization;
using Avalonia.Data.Converters;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Shows a blockchain network by its display name (the wallet dialog's chain list); one-way.
/// </summary>
public class BlockchainDisplayNameConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is BlockchainNetwork network ? network.GetDisplayName() : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
