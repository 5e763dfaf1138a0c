namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>Display row for a keyboard shortcut (Action name + key combination).</summary>
public record ShortcutItem(string Action, string Keys);
