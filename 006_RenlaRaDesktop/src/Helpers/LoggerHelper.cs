using Serilog;

namespace RenlaRa.Desktop.Helpers;

/// <summary>
/// Writes to the application log from code that has no injected logger, such as controls.
/// </summary>
public static class LoggerHelper
{
    public static void Error(string message) => Log.Error(message);
}
