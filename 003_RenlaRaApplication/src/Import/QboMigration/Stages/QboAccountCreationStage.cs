/*
 * Builds a case-insensitive map from QBO account name to account ID, creating accounts through
 * mediator commands where the mappings ask for it. CreateAccountsAsync first handles selected
 * CreateNew mappings, reusing an existing account or one made earlier in the same call whenever
 * the new name matches case-insensitively. It then verifies selected MapToExisting mappings by ID
 * and may fill in a missing account number. Both passes take account numbers from
 * ExtractAccountNumberFromName, and only the creation pass reports progress, within a 10–20% band.
 * FindMatchingAccount is a separate name lookup that prefers an exact match over a substring
 * match.
 */
using System.Text.RegularExpressions;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.Commands.UpdateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Import.QboMigration.Stages;

/// <summary>
/// Stage 2: Create missing accounts from account mappings.
/// </summary>
public class QboAccountCreationStage : IQboAccountCreationStage
{
    private readonly IMediator _mediator;
    private readonly ILogger<QboAccountCreationStage> _logger;

    public QboAccountCreationStage(
        IMediator mediator,
        ILogger<QboAccountCreationStage> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    /// <summary>
    /// Returns every resolved mapping in AccountIdMap, while AccountsCreated lists only accounts
    /// newly made by this call; mappings that are not selected are ignored.
    /// </summary>
    public async Task<QboAccountCreationResult> CreateAccountsAsync(
        IReadOnlyList<AccountMappingDto> mappings,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken ct = default)
    {
        // Keyed by QBO name, ignoring case, so two mappings whose QBO names differ only by case
        // share one entry and the later assignment wins.
        var accountIdMap = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        var created = new List<CreatedAccountDto>();

        var toCreate = mappings.Where(m => m is { IsSelected: true, Action: AccountMappingAction.CreateNew }).ToList();
        // The early return happens only when nothing is selected for creation or mapping; if only
        // MapToExisting mappings exist, the existing-accounts query below still runs before the
        // creation loop finds nothing to do.
        if (toCreate.Count == 0)
        {
            // Still need to map "MapToExisting" accounts
            if (!mappings.Any(m => m is { IsSelected: true, Action: AccountMappingAction.MapToExisting }))
                return new QboAccountCreationResult { AccountIdMap = accountIdMap, AccountsCreated = created };
        }

        // Get existing accounts for duplicate detection
        var existingAccounts = await GetExistingAccountsAsync(ct);
        // Existing accounts whose names differ only by case share one key; the first such account
        // is kept.
        var existingByName = existingAccounts
            .GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // Keyed by the new account name, so mappings "Checking" and "checking" both targeting one
        // new name produce a single account, and the second reuses its ID.
        var createdInBatch = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        var processed = 0;

        foreach (var mapping in toCreate)
        {
            // Checked once per mapping, so accounts created before cancellation remain created.
            ct.ThrowIfCancellationRequested();

            // Check if account already exists (might have been created by another import)
            if (existingByName.TryGetValue(mapping.NewAccountName, out var existing))
            {
                _logger.LogInformation(
                    "Account '{Name}' already exists, mapping to existing (ID: {Id})",
                    mapping.NewAccountName, existing.Id);
                accountIdMap[mapping.QboAccountName] = existing.Id;
                // Reused accounts count toward processed without reporting, so the next report
                // after a creation may jump by more than one item.
                processed++;
                continue;
            }

            // Check if already created in this batch
            if (createdInBatch.TryGetValue(mapping.NewAccountName, out var batchCreated))
            {
                _logger.LogInformation(
                    "Account '{Name}' already created in batch, reusing (ID: {Id})",
                    mapping.NewAccountName, batchCreated);
                accountIdMap[mapping.QboAccountName] = batchCreated;
                processed++;
                continue;
            }

            // Extract account number from the original QBO account name if present
            var accountNumber = ExtractAccountNumberFromName(mapping.QboAccountName);
            if (accountNumber != null)
            {
                _logger.LogInformation(
                    "Extracted account number ****{Last4} from QBO account name '{Name}'",
                    accountNumber, mapping.QboAccountName);
            }

            // Create new account
            var request = new CreateAccountRequest
            {
                Name = mapping.NewAccountName,
                Type = mapping.NewAccountType,
                FinancialClass = mapping.NewAccountType.GetDefaultFinancialClass(),
                OpeningBalance = mapping.OpeningBalance,
                OpeningDate = mapping.OpeningDate,
                CurrencyCode = "USD",
                AccountNumber = accountNumber
            };

            // An exception from the create command propagates and ends the call without a result,
            // even though earlier accounts in the batch were already created.
            var accountId = await _mediator.Send(new CreateAccountCommand(request), ct);

            // The same ID is stored twice: by QBO name for the result, and by new name for
            // duplicate detection later in this batch.
            accountIdMap[mapping.QboAccountName] = accountId;
            createdInBatch[mapping.NewAccountName] = accountId;
            created.Add(new CreatedAccountDto
            {
                AccountId = accountId,
                Name = mapping.NewAccountName,
                AccountType = mapping.NewAccountType,
                TransactionCount = mapping.TransactionCountToImport
            });

            processed++;
            // Total is the count of CreateNew mappings, including those resolved to existing or
            // batch accounts.
            ReportProgress(progress, processed, toCreate.Count);
        }

        // Process MapToExisting accounts
        foreach (var mapping in mappings.Where(m =>
            m is { IsSelected: true, Action: AccountMappingAction.MapToExisting }
            && m.ExistingAccountId.HasValue))
        {
            // Verify the account exists
            var existingAccount = await _mediator.Send(
                new GetAccountByIdQuery(mapping.ExistingAccountId!.Value), ct);

            // A null result means the ID was not found; the mapping is then skipped, so its QBO
            // name gets no entry in the returned map.
            if (existingAccount != null)
            {
                accountIdMap[mapping.QboAccountName] = mapping.ExistingAccountId.Value;
                _logger.LogDebug(
                    "Mapped {QboName} to existing account {AccountId}",
                    mapping.QboAccountName, mapping.ExistingAccountId.Value);

                // If existing account has no account number, update it with the one from QBO name
                if (string.IsNullOrEmpty(existingAccount.AccountNumberMasked))
                {
                    // This runs only when the existing account has no masked number, so a number
                    // already on record is never overwritten.
                    var extractedNumber = ExtractAccountNumberFromName(mapping.QboAccountName);
                    if (extractedNumber != null)
                    {
                        // A failed update is logged and swallowed; the mapping recorded above
                        // remains in effect.
                        try
                        {
                            await _mediator.Send(new UpdateAccountCommand(
                                mapping.ExistingAccountId.Value,
                                new UpdateAccountRequest { AccountNumber = extractedNumber }), ct);

                            _logger.LogInformation(
                                "Updated existing account '{Name}' with account number ****{Last4} from QBO name '{QboName}'",
                                existingAccount.Name, extractedNumber, mapping.QboAccountName);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex,
                                "Failed to update account number for existing account '{Name}'",
                                existingAccount.Name);
                        }
                    }
                }
            }
            else
            {
                _logger.LogError(
                    "Account mapping for {QboName} references non-existent account {AccountId}. Skipping.",
                    mapping.QboAccountName, mapping.ExistingAccountId.Value);
            }
        }

        // This counts mapping entries, which can exceed the number of accounts created because
        // existing accounts are reused.
        _logger.LogDebug("Created {Count} account mappings", accountIdMap.Count);

        return new QboAccountCreationResult
        {
            AccountIdMap = accountIdMap,
            AccountsCreated = created
        };
    }

    /// <summary>
    /// Tries a case-insensitive exact name match first; failing that, it returns the first account
    /// where either name contains the other, so QBO "Chase Checking" matches existing "Checking".
    /// An existing account with an empty name contains-matches any QBO name.
    /// </summary>
    public ExistingAccountDto? FindMatchingAccount(
        QboAccountInfo qboAccount,
        IReadOnlyList<ExistingAccountDto> existingAccounts)
    {
        // Exact name match
        var exactMatch = existingAccounts.FirstOrDefault(a =>
            string.Equals(a.Name, qboAccount.QboAccountName, StringComparison.OrdinalIgnoreCase));

        if (exactMatch != null)
            return exactMatch;

        // Fuzzy match - contains
        return existingAccounts.FirstOrDefault(a =>
            a.Name.Contains(qboAccount.QboAccountName, StringComparison.OrdinalIgnoreCase)
            || qboAccount.QboAccountName.Contains(a.Name, StringComparison.OrdinalIgnoreCase));
    }

    private async Task<IReadOnlyList<ExistingAccountDto>> GetExistingAccountsAsync(CancellationToken ct)
    {
        // Converts the account summaries into ExistingAccountDto values so they can be looked up
        // by name for duplicate detection.
        var summaries = await _mediator.Send(new GetAllAccountsQuery(false, false), ct);

        return summaries.Select(a => new ExistingAccountDto
        {
            Id = a.Id,
            Name = a.Name,
            AccountTypeName = a.AccountType
        }).ToList();
    }

    /// <summary>
    /// Extracts a 4-digit account number from an account name.
    /// Handles QBO naming patterns like "Personal Loan 1234" or "Money Market...1234".
    /// Returns the last 4-digit sequence found, since account numbers typically appear at the end.
    /// </summary>
    internal static string? ExtractAccountNumberFromName(string accountName)
    {
        // Null, empty or whitespace-only names yield null.
        if (string.IsNullOrWhiteSpace(accountName))
            return null;

        // Find all 4-digit sequences and return the last one (account numbers are typically at the end)
        var matches = Regex.Matches(accountName, @"(\d{4})");
        // Regex matches do not overlap and run left to right, so "12345678" yields "5678", but
        // "123456" yields "1234" because the remaining "56" cannot form a match.
        return matches.Count > 0 ? matches[^1].Groups[1].Value : null;
    }

    private static void ReportProgress(
        IProgress<MigrationProgressDto>? progress,
        int processed,
        int total)
    {
        // Maps the creation count into 10–20%; for example, 3 of 6 gives 10 + (int)(0.5 * 10) =
        // 15. Math.Max keeps a total of zero from dividing by zero.
        progress?.Report(new MigrationProgressDto
        {
            Phase = MigrationPhase.CreatingAccounts,
            OverallProgress = 10 + (int)((processed / (decimal)Math.Max(1, total)) * 10), // 10-20% range
            CurrentOperation = $"Creating accounts... ({processed}/{total})",
            ItemsProcessed = processed,
            TotalItems = total
        });
    }
}
