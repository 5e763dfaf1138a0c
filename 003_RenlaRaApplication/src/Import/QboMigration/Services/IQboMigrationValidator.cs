using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Service for validating a QBO migration configuration before execution.
/// </summary>
public interface IQboMigrationValidator
{
    /// <summary>
    /// Validates the account and category mappings against the QBO JSON data and existing database.
    /// Returns a list of validation issues found.
    /// </summary>
    /// <param name="accountMappings">User-configured account mappings.</param>
    /// <param name="categoryMappings">User-configured category mappings.</param>
    /// <param name="analysis">The QBO file analysis containing accounts, categories, transactions.</param>
    /// <returns>List of validation issues (empty if valid).</returns>
    IReadOnlyList<ValidationIssueDto> Validate(
        IReadOnlyList<AccountMappingDto> accountMappings,
        IReadOnlyList<CategoryMappingDto> categoryMappings,
        QboMigrationAnalysisDto analysis);
}
