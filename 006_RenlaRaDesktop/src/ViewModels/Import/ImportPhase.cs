namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Where the import step is: not started, running, or finished as complete, cancelled or failed.
/// </summary>
public enum ImportPhase
{
    NotStarted,
    Importing,
    Complete,
    Cancelled,
    Error
}
