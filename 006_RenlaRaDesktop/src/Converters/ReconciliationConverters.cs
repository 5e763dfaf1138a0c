/*
 * Colours reconciliation rows from two bound values, a reconciliation status and a cleared flag,
 * through a pair of multi-value converters. One picks a muted background and the other the
 * matching foreground. The cleared flag takes precedence over the status. Otherwise Check, Missing
 * and Duplicate share warning keys, Error uses error keys, and any other status gets a neutral
 * default. Brushes come from the application's resources under the current theme variant, and a
 * missing key gives null rather than a fallback colour.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System.Collections.Generic;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Multi-value converters for the Reconciliation UI.
/// </summary>
public static class ReconciliationConverters
{
    /// <summary>
    /// Converts ReconciliationStatus to a background brush.
    /// Inputs: ReconciliationStatus (enum), IsCleared (bool)
    /// </summary>
    public static readonly IMultiValueConverter ReconciliationStatusToBackgroundConverter =
        new ReconciliationStatusBackgroundMultiConverter();

    /// <summary>
    /// Converts ReconciliationStatus to a foreground brush.
    /// Inputs: ReconciliationStatus (enum), IsCleared (bool)
    /// </summary>
    public static readonly IMultiValueConverter ReconciliationStatusToForegroundConverter =
        new ReconciliationStatusForegroundMultiConverter();
}

/// <summary>
/// Multi-value converter that determines background brush from ReconciliationStatus and IsCleared.
/// </summary>
public class ReconciliationStatusBackgroundMultiConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, System.Type targetType, object? parameter, CultureInfo culture)
    {
        // Both inputs must be present and typed as expected; if the list is short or the second
        // value is not a bool, the row gets the neutral tertiary background.
        if (values.Count >= 2 &&
            values[0] is RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus status &&
            values[1] is bool isCleared)
        {
            // Cleared status overrides everything
            if (isCleared)
            {
                // For example, status Error with isCleared true returns the muted success brush,
                // not the error brush.
                return GetBrush("SemanticSuccessMutedBrush");
            }

            // Matched and any other unlisted status fall to the default arm and stay neutral.
            return status switch
            {
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Check => GetBrush("SemanticWarningMutedBrush"),
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Missing => GetBrush("SemanticWarningMutedBrush"),
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Duplicate => GetBrush("SemanticWarningMutedBrush"),
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Error => GetBrush("SemanticErrorMutedBrush"),
                _ => GetBrush("BackgroundTertiaryBrush")
            };
        }

        return GetBrush("BackgroundTertiaryBrush");
    }

    private static Avalonia.Media.IBrush? GetBrush(string resourceKey)
    {
        // Application.Current is null-checked here, so with no application this returns null
        // instead of throwing; the == true comparison turns the nullable result into a plain
        // condition.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var brush) == true)
        {
            return brush as Avalonia.Media.IBrush;
        }

        // Callers return this null directly, so the converter's result can be null despite its
        // non-nullable object return type.
        return null;
    }
}

/// <summary>
/// Multi-value converter that determines foreground brush from ReconciliationStatus and IsCleared.
/// </summary>
public class ReconciliationStatusForegroundMultiConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, System.Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count >= 2 &&
            values[0] is RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus status &&
            values[1] is bool isCleared)
        {
            // Cleared status overrides everything
            if (isCleared)
            {
                return GetBrush("SemanticSuccessBrush");
            }

            // Keys mirror the background converter without the Muted suffix, so each case keeps
            // the same colour family in both layers.
            return status switch
            {
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Check => GetBrush("SemanticWarningBrush"),
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Missing => GetBrush("SemanticWarningBrush"),
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Duplicate => GetBrush("SemanticWarningBrush"),
                RenlaRa.Desktop.ViewModels.Reconciliation.ReconciliationStatus.Error => GetBrush("SemanticErrorBrush"),
                _ => GetBrush("TextSecondaryBrush")
            };
        }

        // Malformed input gets secondary text, pairing with the tertiary background default.
        return GetBrush("TextSecondaryBrush");
    }

    private static Avalonia.Media.IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var brush) == true)
        {
            return brush as Avalonia.Media.IBrush;
        }

        return null;
    }
}
