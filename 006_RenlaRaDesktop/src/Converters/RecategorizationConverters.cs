/*
 * Colours the recategorization screens. One converter maps a consensus level to a brush, and the
 * other maps an activity event type string to a brush for its icon dot. Both look up theme
 * resources under the current theme variant through a GetBrush helper that returns null when a key
 * is missing. Each mapping chains that null with ?? so the result falls back to Brushes.Gray and
 * is never null. The static class holds single shared instances for binding from markup.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using RenlaRa.Application.AI.DTOs;
using System;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Shared converter instances for the recategorization screens.
/// </summary>
public static class RecategorizationConverters
{
    /// <summary>
    /// The converters keep no state, so these single instances can be shared by every binding.
    /// </summary>
    public static readonly IValueConverter ConsensusTypeToBrush = new ConsensusTypeToBrushConverter();

    public static readonly IValueConverter ActivityTypeToBrush = new ActivityTypeToBrushConverter();
}

/// <summary>
/// Converts ConsensusType enum to appropriate brush for background color.
/// </summary>
public class ConsensusTypeToBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is ConsensusType consensusType)
        {
            // SessionInherited tries AccentBrush, then SemanticSuccessBrush, then gray, so a theme
            // without AccentBrush colours it the same as Unanimous.
            return consensusType switch
            {
                ConsensusType.Unanimous => GetBrush("SemanticSuccessBrush") ?? Brushes.Gray,
                ConsensusType.SessionInherited => GetBrush("AccentBrush") ?? GetBrush("SemanticSuccessBrush") ?? Brushes.Gray,
                ConsensusType.Majority => GetBrush("AccentPrimaryBrush") ?? Brushes.Gray,
                ConsensusType.NoConsensus => GetBrush("SemanticWarningBrush") ?? Brushes.Gray,
                _ => GetBrush("TextSecondaryBrush") ?? Brushes.Gray
            };
        }

        return GetBrush("TextSecondaryBrush") ?? Brushes.Gray;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    private static Avalonia.Media.IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
        {
            return brush as Avalonia.Media.IBrush;
        }

        // Returning null instead of a colour lets the callers chain another key or Brushes.Gray
        // with ??.
        return null;
    }
}

/// <summary>
/// Converts an AI activity event type string to a brush for the icon dot background.
/// </summary>
public class ActivityTypeToBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string type)
        {
            // String matching is exact and case-sensitive, so "error" or any unlisted type gets
            // the same secondary text brush as Skipped.
            return type switch
            {
                "Consensus" => GetBrush("SemanticSuccessBrush") ?? Brushes.Gray,
                "ProviderVote" => GetBrush("TextPrimaryBrush") ?? Brushes.Gray,
                "GroupStart" => GetBrush("AccentPrimaryBrush") ?? Brushes.Gray,
                "Skipped" => GetBrush("TextSecondaryBrush") ?? Brushes.Gray,
                "Error" => GetBrush("SemanticErrorBrush") ?? Brushes.Gray,
                _ => GetBrush("TextSecondaryBrush") ?? Brushes.Gray
            };
        }

        return GetBrush("TextSecondaryBrush") ?? Brushes.Gray;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only; writing back through this converter throws.
        throw new NotImplementedException();
    }

    private static Avalonia.Media.IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
        {
            return brush as Avalonia.Media.IBrush;
        }

        return null;
    }
}
