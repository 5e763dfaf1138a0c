namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// A file imported earlier, as listed on the file selection step.
/// </summary>
public sealed record RecentImport;
