using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;

namespace RenlaRa.Application.Import.QboMigration.Stages;

/// <summary>
/// Stage 2: Creates categories in RenlaRa from QBO category mappings.
/// Reads QBO file once, matches against existing categories, and builds hierarchies.
/// </summary>
public interface IQboCategoryCreationStage
{
    /// <summary>
    /// Creates categories from mappings. Sorts mappings internally, detects circular references, builds hierarchies.
    /// </summary>
    Task<QboCategoryCreationResult> CreateCategoriesAsync(
        IReadOnlyList<CategoryMappingDto> mappings,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken ct = default);

    /// <summary>
    /// Gets existing categories from RenlaRa's database for mapping reference.
    /// </summary>
    Task<IReadOnlyList<ExistingCategoryDto>> GetExistingCategoriesAsync(CancellationToken ct = default);
}
