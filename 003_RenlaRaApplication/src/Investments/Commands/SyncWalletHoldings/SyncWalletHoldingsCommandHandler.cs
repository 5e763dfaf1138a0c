/*
 * Pulls token balances for one wallet connection's address from a provider chosen by the
 * connection's chain, and mirrors them into holdings on the connection's account, creating crypto
 * securities when needed. Handle first checks the connection: it must exist, be enabled, have a
 * provider, and be outside the minimum sync interval. It then updates or creates a holding for
 * each positive balance and zeroes this connection's holdings that were not returned. The sync
 * outcome is recorded on the connection and saved through the unit of work, on both the success
 * and failure paths.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.SyncWalletHoldings;

public class SyncWalletHoldingsCommandHandler : IRequestHandler<SyncWalletHoldingsCommand, SyncWalletHoldingsResult>
{
    /// <summary>
    /// Throttle window checked against LastSyncDate. For example, a connection synced 3 minutes ago
    /// is skipped, while one synced 6 minutes ago proceeds.
    /// </summary>
    private static readonly TimeSpan MinSyncInterval = TimeSpan.FromMinutes(5);

    private readonly IWalletConnectionRepository _walletConnectionRepository;
    private readonly IWalletBalanceProviderFactory _providerFactory;
    private readonly ISecurityRepository _securityRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<SyncWalletHoldingsCommandHandler> _logger;

    public SyncWalletHoldingsCommandHandler(
        IWalletConnectionRepository walletConnectionRepository,
        IWalletBalanceProviderFactory providerFactory,
        ISecurityRepository securityRepository,
        IHoldingRepository holdingRepository,
        IUnitOfWork unitOfWork,
        ILogger<SyncWalletHoldingsCommandHandler> logger)
    {
        _walletConnectionRepository = walletConnectionRepository;
        _providerFactory = providerFactory;
        _securityRepository = securityRepository;
        _holdingRepository = holdingRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<SyncWalletHoldingsResult> Handle(SyncWalletHoldingsCommand request, CancellationToken cancellationToken)
    {
        // The typed id is reused later to filter this wallet's holdings and to stamp newly created
        // ones.
        var connectionId = new WalletConnectionId(request.WalletConnectionId);
        var connection = await _walletConnectionRepository.GetByIdAsync(connectionId, cancellationToken);

        if (connection is null)
        {
            return SyncWalletHoldingsResult.Failed("Wallet connection not found.");
        }

        if (!connection.IsEnabled)
        {
            return SyncWalletHoldingsResult.Failed("Wallet connection is disabled.");
        }

        if (!_providerFactory.IsProviderAvailable(connection.Chain))
        {
            return SyncWalletHoldingsResult.Failed($"No provider available for {connection.Chain}.");
        }

        // Enforce minimum sync interval to avoid rate-limit storms (e.g. user spams Sync button)
        if (connection.LastSyncDate.HasValue &&
            DateTime.UtcNow - connection.LastSyncDate.Value < MinSyncInterval)
        {
            _logger.LogInformation(
                "Skipping wallet sync for {Chain} address {Address} — last synced {Ago:mm\\:ss} ago (minimum interval: {Interval}m)",
                connection.Chain,
                connection.Address,
                DateTime.UtcNow - connection.LastSyncDate.Value,
                MinSyncInterval.TotalMinutes);
            // A throttled call reports success with all counts at zero and leaves the connection
            // and its LastSyncDate unchanged, the same result shape as a sync that found nothing.
            return SyncWalletHoldingsResult.Ok(0, 0, 0);
        }

        try
        {
            var provider = _providerFactory.GetProvider(connection.Chain);
            // One timestamp, taken before the fetch, is stamped on every holding touched and on
            // the connection, so all records from this run carry the same sync time.
            var syncTime = DateTime.UtcNow;

            _logger.LogInformation(
                "Starting wallet sync for {Chain} address {Address} (connection {Id})",
                connection.Chain,
                connection.Address,
                connection.Id.Value);

            var result = await provider.GetBalancesAsync(connection.Address, cancellationToken);

            if (!result.IsSuccess)
            {
                // The provider error is recorded and saved before returning; no holdings have been
                // touched at this point.
                connection.RecordFailedSync(syncTime, result.Error);
                await _walletConnectionRepository.UpdateAsync(connection, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                return SyncWalletHoldingsResult.Failed(result.Error);
            }

            // Zero balances are treated as absent. A token returned with balance 0 therefore falls
            // to the second loop, which zeroes its holding if it still has shares.
            var nonZeroBalances = result.Balances.Where(b => b.Balance > 0).ToList();

            int created = 0;
            int updated = 0;

            // Get existing holdings for this account that came from this wallet
            var existingHoldings = (await _holdingRepository.GetByAccountAsync(connection.AccountId, true, cancellationToken))
                .Where(h => h.WalletConnectionId == connectionId)
                .ToList();

            // Security ids seen in this run; the zeroing pass below uses them to find holdings the
            // provider no longer reports.
            var syncedSecurityIds = new HashSet<SecurityId>();

            foreach (var tokenBalance in nonZeroBalances)
            {
                var security = await ResolveOrCreateCryptoSecurityAsync(tokenBalance.Symbol, tokenBalance.Name, cancellationToken);
                syncedSecurityIds.Add(security.Id);

                // Matching is by security only. Holdings created in this loop are not added to
                // existingHoldings, so they are not found here on later iterations.
                var existingHolding = existingHoldings.FirstOrDefault(h => h.SecurityId == security.Id);

                if (existingHolding is not null)
                {
                    existingHolding.UpdateFromWalletSync(tokenBalance.Balance, syncTime);
                    await _holdingRepository.UpdateAsync(existingHolding, cancellationToken);
                    updated++;
                }
                else
                {
                    // A new holding is tied to this connection so later syncs can find it, with
                    // Money.Zero in USD passed as its monetary argument.
                    var holding = Domain.Investments.Holding.CreateFromWallet(
                        connection.AccountId,
                        security.Id,
                        tokenBalance.Balance,
                        Money.Zero(Currency.USD),
                        connectionId,
                        syncTime);
                    await _holdingRepository.AddAsync(holding, cancellationToken);
                    created++;
                }
            }

            // Holdings that were on the wallet but no longer returned have balance = 0
            foreach (var holding in existingHoldings)
            {
                // Skipping holdings already at zero avoids rewriting them on every sync. For
                // example, a holding at 2.5 shares whose token was not returned is set to 0 and
                // counted as updated.
                if (!syncedSecurityIds.Contains(holding.SecurityId) && holding.Shares > 0)
                {
                    holding.UpdateFromWalletSync(0, syncTime);
                    await _holdingRepository.UpdateAsync(holding, cancellationToken);
                    updated++;
                }
            }

            // Success is recorded only after every holding change has been queued; this single
            // SaveChangesAsync persists them together with the connection.
            connection.RecordSuccessfulSync(syncTime);
            await _walletConnectionRepository.UpdateAsync(connection, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "Wallet sync completed for {Chain} address {Address}: {Found} tokens, {Created} created, {Updated} updated",
                connection.Chain, connection.Address,
                nonZeroBalances.Count, created, updated);

            // The first count is the number of positive balances returned, not the number of
            // securities created.
            return SyncWalletHoldingsResult.Ok(nonZeroBalances.Count, created, updated);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Wallet sync failed for {Chain} address {Address} (connection {Id})",
                connection.Chain, connection.Address, connection.Id.Value);

            // The current time is used because syncTime is declared inside the try block. The
            // message stored on the connection is the raw exception message, while the result
            // prefixes it with "Sync failed:".
            connection.RecordFailedSync(DateTime.UtcNow, ex.Message);
            await _walletConnectionRepository.UpdateAsync(connection, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return SyncWalletHoldingsResult.Failed($"Sync failed: {ex.Message}");
        }
    }

    /// <summary>
    /// A crypto security with the exact symbol match is reused. If the symbol belongs to a
    /// non-crypto security, crypto securities are searched case-insensitively. Otherwise a new
    /// crypto security is created with the symbol upper-cased. For example, "eth" with nothing
    /// stored creates "ETH", and "ABC" held by an equity with no crypto "abc" creates a crypto
    /// "ABC" alongside it.
    /// </summary>
    private async Task<Security> ResolveOrCreateCryptoSecurityAsync(string symbol, string name, CancellationToken cancellationToken)
    {
        var existing = await _securityRepository.GetBySymbolAsync(symbol, cancellationToken);

        if (existing is not null && existing.Type == SecurityType.Crypto)
        {
            return existing;
        }

        if (existing is not null)
        {
            // Another security already uses this symbol — look for an existing crypto security with matching symbol
            var cryptoBySymbol = (await _securityRepository.GetByTypeAsync(SecurityType.Crypto, cancellationToken))
                .FirstOrDefault(s => s.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase));

            if (cryptoBySymbol is not null)
            {
                return cryptoBySymbol;
            }
        }

        var security = Security.CreateCrypto(symbol.ToUpperInvariant(), name);
        await _securityRepository.AddAsync(security, cancellationToken);

        // The log shows the symbol as passed in, not the upper-cased form that was stored.
        _logger.LogInformation("Created crypto security: {Symbol} ({Name})", symbol, name);

        return security;
    }
}
