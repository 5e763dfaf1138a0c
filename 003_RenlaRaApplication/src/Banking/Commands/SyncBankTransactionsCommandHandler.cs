/*
 * Syncs one bank connection. It checks that the connection is active, decrypts its access token
 * and picks the provider adapter. For each enabled linked account that has an internal account, it
 * fetches transactions, maps them to staging records and sends them through the mediator as a
 * staging command, adding up new and skipped counts. The outcome is then recorded on the
 * connection and saved; an exception skips that recording.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Pulls each enabled, linked account's transactions through the provider adapter and stages them
/// with <see cref="StagePendingTransactionsCommand"/>, then records the sync outcome on the
/// connection.
/// </summary>
public class SyncBankTransactionsCommandHandler : IRequestHandler<SyncBankTransactionsCommand, SyncBankTransactionsResult>
{
    private readonly IBankConnectionRepository _connectionRepository;
    private readonly IBankConnectionFactory _bankConnectionFactory;
    private readonly ITokenEncryptionService _tokenEncryption;
    private readonly IMediator _mediator;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<SyncBankTransactionsCommandHandler> _logger;

    public SyncBankTransactionsCommandHandler(
        IBankConnectionRepository connectionRepository,
        IBankConnectionFactory bankConnectionFactory,
        ITokenEncryptionService tokenEncryption,
        IMediator mediator,
        IUnitOfWork unitOfWork,
        ILogger<SyncBankTransactionsCommandHandler> logger)
    {
        _connectionRepository = connectionRepository;
        _bankConnectionFactory = bankConnectionFactory;
        _tokenEncryption = tokenEncryption;
        _mediator = mediator;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<SyncBankTransactionsResult> Handle(SyncBankTransactionsCommand request, CancellationToken cancellationToken)
    {
        // The linked accounts are loaded with the connection because the loop below walks them.
        var connection = await _connectionRepository.GetWithLinkedAccountsAsync(new BankConnectionId(request.ConnectionId), cancellationToken);
        if (connection is null)
        {
            return SyncBankTransactionsResult.Failed("Bank connection not found.");
        }

        // An inactive connection returns before any sync result is recorded on it.
        if (connection.Status != BankConnectionStatus.Active)
        {
            return SyncBankTransactionsResult.Failed($"Bank connection is not active. Status: {connection.Status}");
        }

        try
        {
            // An empty or null decrypted token ends the sync before the adapter is asked for data.
            var accessToken = _tokenEncryption.Decrypt(connection.AccessTokenEncrypted);
            if (string.IsNullOrEmpty(accessToken))
            {
                return SyncBankTransactionsResult.Failed("Failed to decrypt access token.");
            }

            var adapter = _bankConnectionFactory.GetAdapter(connection.Provider);
            var newTransactions = 0;
            var skippedTransactions = 0;
            var errors = new List<string>();

            // Disabled accounts and accounts with no internal account add nothing to either count.
            foreach (var linkedAccount in connection.LinkedAccounts.Where(a => a.IsEnabled && a.InternalAccountId is not null))
            {
                // StartDate is turned into midnight of that day. Without a StartDate, each account
                // continues from its own LastSyncDate.
                var since = request.StartDate?.ToDateTime(TimeOnly.MinValue) ?? linkedAccount.LastSyncDate;
                var fetched = await adapter.GetTransactionsAsync(accessToken, linkedAccount.ExternalAccountId, since, cancellationToken);

                // EndDate compares only the date part, so transactions at any time on the EndDate
                // are kept. A blank payee is staged as "Unknown".
                var staged = fetched
                    .Where(t => request.EndDate is null || DateOnly.FromDateTime(t.Date) <= request.EndDate.Value)
                    .Select(t => new StagedTransactionDto(
                        t.ExternalId,
                        t.Date,
                        t.Amount,
                        string.IsNullOrWhiteSpace(t.PayeeName) ? "Unknown" : t.PayeeName,
                        t.MerchantName,
                        t.Category,
                        t.IsPending,
                        t.Memo))
                    .ToList();

                // The InternalAccountId null-forgiving access relies on the filter above. The
                // account's CurrentBalance is passed as the bank-reported balance.
                var result = await _mediator.Send(new StagePendingTransactionsCommand(
                    linkedAccount.Id.Value,
                    linkedAccount.InternalAccountId!.Value,
                    staged,
                    linkedAccount.CurrentBalance), cancellationToken);

                // A failed staging counts every mapped transaction of that account as skipped, and
                // the loop moves on to the next account.
                if (!result.Success)
                {
                    _logger.LogWarning("Staging failed for linked account {LinkedAccountId}: {Error}", linkedAccount.Id.Value, result.ErrorMessage);
                    errors.Add($"{linkedAccount.Name}: {result.ErrorMessage}");
                    skippedTransactions += staged.Count;
                    continue;
                }

                // Transactions held back for duplicate review are not imported by this sync.
                newTransactions += result.StagedCount;
                // Example: 7 staged, 2 skipped and 1 review item give 7 new and 3 skipped.
                skippedTransactions += result.SkippedCount + (result.ReviewItems?.Count ?? 0);
            }

            // One failing account marks the whole sync as failed. The counts from accounts that
            // did stage are still returned, with every error message joined by "; ".
            if (errors.Count > 0)
            {
                connection.RecordFailedSync(DateTime.UtcNow, string.Join("; ", errors));
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                return new SyncBankTransactionsResult(false, newTransactions, skippedTransactions, string.Join("; ", errors));
            }

            connection.RecordSuccessfulSync(DateTime.UtcNow);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("Synced bank connection {ConnectionId}: {New} new, {Skipped} skipped",
                request.ConnectionId, newTransactions, skippedTransactions);
            return new SyncBankTransactionsResult(true, newTransactions, skippedTransactions);
        }
        catch (Exception ex)
        {
            // Exceptions from decryption, the adapter, the fetch or the mediator end here. They
            // return only the message, and nothing is recorded on the connection.
            _logger.LogError(ex, "Bank sync failed for connection {ConnectionId}", request.ConnectionId);
            return SyncBankTransactionsResult.Failed(ex.Message);
        }
    }
}
