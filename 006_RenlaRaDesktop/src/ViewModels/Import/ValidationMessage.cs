using RenlaRa.Application.Common;

namespace RenlaRa.Desktop.ViewModels.Import;
/// <summary>A single validation message: severity (<see cref="ImportValidationSeverity" />)
/// + text.</summary>
public record ValidationMessage(ImportValidationSeverity Severity, string Message);
