/*
 * Turns banking enums (connection status, token test status, per-account sync progress and sync
 * frequency) into labels, colors and FluentIcons symbols for display. Each Convert is a switch
 * over the enum with a fixed default for unlisted members, and a matching default for input of any
 * other type, including null. Colors are hard-coded hex values rather than theme resources, and
 * only the connection-status color converter looks at targetType. Every ConvertBack throws, so
 * these converters work only in one-way bindings.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using FluentIcons.Common;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using System.Globalization;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Maps a BankConnectionStatusInfo to a short label; Active reads as "Connected" and Syncing
/// carries an ellipsis.
/// </summary>
public class BankConnectionStatusToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is BankConnectionStatusInfo status)
        {
            return status switch
            {
                BankConnectionStatusInfo.Active => "Connected",
                BankConnectionStatusInfo.AuthenticationRequired => "Auth Required",
                BankConnectionStatusInfo.Error => "Error",
                BankConnectionStatusInfo.Syncing => "Syncing...",
                BankConnectionStatusInfo.Disabled => "Disabled",
                _ => "Unknown"
            };
        }
        // Null or a value of another type reads the same as an unlisted enum member.
        return "Unknown";
    }

    /// <summary>
    /// Throws on any write-back; each ConvertBack in this file does the same.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Gives each connection status a color and returns it either as a bare Color or wrapped in a
/// SolidColorBrush, so the same converter can feed both Color and Brush properties.
/// </summary>
public class BankConnectionStatusToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is BankConnectionStatusInfo status)
        {
            // Disabled and unlisted members share one gray, so a newly added status looks disabled
            // until it gets its own arm.
            var color = status switch
            {
                BankConnectionStatusInfo.Active => Color.Parse("#10B981"), // Green
                BankConnectionStatusInfo.AuthenticationRequired => Color.Parse("#F59E0B"), // Orange
                BankConnectionStatusInfo.Error => Color.Parse("#EF4444"), // Red
                BankConnectionStatusInfo.Syncing => Color.Parse("#3B82F6"), // Blue
                BankConnectionStatusInfo.Disabled => Color.Parse("#64748B"), // Gray
                _ => Color.Parse("#64748B")
            };

            // If target is Color, return the color itself
            if (targetType == typeof(Color) || targetType == typeof(Color?))
            {
                return color;
            }
            // Any target other than Color or Color?, such as an IBrush property, gets a new brush
            // built on each call.
            return new SolidColorBrush(color);
        }
        
        // Null or non-status input gets the same gray, still split by target type so a Color
        // property never receives a brush.
        if (targetType == typeof(Color) || targetType == typeof(Color?))
        {
            return Color.Parse("#64748B");
        }
        return new SolidColorBrush(Color.Parse("#64748B"));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Maps a connection status to a FluentIcons Symbol; the enum value itself is returned, so the
/// bound property must take a Symbol.
/// </summary>
public class BankConnectionStatusToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is BankConnectionStatusInfo status)
        {
            // AuthenticationRequired shows Warning and Syncing shows ArrowSync; Question is kept
            // for unlisted members.
            return status switch
            {
                BankConnectionStatusInfo.Active => Symbol.CheckmarkCircle,
                BankConnectionStatusInfo.AuthenticationRequired => Symbol.Warning,
                BankConnectionStatusInfo.Error => Symbol.ErrorCircle,
                BankConnectionStatusInfo.Syncing => Symbol.ArrowSync,
                BankConnectionStatusInfo.Disabled => Symbol.PauseCircle,
                _ => Symbol.Question
            };
        }
        // Null or non-status input shows the same Question symbol as an unlisted member.
        return Symbol.Question;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts TokenTestStatus to display text
/// </summary>
public class TokenStatusToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Labels describe the result of a token test; null or any other type reads "Unknown", the
        // same as an unlisted member.
        if (value is TokenTestStatus status)
        {
            return status switch
            {
                TokenTestStatus.NotTested => "Not tested yet",
                TokenTestStatus.Testing => "Testing...",
                TokenTestStatus.Success => "Connected successfully!",
                TokenTestStatus.Error => "Connection failed",
                _ => "Unknown"
            };
        }
        return "Unknown";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts TokenTestStatus to display color
/// </summary>
public class TokenStatusToColorConverter : IValueConverter
{
    /// <summary>
    /// Returns a new SolidColorBrush on every call and ignores targetType, so unlike the
    /// connection-status color converter it cannot feed a Color property.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is TokenTestStatus status)
        {
            // NotTested uses the warning color rather than the neutral gray, which is left to
            // unlisted members and non-status input.
            return status switch
            {
                TokenTestStatus.Success => new SolidColorBrush(Avalonia.Media.Color.Parse("#10B981")), // Green
                TokenTestStatus.Error => new SolidColorBrush(Avalonia.Media.Color.Parse("#EF4444")), // Red
                TokenTestStatus.Testing => new SolidColorBrush(Avalonia.Media.Color.Parse("#3B82F6")), // Blue
                TokenTestStatus.NotTested => new SolidColorBrush(Avalonia.Media.Color.Parse("#F59E0B")), // Orange/Warning
                _ => new SolidColorBrush(Avalonia.Media.Color.Parse("#64748B")) // Gray
            };
        }
        return new SolidColorBrush(Avalonia.Media.Color.Parse("#64748B"));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts TokenTestStatus to FluentIcons icon
/// </summary>
public class TokenStatusToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is TokenTestStatus status)
        {
            // NotTested shows Warning, the same symbol that AuthenticationRequired gets in the
            // connection-status icon converter.
            return status switch
            {
                TokenTestStatus.Success => Symbol.CheckmarkCircle,
                TokenTestStatus.Error => Symbol.ErrorCircle,
                TokenTestStatus.Testing => Symbol.ArrowSync,
                TokenTestStatus.NotTested => Symbol.Warning,
                _ => Symbol.Question
            };
        }
        // Null or other types show Question.
        return Symbol.Question;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts AccountSyncProgress to display color
/// </summary>
public class SyncProgressToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is AccountSyncProgress status)
        {
            // Waiting shares the gray default, so a waiting account looks the same as an unlisted
            // member or a non-progress value.
            return status switch
            {
                AccountSyncProgress.Complete => new SolidColorBrush(Avalonia.Media.Color.Parse("#10B981")), // Green
                AccountSyncProgress.Error => new SolidColorBrush(Avalonia.Media.Color.Parse("#EF4444")), // Red
                AccountSyncProgress.Syncing => new SolidColorBrush(Avalonia.Media.Color.Parse("#3B82F6")), // Blue
                AccountSyncProgress.Waiting => new SolidColorBrush(Avalonia.Media.Color.Parse("#64748B")), // Gray
                _ => new SolidColorBrush(Avalonia.Media.Color.Parse("#64748B"))
            };
        }
        return new SolidColorBrush(Avalonia.Media.Color.Parse("#64748B"));
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts AccountSyncProgress to FluentIcons icon
/// </summary>
public class SyncProgressToIconConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is AccountSyncProgress status)
        {
            // Waiting, unlisted members and non-progress input all show Clock, so this converter
            // has no separate symbol for unknown input.
            return status switch
            {
                AccountSyncProgress.Complete => Symbol.CheckmarkCircle,
                AccountSyncProgress.Error => Symbol.ErrorCircle,
                AccountSyncProgress.Syncing => Symbol.ArrowSync,
                AccountSyncProgress.Waiting => Symbol.Clock,
                _ => Symbol.Clock
            };
        }
        return Symbol.Clock;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Converts SyncFrequency enum to display text
/// </summary>
public class SyncFrequencyToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is SyncFrequency frequency)
        {
            // An unlisted frequency falls back to its enum member name, so a new member shows its
            // identifier until it is given a label.
            return frequency switch
            {
                SyncFrequency.EveryHour => "Every hour",
                SyncFrequency.Every4Hours => "Every 4 hours",
                SyncFrequency.Every12Hours => "Every 12 hours",
                SyncFrequency.Daily => "Daily",
                SyncFrequency.ManualOnly => "Manual only",
                _ => frequency.ToString()
            };
        }
        // Input of another type is shown through its own ToString, so the string "Daily" passes
        // through unchanged and the int 4 becomes "4"; only null yields "Unknown".
        return value?.ToString() ?? "Unknown";
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
