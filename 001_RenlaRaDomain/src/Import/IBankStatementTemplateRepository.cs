using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import;

/// <summary>
/// Repository for bank statement templates
/// </summary>
public interface IBankStatementTemplateRepository : IRepository<BankStatementTemplate, BankStatementTemplateId>
{
    /// <summary>
    /// Gets a template by its fingerprint (exact match).
    /// </summary>
    Task<IEnumerable<BankStatementTemplate>> GetByFingerprintAsync(string fingerprint, CancellationToken ct = default);

    /// <summary>
    /// Gets templates by bank name (fuzzy match).
    /// </summary>
    Task<IEnumerable<BankStatementTemplate>> GetByBankNameAsync(string bankName, CancellationToken ct = default);

    /// <summary>
    /// Gets all usable templates (approved or published).
    /// </summary>
    Task<IEnumerable<BankStatementTemplate>> GetUsableTemplatesAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets all published (public) templates.
    /// </summary>
    Task<IEnumerable<BankStatementTemplate>> GetPublishedTemplatesAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets the best matching template for a fingerprint.
    /// Tries exact match first, then fuzzy match by bank name.
    /// </summary>
    Task<BankStatementTemplate?> GetBestMatchAsync(
        string fingerprint,
        string? bankName = null,
        CancellationToken ct = default);

    /// <summary>
    /// Gets templates created by a specific user.
    /// </summary>
    Task<IEnumerable<BankStatementTemplate>> GetByUserAsync(string userId, CancellationToken ct = default);

    /// <summary>
    /// Gets all variant templates of a parent template.
    /// </summary>
    Task<IEnumerable<BankStatementTemplate>> GetVariantsAsync(BankStatementTemplateId parentId, CancellationToken ct = default);

    /// <summary>
    /// Checks if a template exists with the given fingerprint.
    /// </summary>
    Task<bool> FingerprintExistsAsync(string fingerprint, BankStatementTemplateId? excludeId = null, CancellationToken ct = default);
}
