/*
 * Maps an invoice status to a pair of theme brushes for a status badge. One converter picks the
 * background and the other the text colour. Each looks up a resource key in the running
 * application under its current theme variant. Sent and PartiallyPaid share keys in both
 * converters. The lookup runs on every conversion, so the result follows whichever theme variant
 * is active at that moment.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using RenlaRa.Domain.Invoicing;
using System;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts InvoiceStatus enum to appropriate background brush for status badge.
/// </summary>
public class InvoiceStatusBadgeBackgroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null or any non-status input skips the switch and gets the same tertiary brush as Draft,
        // so an unbound badge still draws a neutral background.
        if (value is InvoiceStatus status)
        {
            // Each arm goes through GetBrush, so Overdue, for example, yields
            // SemanticWarningMutedBrush when the theme defines it and gray when it does not.
            return status switch
            {
                InvoiceStatus.Draft => GetBrush("BackgroundTertiaryBrush"),
                InvoiceStatus.Sent => GetBrush("AccentPrimaryMutedBrush"),
                InvoiceStatus.PartiallyPaid => GetBrush("AccentPrimaryMutedBrush"),
                InvoiceStatus.Overdue => GetBrush("SemanticWarningMutedBrush"),
                InvoiceStatus.Paid => GetBrush("SemanticSuccessMutedBrush"),
                InvoiceStatus.Cancelled => GetBrush("SemanticErrorMutedBrush"),
                _ => GetBrush("BackgroundTertiaryBrush")
            };
        }

        return GetBrush("BackgroundTertiaryBrush");
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    private static Avalonia.Media.IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
        {
            // A resource that exists but is not a brush gives null here, not the gray fallback.
            return brush as Avalonia.Media.IBrush;
        }

        return Avalonia.Media.Brushes.Gray;
    }
}

/// <summary>
/// Converts InvoiceStatus enum to appropriate foreground brush for status badge.
/// </summary>
public class InvoiceStatusBadgeForegroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is InvoiceStatus status)
        {
            // Unknown statuses and non-status input use TextPrimaryBrush instead of the Draft key,
            // so they read as ordinary text.
            return status switch
            {
                InvoiceStatus.Draft => GetBrush("TextSecondaryBrush"),
                InvoiceStatus.Sent => GetBrush("AccentPrimaryBrush"),
                InvoiceStatus.PartiallyPaid => GetBrush("AccentPrimaryBrush"),
                InvoiceStatus.Overdue => GetBrush("SemanticWarningOnMutedBrush"),
                InvoiceStatus.Paid => GetBrush("SemanticSuccessBrush"),
                InvoiceStatus.Cancelled => GetBrush("SemanticErrorBrush"),
                _ => GetBrush("TextPrimaryBrush")
            };
        }

        return GetBrush("TextPrimaryBrush");
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One-way only; a binding that writes back through this converter throws.
        throw new NotImplementedException();
    }

    private static Avalonia.Media.IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current!.TryGetResource(resourceKey, Avalonia.Application.Current!.ActualThemeVariant, out var brush))
        {
            return brush as Avalonia.Media.IBrush;
        }

        return Avalonia.Media.Brushes.Gray;
    }
}
