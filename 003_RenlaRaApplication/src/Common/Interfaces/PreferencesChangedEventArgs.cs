/*
 * Event data naming the preference that changed, with its old and new values, both untyped and
 * either possibly null.
 */
namespace RenlaRa.Application.Common.Interfaces;

public class PreferencesChangedEventArgs : EventArgs
{
    public string PreferenceName { get; }
    public object? OldValue { get; }
    public object? NewValue { get; }

    public PreferencesChangedEventArgs(
        string preferenceName,
        object? oldValue,
        object? newValue)
    {
        PreferenceName = preferenceName;
        OldValue = oldValue;
        NewValue = newValue;
    }
}
