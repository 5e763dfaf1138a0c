/*
 * Event data for a changed setting: its name and its old and new values, which are untyped and may
 * be null.
 */
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for setting changed events
/// </summary>
public class SettingChangedEventArgs : EventArgs
{
    public string SettingName { get; }
    /// <summary>
    /// Both values are object, so callers must cast them to the type of the named setting.
    /// </summary>
    public object? OldValue { get; }
    public object? NewValue { get; }

    public SettingChangedEventArgs(string settingName, object? oldValue, object? newValue)
    {
        SettingName = settingName;
        OldValue = oldValue;
        NewValue = newValue;
    }
}
