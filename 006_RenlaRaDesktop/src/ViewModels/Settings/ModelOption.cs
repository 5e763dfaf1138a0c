/*
 * Holds one selectable AI model entry; ToString returns DisplayText, and only IsDownloaded and
 * DisplayText can change after creation.
 */
namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// A selectable AI model entry
/// </summary>
public class ModelOption
{
    public string ModelName { get; init; } = string.Empty;

    public string FileName { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public string FormattedSize { get; init; } = string.Empty;

    public bool IsDownloaded { get; set; }

    public string DisplayText { get; set; } = string.Empty;

    public override string ToString() => DisplayText;
}
