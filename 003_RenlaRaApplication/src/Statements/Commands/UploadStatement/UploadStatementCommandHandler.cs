/*
 * Stores an uploaded statement file and records it as a Statement. It first checks that the
 * account exists and that the period is not reversed. It then writes the bytes twice: once through
 * the file storage service and once into the blob store. Finally it creates a Statement that holds
 * both the storage path and the value the blob store returned. Both writes happen before the
 * statement is added and saved, and the id is returned only after SaveChangesAsync completes.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Statements;
using System.IO;

namespace RenlaRa.Application.Statements.Commands.UploadStatement;

public class UploadStatementCommandHandler : IRequestHandler<UploadStatementCommand, Guid>
{
    private readonly IStatementRepository _statementRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFileStorageService _fileStorageService;
    private readonly IFileBlobStore _blobStore;

    public UploadStatementCommandHandler(
        IStatementRepository statementRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        IFileStorageService fileStorageService,
        IFileBlobStore blobStore)
    {
        _statementRepository = statementRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _fileStorageService = fileStorageService;
        _blobStore = blobStore;
    }

    public async Task<Guid> Handle(UploadStatementCommand command, CancellationToken cancellationToken)
    {
        // Verify account exists
        var accountId = AccountId.From(command.AccountId);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        if (account == null)
        {
            throw new InvalidOperationException($"Account {command.AccountId} not found.");
        }

        // Validate period
        if (command.PeriodEnd < command.PeriodStart)
        {
            // Equal start and end dates pass; only an end date strictly before the start date is
            // rejected.
            throw new InvalidOperationException("Period end date must be on or after period start date.");
        }

        // Save file to storage
        var storagePath = await _fileStorageService.SaveStatementAsync(
            command.AccountId,
            command.FileName,
            command.FileContent,
            cancellationToken);

        // Also store in content-addressable blob store
        var ext = Path.GetExtension(command.FileName).ToLowerInvariant();
        // The extension is lower-cased, so "May.PDF" gives ".pdf", and a file name without an
        // extension gives an empty string.
        var contentHash = await _blobStore.PutAsync(command.FileContent, ext, cancellationToken);

        // Create statement entity using account currency
        var amount = Money.FromCode(command.EndingBalance, account.Currency.Code);
        // The command carries no currency, so the ending balance takes the currency code of the
        // loaded account.
        var statement = Statement.Create(
            accountId,
            command.PeriodStart,
            command.PeriodEnd,
            amount,
            command.FileName,
            command.ContentType,
            storagePath);
        // GetStatementContentQueryHandler reads the bytes back by this value first and falls back
        // to storagePath.
        statement.SetContentHash(contentHash);

        await _statementRepository.AddAsync(statement, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return statement.Id.Value;
    }
}
