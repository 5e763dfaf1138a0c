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
    /// The labels differ from the enum names: Queued shows as "Matched" and Matched shows as "Split
    /// Created".
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is AmazonMatchStatus status)
        {
            return status switch
            {
                AmazonMatchStatus.NotMatched => "Pending",
                AmazonMatchStatus.Queued => "Matched",
                AmazonMatchStatus.Matched => "Split Created",
                AmazonMatchStatus.NeedsReview => "Needs Review",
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
