using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Stores learned payee-to-category mappings and payee descriptions.
/// </summary>
public interface IAILearningRepository
{
    /// <summary>
    /// Gets the learned categorization for a normalized payee, or null if none exists.
    /// </summary>
    Task<LearnedCategorization?> GetByPayeeAsync(string normalizedPayee, CancellationToken ct = default);

    /// <summary>
    /// Records a learned category for a normalized payee.
    /// </summary>
    Task RecordLearningAsync(
        string normalizedPayee,
        CategoryId categoryId,
        BusinessType businessType,
        CancellationToken ct = default);

    /// <summary>
    /// Gets all learned categorizations.
    /// </summary>
    Task<IEnumerable<LearnedCategorization>> GetAllAsync(CancellationToken ct = default);

    /// <summary>
    /// Deletes the learned categorization for a normalized payee.
    /// </summary>
    Task DeleteAsync(string normalizedPayee, CancellationToken ct = default);

    /// <summary>
    /// Gets the stored description for a normalized payee, or null if none exists.
    /// </summary>
    Task<string?> GetPayeeDescriptionAsync(string normalizedPayee, CancellationToken ct = default);

    /// <summary>
    /// Stores a description for a normalized payee.
    /// </summary>
    Task SetPayeeDescriptionAsync(string normalizedPayee, string description, CancellationToken ct = default);
}
