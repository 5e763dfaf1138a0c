namespace RenlaRa.Desktop.Services;

/// <summary>
/// Manages launching the application when the user logs in.
/// </summary>
public interface IStartupService
{
    /// <summary>
    /// Turns launch-at-login on or off; IsLaunchAtStartupEnabled reads it back.
    /// </summary>
    void SetLaunchAtStartup(bool enabled);

    bool IsLaunchAtStartupEnabled();
}
