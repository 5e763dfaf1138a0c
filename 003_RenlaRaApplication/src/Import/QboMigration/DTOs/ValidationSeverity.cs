namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Severity level for validation issues.
/// </summary>
public enum ValidationSeverity
{
    /// <summary>Informational, not blocking.</summary>
    Info = 0,

    /// <summary>Warning, should review but not blocking.</summary>
    Warning = 1,

    /// <summary>Error, must be fixed before migration can proceed.</summary>
    Error = 2
}
