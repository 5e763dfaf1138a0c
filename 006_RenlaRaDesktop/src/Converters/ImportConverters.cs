/*
 * Holds the converters used by the import views. One turns a file format into a display label. The
 * rest are multi-value converters that compare two Guids or map a row status to theme brushes.
 * Each exposes a shared static Instance for use from markup. Brush lookups resolve against
 * Application.Current's active theme variant. They return null when the key is absent or not an
 * IBrush, with no fixed fallback color.
 */
using RenlaRa.Desktop.ViewModels.Import;
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter for ImportFileFormat to display string
/// </summary>
public class ImportFormatConverter : IValueConverter
{
    /// <summary>
    /// The converter holds no state, so one instance can serve every binding.
    /// </summary>
    public static readonly ImportFormatConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null and non-format values get the same label as an enum value outside the named cases.
        if (value is ImportFileFormat format)
        {
            // The _ arm catches values outside the five named formats, such as an integer cast to
            // ImportFileFormat.
            return format switch
            {
                ImportFileFormat.OFX => "OFX (Open Financial Exchange)",
                ImportFileFormat.QFX => "QFX (Quicken Financial Exchange)",
                ImportFileFormat.QIF => "QIF (Quicken Interchange Format)",
                ImportFileFormat.CSV => "CSV (Comma-Separated Values)",
                ImportFileFormat.PDF => "PDF (Bank Statement)",
                _ => "Unknown Format"
            };
        }

        return "Unknown Format";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Multi-value converter that compares two nullable Guids for equality.
/// </summary>
public class GuidEqualityMultiConverter : IMultiValueConverter
{
    public static readonly GuidEqualityMultiConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // With fewer than two values there is no pair to compare, so the result is false instead
        // of an index error.
        if (values.Count < 2) return false;

        // Any non-Guid, including null or an unset binding value, becomes null, and a null side
        // never counts as equal.
        Guid? g1 = values[0] is Guid g1Val ? g1Val : (Guid?)null;
        Guid? g2 = values[1] is Guid g2Val ? g2Val : (Guid?)null;

        // Example: two equal Guids give true. One null and one Guid give false. Both null also
        // give false.
        return g1.HasValue && g2.HasValue && g1.Value == g2.Value;
    }
}

/// <summary>
/// Multi-value converter that checks if two nullable Guids match and returns a corresponding colored brush.
/// </summary>
public class GuidMatchToBrushMultiConverter : IMultiValueConverter
{
    public static readonly GuidMatchToBrushMultiConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Unlike the equality converter, a short list is tolerated: each missing position is
        // treated as null.
        Guid? g1 = values.Count > 0 && values[0] is Guid g1Val ? g1Val : (Guid?)null;
        Guid? g2 = values.Count > 1 && values[1] is Guid g2Val ? g2Val : (Guid?)null;

        bool match = g1.HasValue && g2.HasValue && g1.Value == g2.Value;
        // A matching pair gets SemanticWarningBrush. Every other case, including missing or
        // non-Guid values, gets AccentSecondaryBrush.
        var key = match ? "SemanticWarningBrush" : "AccentSecondaryBrush";

        if (Avalonia.Application.Current.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}

/// <summary>
/// Multi-value converter for ImportStatus background color
/// </summary>
public class ImportStatusToBackgroundConverter : IMultiValueConverter
{
    public static readonly ImportStatusToBackgroundConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only the first bound value is read, and any further values are ignored.
        if (values.Count >= 1 && values[0] is ImportRowStatus status)
        {
            // Statuses other than New, Duplicate and Error share BackgroundTertiaryBrush, the same
            // key used when no status is supplied.
            var resourceKey = status switch
            {
                ImportRowStatus.New => "SemanticSuccessMutedBrush",
                ImportRowStatus.Duplicate => "SemanticWarningMutedBrush",
                ImportRowStatus.Error => "SemanticErrorMutedBrush",
                _ => "BackgroundTertiaryBrush"
            };
            return GetBrush(resourceKey);
        }

        return GetBrush("BackgroundTertiaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}

/// <summary>
/// Multi-value converter for ImportStatus foreground color
/// </summary>
public class ImportStatusToForegroundConverter : IMultiValueConverter
{
    public static readonly ImportStatusToForegroundConverter Instance = new();

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Same status test as the background converter, but paired with the full-strength semantic
        // keys instead of the muted ones.
        if (values.Count >= 1 && values[0] is ImportRowStatus status)
        {
            // Unlisted statuses use TextTertiaryBrush, matching the no-status case below.
            var resourceKey = status switch
            {
                ImportRowStatus.New => "SemanticSuccessBrush",
                ImportRowStatus.Duplicate => "SemanticWarningBrush",
                ImportRowStatus.Error => "SemanticErrorBrush",
                _ => "TextTertiaryBrush"
            };
            return GetBrush(resourceKey);
        }

        return GetBrush("TextTertiaryBrush");
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
