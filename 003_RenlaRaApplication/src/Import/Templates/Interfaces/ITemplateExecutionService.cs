using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Templates.DTOs;

namespace RenlaRa.Application.Import.Templates.Interfaces;

/// <summary>
/// Interface for executing bank statement templates.
/// Enables parsing of PDF bank statements that have templates.
/// </summary>
public interface ITemplateExecutionService
{
    /// <summary>
    /// Executes a bank statement template to parse a PDF statement.
    /// </summary>
    /// <param name="pdfBytes">The PDF file content as bytes.</param>
    /// <param name="template">The template DTO with database ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Result containing parsed transactions and metadata.</returns>
    Task<BankStatementParseResult> ExecuteTemplateAsync(
        byte[] pdfBytes,
        BankStatementTemplateDto template,
        CancellationToken ct = default);

    /// <summary>
    /// Checks if the template execution service is available.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if the service is available, false otherwise.</returns>
    Task<bool> IsServiceAvailableAsync(CancellationToken ct = default);
}
