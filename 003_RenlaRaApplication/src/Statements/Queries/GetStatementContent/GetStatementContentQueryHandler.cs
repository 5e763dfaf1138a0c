/*
 * Returns a statement's file bytes, or null when the statement is unknown or neither storage
 * location yields content. The blob store is tried first by content hash; the file storage path is
 * used when no hash is set or the blob is missing.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Queries.GetStatementContent;

public class GetStatementContentQueryHandler : IRequestHandler<GetStatementContentQuery, byte[]?>
{
    private readonly IStatementRepository _statementRepository;
    private readonly IFileBlobStore _blobStore;
    private readonly IFileStorageService _fileStorageService;

    public GetStatementContentQueryHandler(
        IStatementRepository statementRepository,
        IFileBlobStore blobStore,
        IFileStorageService fileStorageService)
    {
        _statementRepository = statementRepository;
        _blobStore = blobStore;
        _fileStorageService = fileStorageService;
    }

    public async Task<byte[]?> Handle(GetStatementContentQuery query, CancellationToken cancellationToken)
    {
        var statement = await _statementRepository.GetByIdAsync(
            StatementId.From(query.StatementId), cancellationToken);

        if (statement == null)
            return null;

        // Prefer content-hash based storage
        if (!string.IsNullOrWhiteSpace(statement.ContentHash))
        {
            // A FileNotFoundException from the blob store is swallowed, so a statement whose blob
            // is gone can still be served from StoragePath; any other exception propagates.
            try
            {
                return await _blobStore.ReadAllAsync(statement.ContentHash, cancellationToken);
            }
            catch (FileNotFoundException) { }
        }

        // Fallback to legacy file path storage
        if (!string.IsNullOrWhiteSpace(statement.StoragePath))
            return await _fileStorageService.GetStatementAsync(statement.StoragePath, cancellationToken);

        return null;
    }
}
