namespace RenlaRa.Presentation.Avalonia.Properties;

/// <summary>
/// Application resources. App.axaml.cs imports this namespace; no caller names a resource from it,
/// so the class holds none.
/// </summary>
internal static class Resources
{
}
