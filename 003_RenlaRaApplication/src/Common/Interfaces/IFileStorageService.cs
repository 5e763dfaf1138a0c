namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Abstraction for file storage operations.
/// </summary>
public interface IFileStorageService
{
    /// <summary>
    /// Saves a bank statement and returns the storage path.
    /// </summary>
    Task<string> SaveStatementAsync(
        Guid accountId,
        string fileName,
        byte[] content,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a statement by its storage path.
    /// </summary>
    Task<byte[]?> GetStatementAsync(string storagePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a statement file.
    /// </summary>
    Task DeleteStatementAsync(string storagePath, CancellationToken cancellationToken = default);
}
