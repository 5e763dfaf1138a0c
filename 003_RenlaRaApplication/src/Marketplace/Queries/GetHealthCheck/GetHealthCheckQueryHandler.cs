/*
 * Builds the marketplace health check by running six checks one after another, each yielding
 * either a list of problem items or a count. Three checks query repositories inline, two delegate
 * to other queries through the mediator, and one reads a repository count directly. Each raw
 * result goes to a static score builder that maps its size or contents to a "green", "yellow" or
 * "red" status with a summary line. Scores are aggregated into a healthy count, and the raw lists
 * are returned alongside so callers can show details without querying again.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetFeeAnomalies;
using RenlaRa.Application.Marketplace.Queries.GetSettlementGaps;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetHealthCheck;

/// <summary>
/// Handler for GetHealthCheckQuery. Runs all 6 lightweight health checks and aggregates
/// per-check scores together with a count of healthy checks.
/// </summary>
public class GetHealthCheckQueryHandler : IRequestHandler<GetHealthCheckQuery, GetHealthCheckResult>
{
    /// <summary>
    /// Shared by the unmapped-fee count and both date-range settlement scans.
    /// </summary>
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IMediator _mediator;
    private readonly ILogger<GetHealthCheckQueryHandler> _logger;

    public GetHealthCheckQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        IAccountRepository accountRepository,
        IMediator mediator,
        ILogger<GetHealthCheckQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _accountRepository = accountRepository;
        _mediator = mediator;
        _logger = logger;
    }

    /// <summary>
    /// Every check is awaited in sequence and nothing here catches exceptions, so a failure in any
    /// check propagates out and no partial result is returned.
    /// </summary>
    public async Task<GetHealthCheckResult> Handle(GetHealthCheckQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Running marketplace health check");

        // Scores are appended in check order, so index 0 is clearing balances and index 5 is fee
        // anomalies.
        var scores = new List<HealthCheckScoreDto>();

        // 1. Clearing account balances (inline — simple account/balance query)
        var clearingBalances = await CheckClearingBalancesAsync(cancellationToken);
        scores.Add(BuildClearingBalanceScore(clearingBalances));

        // 2. Unmapped fees (inline — calls repository)
        var unmappedFeeCount = await _settlementRepository.GetUnmappedLineCountAsync(cancellationToken);
        scores.Add(BuildUnmappedFeeScore(unmappedFeeCount));

        // 3. Uncategorized reimbursements (inline — scans settlement lines)
        var uncategorizedReimbursements = await CheckUncategorizedReimbursementsAsync(cancellationToken);
        scores.Add(BuildReimbursementScore(uncategorizedReimbursements));

        // 4. Settlement gaps (via MediatR)
        var gapsResult = await _mediator.Send(new GetSettlementGapsQuery(), cancellationToken);
        scores.Add(BuildSettlementGapScore(gapsResult.Gaps));

        // 5. Unmatched settlements (inline — date range scan)
        var unmatchedSettlements = await CheckUnmatchedSettlementsAsync(cancellationToken);
        scores.Add(BuildReconciliationScore(unmatchedSettlements));

        // 6. Fee anomalies (via MediatR)
        var anomalyResult = await _mediator.Send(new GetFeeAnomaliesQuery(), cancellationToken);
        scores.Add(BuildFeeAnomalyScore(anomalyResult.Anomalies));

        // Aggregate: count healthy checks
        var healthyCount = scores.Count(s => s.Status == "green");

        // HealthyCount matches only the exact lowercase "green"; TotalChecks comes from the list
        // size, which is six here. For example, four green scores give 4 of 6. CheckedAt uses UTC,
        // while the date windows below use the local DateTime.Today.
        var result = new HealthCheckResultDto
        {
            Scores = scores,
            HealthyCount = healthyCount,
            TotalChecks = scores.Count,
            CheckedAt = DateTime.UtcNow
        };

        // Raw check outputs are passed through unchanged next to the aggregated scores.
        return new GetHealthCheckResult
        {
            Result = result,
            ClearingBalances = clearingBalances,
            UnmappedFeeCount = unmappedFeeCount,
            UncategorizedReimbursements = uncategorizedReimbursements,
            SettlementGaps = gapsResult.Gaps,
            UnmatchedSettlements = unmatchedSettlements,
            FeeAnomalies = anomalyResult.Anomalies
        };
    }

    /// <summary>
    /// Loads the current balance of the clearing account of each active marketplace account.
    /// </summary>
    private async Task<IReadOnlyList<ClearingAccountBalanceDto>> CheckClearingBalancesAsync(CancellationToken cancellationToken)
    {
        // The accounts are materialized once so the loop below iterates a fixed list.
        var accounts = (await _marketplaceAccountRepository.GetActiveAsync(cancellationToken)).ToList();
        var balances = new List<ClearingAccountBalanceDto>();

        foreach (var account in accounts)
        {
            // Each clearing account is loaded with its own repository call. Accounts that are not
            // found are skipped, so the result can hold fewer entries than there are active
            // accounts.
            var clearingAccount = await _accountRepository.GetByIdAsync(account.ClearingAccountId, cancellationToken);
            if (clearingAccount is null) continue;

            balances.Add(new ClearingAccountBalanceDto
            {
                AccountId = clearingAccount.Id.Value,
                AccountName = clearingAccount.Name,
                Platform = account.Platform,
                Balance = clearingAccount.CurrentBalance.Amount,
                CurrencyCode = clearingAccount.CurrentBalance.Currency.Code
            });
        }

        return balances;
    }

    /// <summary>
    /// Inline check: Scans settlement lines in the last 12 months for reimbursement entries
    /// whose category assignment is uncertain.
    /// </summary>
    private async Task<IReadOnlyList<FbaReimbursementDto>> CheckUncategorizedReimbursementsAsync(CancellationToken cancellationToken)
    {
        // The window runs from twelve months before the local date today up to today.
        var oneYearAgo = DateOnly.FromDateTime(DateTime.Today).AddMonths(-12);
        var today = DateOnly.FromDateTime(DateTime.Today);

        var settlements = await _settlementRepository.GetAllByDateRangeAsync(
            oneYearAgo, today, includeLines: true, cancellationToken);

        var reimbursements = new List<FbaReimbursementDto>();

        foreach (var settlement in settlements)
        {
            // A line qualifies only when all three conditions hold: it is an Adjustment, its
            // mapping confidence is Unmapped, and "reimbursement" appears case-insensitively in
            // either description. A line described as "FBA Inventory Reimbursement" would match.
            foreach (var line in settlement.Lines.Where(l =>
                l.LineCategory == SettlementLineCategory.Adjustment &&
                l.MappingConfidence == MappingConfidence.Unmapped &&
                (l.NormalizedDescription.Contains("reimbursement", StringComparison.OrdinalIgnoreCase) ||
                 l.AmountDescription.Contains("reimbursement", StringComparison.OrdinalIgnoreCase))))
            {
                // The absolute amount is reported, so a negative adjustment of -25.00 shows as
                // 25.00. CurrentCategory is "Mapped" only when a category id is present and null
                // otherwise.
                reimbursements.Add(new FbaReimbursementDto
                {
                    PostingDate = line.PostingDate,
                    SettlementId = settlement.ExternalSettlementId,
                    Description = line.NormalizedDescription,
                    Amount = Math.Abs(line.Amount.Amount),
                    CurrentCategory = line.MappedCategoryId is not null ? "Mapped" : null
                });
            }
        }

        return reimbursements;
    }

    /// <summary>
    /// Inline check: Scans for settlements in the last 90 days that have no matching
    /// deposit transaction and no reconciliation record.
    /// </summary>
    private async Task<IReadOnlyList<ReconciliationStatusDto>> CheckUnmatchedSettlementsAsync(CancellationToken cancellationToken)
    {
        // Lines are not loaded here because only settlement header fields are read.
        var ninetyDaysAgo = DateOnly.FromDateTime(DateTime.Today).AddDays(-90);
        var today = DateOnly.FromDateTime(DateTime.Today);

        var settlements = await _settlementRepository.GetAllByDateRangeAsync(
            ninetyDaysAgo, today, includeLines: false, cancellationToken);

        // Load marketplace account mapping for display names
        var accounts = (await _marketplaceAccountRepository.GetActiveAsync(cancellationToken)).ToList();
        // The lookup keys only active accounts; ToDictionary throws if two accounts share an Id.
        var accountLookup = accounts.ToDictionary(a => a.Id);

        var unmatched = new List<ReconciliationStatusDto>();

        foreach (var settlement in settlements)
        {
            // A settlement counts as unmatched only if it has neither a matched deposit nor the
            // reconciled flag; either one alone excludes it.
            if (settlement.MatchedDepositTransactionId is null && !settlement.IsReconciled)
            {
                // Settlements whose account is not in the active lookup fall back to the name
                // "Unknown" and the Amazon platform.
                var marketplaceAccountName = accountLookup.TryGetValue(settlement.MarketplaceAccountId, out var ma)
                    ? ma.Name : "Unknown";
                var marketplacePlatform = accountLookup.TryGetValue(settlement.MarketplaceAccountId, out var ma2)
                    ? ma2.Platform : MarketplacePlatform.Amazon;

                // When the stored net payout is exactly zero, it is derived from gross sales minus
                // fees minus refunds. For example, 1000 - 150 - 50 gives 800.
                unmatched.Add(new ReconciliationStatusDto
                {
                    SettlementId = settlement.ExternalSettlementId,
                    AccountName = marketplaceAccountName,
                    Platform = marketplacePlatform,
                    DepositDate = settlement.DepositDate,
                    NetPayout = settlement.NetPayout.Amount != 0
                        ? settlement.NetPayout.Amount
                        : settlement.GrossSales.Amount - settlement.TotalFees.Amount - settlement.TotalRefunds.Amount,
                    IsMatched = false,
                    SettlementEntityId = settlement.Id.Value
                });
            }
        }

        return unmatched;
    }

    // --- Score builders ---

    internal static HealthCheckScoreDto BuildClearingBalanceScore(
        IReadOnlyList<ClearingAccountBalanceDto> balances)
    {
        // With no clearing balances the check reports green with HasSufficientData false, so it
        // still adds to the healthy count.
        if (balances.Count == 0)
        {
            return new HealthCheckScoreDto
            {
                CheckName = "Clearing Account Balances",
                Status = "green",
                Summary = "No clearing accounts configured",
                HasSufficientData = false
            };
        }

        // The largest absolute balance decides the status, so a -250 balance weighs the same as
        // +250.
        var maxBalance = balances.Max(b => Math.Abs(b.Balance));

        // Below 0.01 is green, 0.01 through 100 is yellow, and above 100 is red. With balances 50
        // and -250 the maximum is 250, giving red, and the summary counts only the one balance
        // over 100, not the 50.
        var (status, summary) = maxBalance switch
        {
            < 0.01m => ("green", "All clearing accounts are balanced"),
            <= 100m => ("yellow", $"{balances.Count(b => Math.Abs(b.Balance) >= 0.01m)} clearing account(s) have small outstanding balances"),
            _ => ("red", $"{balances.Count(b => Math.Abs(b.Balance) > 100m)} clearing account(s) have balances exceeding $100")
        };

        return new HealthCheckScoreDto
        {
            CheckName = "Clearing Account Balances",
            Status = status,
            Summary = summary
        };
    }

    /// <summary>
    /// Like the other builders, this is static and depends only on its input, so it can be
    /// exercised without an instance.
    /// </summary>
    internal static HealthCheckScoreDto BuildUnmappedFeeScore(int unmappedCount)
    {
        // Zero is green, 1 to 10 is yellow and more than 10 is red. Any value of 10 or less other
        // than zero falls into the yellow arm.
        var (status, summary) = unmappedCount switch
        {
            0 => ("green", "All fees are mapped"),
            <= 10 => ("yellow", $"{unmappedCount} unmapped fee(s) awaiting review"),
            _ => ("red", $"{unmappedCount} unmapped fee(s) — review recommended")
        };

        return new HealthCheckScoreDto
        {
            CheckName = "Unmapped Fees",
            Status = status,
            Summary = summary
        };
    }

    internal static HealthCheckScoreDto BuildReimbursementScore(
        IReadOnlyList<FbaReimbursementDto> reimbursements)
    {
        var count = reimbursements.Count;

        // Zero is green, 1 to 5 is yellow and 6 or more is red.
        var (status, summary) = count switch
        {
            0 => ("green", "No uncategorized reimbursements"),
            <= 5 => ("yellow", $"{count} uncategorized reimbursement(s) found"),
            _ => ("red", $"{count} uncategorized reimbursement(s) — review recommended")
        };

        return new HealthCheckScoreDto
        {
            CheckName = "FBA Reimbursements",
            Status = status,
            Summary = summary
        };
    }

    /// <summary>
    /// Only the status text of each gap is read here.
    /// </summary>
    internal static HealthCheckScoreDto BuildSettlementGapScore(IReadOnlyList<SettlementGapDto> gaps)
    {
        // Statuses are compared as exact lowercase strings, and gaps with any other status affect
        // neither count.
        var overdueCount = gaps.Count(g => g.Status == "overdue");
        var lateCount = gaps.Count(g => g.Status == "late");

        // Overdue takes precedence, so 2 overdue and 3 late gaps give red with a summary that
        // mentions only the overdue ones. Green requires both counts to be zero.
        var (status, summary) = (overdueCount, lateCount) switch
        {
            ( > 0, _) => ("red", $"{overdueCount} platform(s) have overdue settlements"),
            (0, > 0) => ("yellow", $"{lateCount} platform(s) have late settlements"),
            _ => ("green", "All settlement cadences are on track")
        };

        return new HealthCheckScoreDto
        {
            CheckName = "Settlement Gaps",
            Status = status,
            Summary = summary
        };
    }

    internal static HealthCheckScoreDto BuildReconciliationScore(
        IReadOnlyList<ReconciliationStatusDto> unmatched)
    {
        var count = unmatched.Count;

        // Zero is green, 1 to 3 is yellow and 4 or more is red.
        var (status, summary) = count switch
        {
            0 => ("green", "All recent settlements are reconciled"),
            <= 3 => ("yellow", $"{count} settlement(s) awaiting deposit matching"),
            _ => ("red", $"{count} settlement(s) are unmatched — reconciliation needed")
        };

        return new HealthCheckScoreDto
        {
            CheckName = "Reconciliation Status",
            Status = status,
            Summary = summary
        };
    }

    internal static HealthCheckScoreDto BuildFeeAnomalyScore(IReadOnlyList<FeeAnomalyDto> anomalies)
    {
        var count = anomalies.Count;

        // Zero is green, 1 or 2 is yellow, and 3 or more is red, which makes this the tightest
        // threshold of the count-based checks.
        var (status, summary) = count switch
        {
            0 => ("green", "No fee anomalies detected"),
            <= 2 => ("yellow", $"{count} fee anomaly(ies) detected"),
            _ => ("red", $"{count} fee anomalies detected — investigation recommended")
        };

        return new HealthCheckScoreDto
        {
            CheckName = "Fee Anomalies",
            Status = status,
            Summary = summary
        };
    }
}
