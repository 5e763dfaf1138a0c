/*
 * Applies reviewed recategorization results to stored transactions and records a run for them.
 * Payee groups are kept only when the user included them, they changed, and they carry a target.
 * Each kept group's category comes from a pre-resolved id, or from resolving or creating its
 * consensus path through the hierarchy service. Groups that end with no category are returned as
 * skipped. For every transaction in a group, a snapshot of its old and new categorization is
 * captured before the transaction is recategorized, and consensus tallies build up along the way.
 * Snapshots, orphan-category reorganization and run completion then happen in that order, and one
 * SaveChangesAsync call persists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.Categorization.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Commands.ApplyRecategorization;

public class ApplyRecategorizationCommandHandler : IRequestHandler<ApplyRecategorizationCommand, ApplyRecategorizationResult>
{
    private readonly IRecategorizationRepository _recatRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryHierarchyService _hierarchyService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ApplyRecategorizationCommandHandler> _logger;

    public ApplyRecategorizationCommandHandler(
        IRecategorizationRepository recatRepository,
        ITransactionRepository transactionRepository,
        ICategoryHierarchyService hierarchyService,
        IUnitOfWork unitOfWork,
        ILogger<ApplyRecategorizationCommandHandler> logger)
    {
        _recatRepository = recatRepository;
        _transactionRepository = transactionRepository;
        _hierarchyService = hierarchyService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ApplyRecategorizationResult> Handle(
        ApplyRecategorizationCommand command, CancellationToken ct)
    {
        // A group needs both flags plus either a pre-resolved id or a non-blank path; groups
        // failing this are silently dropped and do not appear in skippedPayees.
        var includedPayeeGroups = command.PayeeGroupResults
            .Where(r => r.IsIncluded && r.IsChanged
                        && (r.EffectiveCategoryId.HasValue || !string.IsNullOrWhiteSpace(r.ConsensusCategoryPath)))
            .ToList();

        // Included Amazon match results count towards the run's transaction total.
        var includedAmazonMatches = command.AmazonResults.Where(r => r.IsIncluded).ToList();

        // Example: included groups with 3 and 5 transactions plus 2 included Amazon matches give 3
        // + 5 + 2 = 10.
        var totalTxns = includedPayeeGroups.Sum(g => g.TransactionCount)
                      + includedAmazonMatches.Count;
        // Counts only payee groups; Amazon matches add to the transaction total but not to this
        // figure.
        var txnGroupCount = includedPayeeGroups.Count;

        // Create run record
        var run = RecategorizationRun.Create(
            command.ProvidersUsed, totalTxns, txnGroupCount);
        // The run is added before the loop so that run.Id is available to every snapshot created
        // below.
        await _recatRepository.AddAsync(run, ct);

        var snapshots = new List<RecategorizationSnapshot>();
        var skippedPayees = new List<string>();

        // changedCount counts transactions, while the consensus counters count groups.
        int changedCount = 0, unanimousCount = 0, majorityCount = 0, conflictCount = 0, userResolvedCount = 0;

        foreach (var group in includedPayeeGroups)
        {
            CategoryId? categoryId;
            if (group.EffectiveCategoryId.HasValue)
            {
                // Pre-resolved by Prepare Categories (e.g., re-categorization flow).
                // Use the existing category; its hierarchy was already verified.
                categoryId = new CategoryId(group.EffectiveCategoryId.Value);
            }
            else if (!string.IsNullOrWhiteSpace(group.ConsensusCategoryPath))
            {
                categoryId = await _hierarchyService.ResolveOrCreateAsync(
                    group.ConsensusCategoryPath, command.CategorySet, ct);
                // A null result skips the whole group, so none of its transactions are snapshotted
                // or changed.
                if (categoryId is null)
                {
                    _logger.LogWarning(
                        "Failed to resolve/create category for path '{Path}' (payee: {Payee})",
                        group.ConsensusCategoryPath, group.DisplayPayee);
                    skippedPayees.Add(group.DisplayPayee);
                    continue;
                }
            }
            else
            {
                skippedPayees.Add(group.DisplayPayee);
                continue;
            }

            // Every transaction in the run gets the same method label, derived only from
            // ProvidersUsed.
            var method = $"Ensemble:{command.ProvidersUsed}";

            // Count stats
            switch (group.ConsensusType)
            {
                case ConsensusType.Unanimous: unanimousCount++; break;
                case ConsensusType.SessionInherited: unanimousCount++; break; // Track as unanimous-equivalent
                case ConsensusType.Majority: majorityCount++; break;
                case ConsensusType.WeightedWin: majorityCount++; break; // WeightedWin counted as majority-equivalent
                case ConsensusType.NoConsensus: conflictCount++; break;
            }
            // Counted independently of the consensus type, so one group can add to both a
            // consensus counter and this one.
            if (group.UserOverrideCategoryId is not null)
                userResolvedCount++;

            // Serialized once per group and shared by all of that group's snapshots.
            var consensusJson = JsonSerializer.Serialize(new
            {
                consensusType = group.ConsensusType,
                confidence = group.ConsensusConfidence,
                votes = group.Votes.Select(v => new
                {
                    provider = v.ProviderName,
                    category = v.CategoryPath,
                    confidence = v.Confidence
                })
            });

            foreach (var txnId in group.TransactionIds)
            {
                var transaction = await _transactionRepository.GetByIdAsync(
                    TransactionId.From(txnId), ct);
                // A missing transaction gets no snapshot and is not counted in changedCount, so
                // AppliedCount can end up below the run's total.
                if (transaction is null)
                {
                    _logger.LogWarning("Transaction {TxnId} not found during recategorization apply", txnId);
                    continue;
                }

                // The snapshot must be built before Categorize, because it reads the transaction's
                // current category, source, method and confidence as the previous values.
                var snapshot = RecategorizationSnapshot.Create(
                    run.Id, transaction.Id,
                    transaction.CategoryId, transaction.CategorySource,
                    transaction.CategoryMethod, transaction.CategoryConfidence,
                    transaction.IsSplit,
                    previousSplitsJson: null,
                    newCategoryId: categoryId,
                    newCategoryMethod: method,
                    newConfidence: group.ConsensusConfidence,
                    consensusDetails: consensusJson,
                    isAmazonMatch: false);
                snapshots.Add(snapshot);

                transaction.Categorize(
                    categoryId,
                    CategorySource.AI, method,
                    group.ConsensusConfidence);
                // Incremented once per transaction actually recategorized.
                changedCount++;
            }
        }

        // Persist snapshots BEFORE SaveChangesAsync so the review UI can show what changed
        if (snapshots.Count > 0)
            await _recatRepository.AddSnapshotsAsync(snapshots, ct);

        // Reorganize any orphan flat categories into the proper hierarchy.
        var reorganized = await _hierarchyService.ReorganizeOrphanCategoriesAsync(command.CategorySet, ct);
        // Reorganization happens after all groups are applied, so categories created by
        // ResolveOrCreateAsync in this run are included.
        if (reorganized > 0)
            _logger.LogInformation(
                "Reorganized {Count} orphan categories into proper hierarchy", reorganized);

        // The run is completed before the save, so its final counts are persisted in the same
        // SaveChangesAsync call as the transaction changes.
        run.Complete(changedCount, 0, conflictCount, unanimousCount, majorityCount, userResolvedCount);
        await _unitOfWork.SaveChangesAsync(ct);

        _logger.LogInformation(
            "Recategorization run {RunId} completed: {Changed} changed, {Unanimous} unanimous, {Majority} majority, {Conflicts} conflicts",
            run.Id.Value, changedCount, unanimousCount, majorityCount, conflictCount);

        // SkippedCount is the number of skipped payee groups, not skipped transactions.
        return new ApplyRecategorizationResult(
            run.Id.Value, changedCount, skippedPayees.Count, skippedPayees);
    }
}
