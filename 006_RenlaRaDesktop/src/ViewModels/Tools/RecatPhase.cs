namespace RenlaRa.Desktop.ViewModels.Tools;

/// <summary>
/// The recategorization tool's phases, in the order a run goes through them.
/// </summary>
public enum RecatPhase
{
    Setup,
    Analysis,
    Processing,
    Preview,
    ConflictResolution,
    Applying,
    Summary
}
