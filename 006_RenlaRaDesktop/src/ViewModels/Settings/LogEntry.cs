/*
 * Holds one displayed log line: its level, text, level tag, and the brush used to color it, white
 * by default.
 */
using Avalonia.Media;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Logging;

namespace RenlaRa.Desktop.ViewModels.Settings;

public class LogEntry
{
    public LogLevel Level { get; set; }
    public string Text { get; set; } = string.Empty;
    public IBrush Color { get; set; } = Brushes.White;
    public string LevelTag { get; set; } = string.Empty;
}
