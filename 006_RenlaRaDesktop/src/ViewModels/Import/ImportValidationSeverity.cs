namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Severity of an import validation message (<see cref="ValidationMessage"/>).
/// </summary>
public enum ImportValidationSeverity
{
    Success,
    Info,
    Warning,
    Error
}
