/*
 * Removes or disables a batch of linked bank accounts under one bank connection. It first loads
 * the connection and stops with a failed result if it is absent. It then loads each requested
 * account, skips ids that are missing or attached to another connection, and either disables and
 * updates or deletes the rest, depending on DisableOnly. All changes are saved with a single
 * SaveChangesAsync call after the loop. Any exception is caught and turned into a failed result
 * rather than thrown to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// RemoveLinkedAccountsCommand からの削除要求を処理するハンドラ。
/// 指定されたConnectionに属する複数のLinkedBankAccountを
/// 一括で削除または無効化する。
/// </summary>
public class RemoveLinkedAccountsCommandHandler : IRequestHandler<RemoveLinkedAccountsCommand, RemoveLinkedAccountsResult>
{
    private readonly IBankConnectionRepository _connectionRepository;
    private readonly ILinkedBankAccountRepository _linkedAccountRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional; every log call uses the null-conditional operator, so the handler runs the same
    /// with no logger supplied.
    /// </summary>
    private readonly ILogger<RemoveLinkedAccountsCommandHandler>? _logger;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public RemoveLinkedAccountsCommandHandler(
        IBankConnectionRepository connectionRepository,
        ILinkedBankAccountRepository linkedAccountRepository,
        IUnitOfWork unitOfWork,
        ILogger<RemoveLinkedAccountsCommandHandler>? logger = null)
    {
        _connectionRepository = connectionRepository;
        _linkedAccountRepository = linkedAccountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// RemoveLinkedAccountsCommand を処理
    /// </summary>
    public async Task<RemoveLinkedAccountsResult> Handle(RemoveLinkedAccountsCommand request, CancellationToken cancellationToken)
    {
        _logger?.LogInformation("[BankSync] RemoveLinkedAccountsCommand started: ConnectionId={ConnectionId}, Count={Count}, DisableOnly={DisableOnly}",
            request.BankConnectionId, request.LinkedAccountIds.Count, request.DisableOnly);

        try
        {
            // The typed id is used for the repository lookup and again for the ownership
            // comparison inside the loop.
            var connectionId = new BankConnectionId(request.BankConnectionId);

            // BankConnectionの存在確認
            var connection = await _connectionRepository.GetByIdAsync(connectionId, cancellationToken);
            // Returning here means no account is touched and nothing is saved.
            if (connection == null)
            {
                _logger?.LogError("[BankSync] BankConnection not found: {ConnectionId}", request.BankConnectionId);
                return RemoveLinkedAccountsResult.Failed($"BankConnection not found: {request.BankConnectionId}");
            }

            // Counts only accounts actually disabled or deleted; for example, three ids where one
            // is missing and one belongs to another connection end as Ok(1).
            var processedCount = 0;
            foreach (var linkedAccountIdValue in request.LinkedAccountIds)
            {
                var linkedAccountId = new LinkedBankAccountId(linkedAccountIdValue);
                var linkedAccount = await _linkedAccountRepository.GetByIdAsync(linkedAccountId, cancellationToken);
                
                if (linkedAccount == null)
                {
                    _logger?.LogWarning("[BankSync] LinkedBankAccount not found: {LinkedAccountId}", linkedAccountIdValue);
                    // A missing id is logged and skipped, so the rest of the batch is still
                    // processed.
                    continue;
                }

                // Connectionの所属チェック
                if (linkedAccount.ConnectionId != connectionId)
                {
                    _logger?.LogWarning("[BankSync] LinkedBankAccount {LinkedAccountId} does not belong to Connection {ConnectionId}", 
                        linkedAccountIdValue, request.BankConnectionId);
                    // Keeps a caller from removing an account through a connection it is not
                    // attached to.
                    continue;
                }

                if (request.DisableOnly)
                {
                    linkedAccount.Disable();
                    await _linkedAccountRepository.UpdateAsync(linkedAccount, cancellationToken);
                    _logger?.LogInformation("[BankSync] Disabled LinkedBankAccount: {LinkedAccountId}, ExternalId={ExternalId}", 
                        linkedAccountIdValue, linkedAccount.ExternalAccountId);
                }
                else
                {
                    // The log line below still reads ExternalAccountId from the in-memory object
                    // after the delete call.
                    await _linkedAccountRepository.DeleteAsync(linkedAccount, cancellationToken);
                    _logger?.LogInformation("[BankSync] Deleted LinkedBankAccount: {LinkedAccountId}, ExternalId={ExternalId}", 
                        linkedAccountIdValue, linkedAccount.ExternalAccountId);
                }

                processedCount++;
            }

            // Runs once for the whole batch; if any repository call in the loop throws, this is
            // not reached and the catch block returns Failed.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            _logger?.LogInformation("[BankSync] RemoveLinkedAccountsCommand completed: {ProcessedCount} accounts {Action}", 
                processedCount, request.DisableOnly ? "disabled" : "removed");
            
            return RemoveLinkedAccountsResult.Ok(processedCount);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankSync] RemoveLinkedAccountsCommand failed: {Message}", ex.Message);
            // Adds one level of inner exception text, giving a message shaped like "outer ->
            // inner".
            var message = ex.InnerException != null ? $"{ex.Message} -> {ex.InnerException.Message}" : ex.Message;
            return RemoveLinkedAccountsResult.Failed($"Failed to remove linked accounts: {message}");
        }
    }
}
