using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Common;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// User messages sit on the right, assistant and system messages on the left.
/// </summary>
public class MessageRoleToAlignmentValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MessageRole.User ? HorizontalAlignment.Right : HorizontalAlignment.Left;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Bubble background per role: accent-muted for the user, the card surface for the assistant and
/// a muted surface for system notes.
/// </summary>
public class MessageRoleToBackgroundValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            MessageRole.User => ThemeResources.Brush("AccentPrimaryMutedBrush", "#DBEAFE"),
            MessageRole.Assistant => ThemeResources.Brush("SurfaceCardBrush", "#F3F4F6"),
            _ => ThemeResources.Brush("BackgroundTertiaryBrush", "#E5E7EB")
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Accent colour for the user, the AI accent for the assistant, muted text for system notes.
/// </summary>
public class MessageRoleToForegroundValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            MessageRole.User => ThemeResources.Brush("AccentPrimaryBrush", "#0078D4"),
            MessageRole.Assistant => ThemeResources.Brush("AIAccentBrush", "#8B5CF6"),
            _ => ThemeResources.Brush("TextSecondaryBrush", "#6B7280")
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Avatar icon per role.
/// </summary>
public class MessageRoleToIconValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            MessageRole.User => Symbol.Person,
            MessageRole.Assistant => Symbol.Bot,
            _ => Symbol.Info
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public class IsAssistantRoleValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MessageRole.Assistant;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public class IsUserRoleValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is MessageRole.User;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Name shown for a chat mode: the app assistant that knows the user's books, or a general chat.
/// </summary>
public class ChatModeToDisplayNameValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            ChatMode.RenlaRa => "RenlaRa Assistant",
            ChatMode.General => "General Chat",
            _ => string.Empty
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public class ChatModeToIconValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value switch
        {
            ChatMode.RenlaRa => Symbol.Bot,
            _ => Symbol.Chat
        };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
