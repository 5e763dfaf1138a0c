using Avalonia.Data.Converters;
using System.Globalization;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts an AmazonMatchStatus to a display string.
/// </summary>
public class AmazonStatusToTextConverter : IValueConverter
{
    /// <summary>
    /// The labels are the status names in words; ReviewRequired shows as "Needs Review".
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is AmazonMatchStatus status)
        {
            return status switch
            {
                AmazonMatchStatus.Pending => "Pending",
                AmazonMatchStatus.Matched => "Matched",
                AmazonMatchStatus.SplitCreated => "Split Created",
                AmazonMatchStatus.ReviewRequired => "Needs Review",
                AmazonMatchStatus.Dismissed => "Dismissed",
                _ => status.ToString()
            };
        }

        return "Unknown";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
