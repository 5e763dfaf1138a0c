/*
 * Sorts transactions into Amazon candidates and payee groups, then categorizes each group by
 * asking several AI providers in parallel and combining their votes into one consensus.
 * RunEnsembleAsync filters and splits the input, groups by normalized payee, and hands the groups
 * to ProcessPayeeGroupsAsync. That method walks the groups in order. Each group is skipped,
 * inherits from a similar payee already resolved in this run, or goes through
 * CollectProviderVotesAsync and the consensus builder. Groups still in conflict then get a second
 * pass from the first Tier 4 provider. A per-run dictionary carries resolved payees forward, so
 * the order of the groups affects the results.
 */
using Microsoft.Extensions.Logging;

using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Categorization.Services;
using RenlaRa.Domain.Banking.Specifications;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Orchestrates parallel querying of all enabled AI providers per payee group,
/// builds consensus, and identifies Amazon transactions for order matching.
/// </summary>
public class EnsembleCategorizationService : IEnsembleCategorizationService
{
	/// <summary>
	/// All registered providers. GetSelectedProviders narrows them per run by name and enabled
	/// state.
	/// </summary>
	private readonly IEnumerable<IAICategorizationProvider> _providers;
	private readonly IConsensusBuilder _consensusBuilder;
	private readonly ICategorizationEvaluator _evaluator;
	/// <summary>
	/// Stores votes by normalized payee and provider name, so a payee/provider pair already holding
	/// a vote is not queried again.
	/// </summary>
	private readonly IEnsembleResultCache _resultCache;
	private readonly ILogger<EnsembleCategorizationService> _logger;

	public EnsembleCategorizationService(
		IEnumerable<IAICategorizationProvider> providers,
		IConsensusBuilder consensusBuilder,
		ICategorizationEvaluator evaluator,
		IEnsembleResultCache resultCache,
		ILogger<EnsembleCategorizationService> logger)
	{
		_providers = providers;
		_consensusBuilder = consensusBuilder;
		_evaluator = evaluator;
		_resultCache = resultCache;
		_logger = logger;
	}

	/// <summary>
	/// Returns per-group results, per-transaction Amazon entries, and counts: filtered
	/// transactions, payee groups, matched Amazon orders, changed groups and groups needing review.
	/// Progress totals count each payee group plus each Amazon transaction as one item.
	/// </summary>
	public async Task<EnsembleResult> RunEnsembleAsync(
		IReadOnlyList<Transaction> transactions,
		EnsembleOptions options,
		IProgress<EnsembleProgress>? progress = null,
		IProgress<EnsembleActivityItem>? activityLog = null,
		IReadOnlyDictionary<Guid, string>? categoryLookup = null,
		CancellationToken ct = default)
	{
		// Returns early with empty lists and all-zero counts, so nothing is logged and no provider
		// is queried.
		if (transactions.Count == 0)
		{
			return new EnsembleResult([], [], 0, 0, 0, 0, 0);
		}

		// Step 1: Filter out transfers and splits (if requested)
		var filtered = FilterTransactions(transactions, options);

		// Step 2: Separate Amazon transactions
		var amazonSpec = new AmazonTransactionSpecification();
		var amazonTransactions = new List<Transaction>();
		var nonAmazonTransactions = new List<Transaction>();

		foreach (var txn in filtered)
		{
			// When IncludeAmazonMatching is false, every transaction goes to payee grouping,
			// including Amazon ones.
			if (options.IncludeAmazonMatching && amazonSpec.IsSatisfiedBy(txn.PayeeDisplayName, txn.PayeeOriginalName))
			{
				amazonTransactions.Add(txn);
			}
			else
			{
				nonAmazonTransactions.Add(txn);
			}
		}

		// Step 3: Group by normalized payee
		var payeeGroups = GroupByNormalizedPayee(nonAmazonTransactions, categoryLookup);
		int totalGroups = payeeGroups.Count;
		// For example, 10 payee groups and 3 Amazon transactions give a progress total of 13.
		int totalItems = totalGroups + amazonTransactions.Count;

		_logger.LogInformation(
			"Ensemble: {TotalTxns} transactions, {Groups} payee groups, {Amazon} Amazon",
			filtered.Count, totalGroups, amazonTransactions.Count);

		// Step 4: Get selected providers
		var selectedProviders = GetSelectedProviders(options.ProviderNames);

		// Step 5: Process payee groups with cross-group inheritance
		var payeeResults = await ProcessPayeeGroupsAsync(
			payeeGroups, selectedProviders, options, totalItems, progress, activityLog, categoryLookup, ct);

		// Step 6: Process Amazon transactions
		var amazonResults = new List<AmazonMatchResult>();
		// Each Amazon transaction becomes its own entry, with the category and split state it had
		// before this run. No provider is asked about it here.
		foreach (var txn in amazonTransactions)
		{
			amazonResults.Add(new AmazonMatchResult
			{
				TransactionId = txn.Id.Value,
				PayeeName = txn.PayeeDisplayName,
				Amount = txn.Amount.Amount,
				PreviousCategoryId = txn.CategoryId?.Value,
				HadSplitsBefore = txn.IsSplit,
			});
		}

		// Step 7: Calculate statistics
		int changed = payeeResults.Count(r => r.IsChanged);
		// Both counts use result properties, so they cover skipped, inherited and challenged
		// groups alike.
		int conflicts = payeeResults.Count(r => r.NeedsUserReview);

		return new EnsembleResult(
			payeeResults,
			amazonResults,
			filtered.Count,
			totalGroups,
			amazonResults.Count(r => r.AmazonOrderNumber is not null),
			changed,
			conflicts);
	}

	/// <summary>
	/// Drops a transaction if SkipTransfers is set and it is a transfer, or if SkipSplits is set
	/// and it is split. Input order is kept.
	/// </summary>
	private List<Transaction> FilterTransactions(
		IReadOnlyList<Transaction> transactions, EnsembleOptions options)
	{
		var result = new List<Transaction>();

		foreach (var txn in transactions)
		{
			if (options.SkipTransfers && txn.IsTransfer)
			{
				continue;
			}

			if (options.SkipSplits && txn.IsSplit)
			{
				continue;
			}

			result.Add(txn);
		}

		return result;
	}

	/// <summary>
	/// Groups by NormalizePayee, so "PUREGYM #0018" and "puregym #0042" fall into one group. Null
	/// or blank payees all share one group. Groups come out in the order in which each payee first
	/// appears.
	/// </summary>
	private List<PayeeGroupContext> GroupByNormalizedPayee(
		List<Transaction> transactions, IReadOnlyDictionary<Guid, string>? categoryLookup = null)
	{
		return transactions
			.GroupBy(t => NormalizePayee(t.PayeeDisplayName))
			.Select(g =>
			{
				var txns = g.ToList();
				// The first transaction stands in for the whole group: its display name, its
				// signed amount, its date and its memo are what providers see.
				var first = txns.First();

				// Determine shared category
				var categorized = txns.Where(t => t.CategoryId is not null).ToList();
				var distinctCategories = categorized.Select(t => t.CategoryId!.Value).Distinct().ToList();
				// A group counts as uniform only if every transaction has a category and they all
				// share one. A group with categories A, A and none has one distinct category but
				// is not uniform.
				bool allSame = distinctCategories.Count == 1 && txns.All(t => t.CategoryId is not null);
				// LINQ sorting is stable, so on a tie the category met first in the group wins.
				// Categories A, B, B, A, C give A.
				var mostCommon = categorized
					.GroupBy(t => t.CategoryId!.Value)
					.OrderByDescending(grp => grp.Count())
					.Select(grp => (Guid?)grp.Key)
					.FirstOrDefault();

				// Resolve previous category path
				string? previousCategoryPath = null;
				if (mostCommon.HasValue && categoryLookup is not null)
				{
					categoryLookup.TryGetValue(mostCommon.Value, out previousCategoryPath);
				}

				// Average, minimum and maximum use absolute amounts, so a debit of -40 and a
				// credit of 40 both count as 40. The representative amount keeps its sign.
				return new PayeeGroupContext
				{
					NormalizedPayee = g.Key,
					DisplayPayee = first.PayeeDisplayName,
					TransactionCount = txns.Count,
					AverageAmount = txns.Average(t => Math.Abs(t.Amount.Amount)),
					MinAmount = txns.Min(t => Math.Abs(t.Amount.Amount)),
					MaxAmount = txns.Max(t => Math.Abs(t.Amount.Amount)),
					FirstSeen = txns.Min(t => t.Date),
					LastSeen = txns.Max(t => t.Date),
					CurrentCategoryPath = previousCategoryPath,
					CurrentCategoryCount = txns.Count(t => t.CategoryId is not null),
					TransactionIds = txns.Select(t => t.Id.Value).ToList(),
					RepresentativeContext = new CategorizationContextDto
					{
						PayeeName = first.PayeeDisplayName,
						OriginalPayeeName = first.PayeeOriginalName,
						Amount = first.Amount.Amount,
						Date = first.Date,
						Memo = first.Memo,
						AccountId = first.AccountId.Value,
					},
					IsAmazonTransaction = false,
					AllShareSameCategory = allSame,
					SharedCategoryId = allSame ? distinctCategories[0] : null,
					MostCommonCategoryId = mostCommon,
				};
			})
			.ToList();
	}

	/// <summary>
	/// Processes payee groups with sequential batch dispatch so that earlier results
	/// can inform later queries via cross-group inheritance.
	/// </summary>
	private async Task<IReadOnlyList<PayeeGroupResult>> ProcessPayeeGroupsAsync(
		List<PayeeGroupContext> payeeGroups,
		IReadOnlyList<IAICategorizationProvider> providers,
		EnsembleOptions options,
		int totalItems,
		IProgress<EnsembleProgress>? progress,
		IProgress<EnsembleActivityItem>? activityLog,
		IReadOnlyDictionary<Guid, string>? categoryLookup,
		CancellationToken ct)
	{
		var allResults = new List<PayeeGroupResult>();
		// Counts groups that are finished. It is used for progress reports, and the challenge pass
		// keeps counting up from the Pass 1 total.
		int processed = 0;

		// Session-scoped resolution cache — accumulates across batches
		var sessionResolved = new Dictionary<string, (Guid CategoryId, string CategoryPath, decimal Confidence)>(StringComparer.OrdinalIgnoreCase);

		// Pre-compute a filter for non-standard parent categories (e.g. "Split", "1999").
		// Only used during recategorization (ReplaceExistingCategories = true).
		HashSet<string>? nonStandardParents = null;
		// A parent prefix is the text before the first colon of a category path: "Food:Groceries"
		// gives "Food". Paths without a colon add nothing.
		if (options.ReplaceExistingCategories && categoryLookup is not null)
		{
			var parentPrefixes = categoryLookup.Values
				.Where(path => path.Contains(':'))
				.Select(path => path[..path.IndexOf(':')]);
			nonStandardParents = parentPrefixes
				.Where(parent => CategoryCleanupService.IsNonStandardParent(parent))
				.ToHashSet(StringComparer.OrdinalIgnoreCase);
			if (nonStandardParents.Count > 0)
			{
				_logger.LogInformation("Recategorization: excluding {Count} non-standard parent prefixes: {Prefixes}",
					nonStandardParents.Count, string.Join(", ", nonStandardParents));
			}
			else
			{
				// Reset to null when nothing matched, so providers get the representative context
				// without an exclusion set.
				nonStandardParents = null;
			}
		}

		// Groups are handled one at a time, and only providers run in parallel. Sequential order
		// is what lets a group resolved earlier feed TryInheritFromSession for later ones.
		foreach (var group in payeeGroups)
		{
			ct.ThrowIfCancellationRequested();

			// Check ReplaceExistingCategories
			if (!options.ReplaceExistingCategories && group.AllShareSameCategory && group.SharedCategoryId.HasValue)
			{
				// Runs only when existing categories are kept and the group is uniform. The
				// current category is reported as a unanimous result at confidence 1.0, with no
				// votes and no provider call.
				activityLog?.Report(new EnsembleActivityItem
				{
					ActivityType = "Skipped",
					PayeeName = group.DisplayPayee,
					TransactionCount = group.TransactionCount,
					CategoryPath = group.CurrentCategoryPath,
					Reasoning = "All transactions already share the same category",
				});

				allResults.Add(new PayeeGroupResult
				{
					NormalizedPayee = group.NormalizedPayee,
					DisplayPayee = group.DisplayPayee,
					TransactionCount = group.TransactionCount,
					Votes = [],
					ConsensusCategoryId = group.SharedCategoryId,
					ConsensusCategoryPath = group.CurrentCategoryPath,
					ConsensusConfidence = 1.0m,
					ConsensusType = ConsensusType.Unanimous,
					PreviousCategoryId = group.SharedCategoryId,
					PreviousCategoryPath = group.CurrentCategoryPath,
					TransactionIds = group.TransactionIds,
					RepresentativeAmount = group.RepresentativeContext.Amount,
					RepresentativeMemo = group.RepresentativeContext.Memo,
					WasSkipped = true,
				});
				processed++;
				progress?.Report(new EnsembleProgress(processed, totalItems, group.DisplayPayee, "Skipped"));
				continue;
			}

			// Check session-scoped resolution (cross-group inheritance)
			var inherited = TryInheritFromSession(group, sessionResolved);
			// An inherited group gets no provider call. Its previous category is set here, because
			// BuildInheritedResult leaves it empty.
			if (inherited is not null)
			{
				string? inheritedPreviousPath = null;
				if (group.MostCommonCategoryId.HasValue && categoryLookup is not null)
				{
					categoryLookup.TryGetValue(group.MostCommonCategoryId.Value, out inheritedPreviousPath);
				}
				inherited = inherited with
				{
					PreviousCategoryId = group.MostCommonCategoryId,
					PreviousCategoryPath = inheritedPreviousPath,
				};

				activityLog?.Report(new EnsembleActivityItem
				{
					ActivityType = "Consensus",
					PayeeName = group.DisplayPayee,
					TransactionCount = group.TransactionCount,
					CategoryPath = inherited.ConsensusCategoryPath,
					Confidence = inherited.ConsensusConfidence,
					ConsensusType = ConsensusType.SessionInherited,
					Reasoning = $"Inherited from '{inherited.InheritedFromPayee}'",
				});

				allResults.Add(inherited);
				processed++;
				progress?.Report(new EnsembleProgress(processed, totalItems, group.DisplayPayee, "Inherited"));
				continue;
			}

			// Normal AI dispatch
			progress?.Report(new EnsembleProgress(processed, totalItems, group.DisplayPayee, "AI"));

			// Progress is reported with the count before this group, and nothing more is reported
			// after the group finishes.
			activityLog?.Report(new EnsembleActivityItem
			{
				ActivityType = "GroupStart",
				PayeeName = group.DisplayPayee,
				TransactionCount = group.TransactionCount,
			});

			// The minimum confidence goes to the evaluator. Votes below it become void votes
			// instead of being dropped.
			var votes = await CollectProviderVotesAsync(group, providers, nonStandardParents, options.MinimumVoteConfidence, activityLog, ct);

			// Build consensus
			var (type, bestCategoryId, bestCategoryPath, confidence) = _consensusBuilder.BuildConsensus(votes);

			activityLog?.Report(new EnsembleActivityItem
			{
				ActivityType = "Consensus",
				PayeeName = group.DisplayPayee,
				TransactionCount = group.TransactionCount,
				CategoryPath = bestCategoryPath,
				Confidence = confidence,
				ConsensusType = type,
			});

			// Record for cross-group inheritance
			if (type != ConsensusType.NoConsensus && bestCategoryId.HasValue && bestCategoryPath is not null)
			{
				// Only a real consensus with both an ID and a path is stored, so a NoConsensus
				// group never seeds later groups. A later group with the same key overwrites the
				// entry.
				sessionResolved[group.NormalizedPayee] = (bestCategoryId.Value, bestCategoryPath, confidence);
			}

			string? previousPath = null;
			if (group.MostCommonCategoryId.HasValue && categoryLookup is not null)
			{
				categoryLookup.TryGetValue(group.MostCommonCategoryId.Value, out previousPath);
			}

			// Stored even when there is NoConsensus. Pass 2 below picks out exactly those results.
			allResults.Add(new PayeeGroupResult
			{
				NormalizedPayee = group.NormalizedPayee,
				DisplayPayee = group.DisplayPayee,
				TransactionCount = group.TransactionCount,
				Votes = votes,
				ConsensusCategoryId = bestCategoryId,
				ConsensusCategoryPath = bestCategoryPath,
				ConsensusConfidence = confidence,
				ConsensusType = type,
				PreviousCategoryId = group.MostCommonCategoryId,
				PreviousCategoryPath = previousPath,
				TransactionIds = group.TransactionIds,
				RepresentativeAmount = group.RepresentativeContext.Amount,
				RepresentativeMemo = group.RepresentativeContext.Memo,
			});
			processed++;
		}

		// The counts are taken before Pass 2 changes anything, so they describe Pass 1 alone.
		int skipped = allResults.Count(r => r.WasSkipped);
		int resolved = allResults.Count(r => r.ConsensusType != ConsensusType.NoConsensus && !r.WasSkipped);
		int stillConflicting = allResults.Count(r => r.ConsensusType == ConsensusType.NoConsensus && !r.WasSkipped);
		_logger.LogInformation(
			"Pass 1 complete: {Skipped} groups skipped, {Resolved} resolved, {Conflicts} conflicts forwarded to Pass 2",
			skipped, resolved, stillConflicting);

		// === Pass 2: Challenge — re-query conflicting results via Tier 4 ===
		var conflicting = allResults
			.Where(r => r.ConsensusType == ConsensusType.NoConsensus && !r.WasSkipped)
			.ToList();

		if (conflicting.Count > 0)
		{
			// Providers come sorted by ascending Tier, so this is the first selected Tier 4
			// provider. Without one, the conflicts stay as they are.
			var challengeProvider = providers
				.Where(p => p.Tier == 4)
				.FirstOrDefault();

			if (challengeProvider is not null)
			{
				_logger.LogInformation(
					"Challenge pass: re-querying {Count} NoConsensus groups via {Provider}",
					conflicting.Count, challengeProvider.Name);

				foreach (var ncResult in conflicting)
				{
					ct.ThrowIfCancellationRequested();
					// Result keys come from the groups, so a matching group always exists.
					var group = payeeGroups.First(g => g.NormalizedPayee == ncResult.NormalizedPayee);

					// Build conflict summary from existing votes
					var voteSummary = string.Join("\n", ncResult.Votes
						.Where(v => v.CategoryId.HasValue)
						.Select(v => $"- {v.ProviderName}: \"{v.CategoryPath}\" (confidence: {v.Confidence:P0}) — {v.Reasoning}"));

					// Build compact session-resolved map for cross-group inheritance
					var resolvedSnapshot = sessionResolved
						.Where(kv => PayeeMatchingHelper.IsSimilarPayee(group.NormalizedPayee, kv.Key))
						.Take(5)
						.ToDictionary(kv => kv.Key, kv => kv.Value.CategoryPath);

					// Copies the representative context and adds the vote summary, the similar
					// payees and the excluded prefixes. Pass 1 contexts stay as they were.
					var challengeContext = group.RepresentativeContext with
					{
						ConflictSummary = $"CONFLICT RESOLUTION: Multiple AI systems disagree on the correct category for this payee.\n{voteSummary}\nWhich category is most appropriate?",
						SessionResolvedPayees = resolvedSnapshot.Count > 0 ? resolvedSnapshot : null,
						ExcludedCategoryPrefixes = nonStandardParents,
					};

					try
					{
						var suggestion = await ProviderRetryHelper.ExecuteWithRetryAsync(
							async token => await challengeProvider.CategorizeAsync(challengeContext, token),
							ct);

						// A suggestion without a category ID leaves the result unchanged, and no
						// progress is reported for it.
						if (suggestion.SuggestedCategoryId.HasValue)
						{
							var challengeVote = new ProviderVote(
								"Challenge",
								suggestion.SuggestedCategoryId,
								suggestion.SuggestedCategoryFullPath,
								suggestion.Confidence,
								$"[Challenge] {suggestion.Reasoning}");

							// The challenge vote is added to the original votes and consensus is
							// rebuilt from all of them, so one extra vote can still leave
							// NoConsensus.
							var allVotes = ncResult.Votes.Append(challengeVote).ToList();
							var (newType, newCatId, newCatPath, newConf) = _consensusBuilder.BuildConsensus(allVotes);

							var resolvedFromChallenge = newType != ConsensusType.NoConsensus;

							var updatedResult = ncResult with
							{
								Votes = allVotes,
								ConsensusCategoryId = newCatId,
								ConsensusCategoryPath = newCatPath,
								ConsensusConfidence = newConf,
								ConsensusType = newType,
								WasChallenged = true,
								ChallengeResolved = resolvedFromChallenge,
							};

							// Results are records, so IndexOf finds the entry by value equality,
							// and the updated copy takes its place.
							var idx = allResults.IndexOf(ncResult);
							allResults[idx] = updatedResult;

							// Record for cross-group inheritance if resolved
							if (resolvedFromChallenge && newCatId.HasValue && newCatPath is not null)
							{
								// A challenge win becomes available for inheritance by later
								// challenge snapshots, but Pass 1 is already finished.
								sessionResolved[group.NormalizedPayee] = (newCatId.Value, newCatPath, newConf);
							}

							activityLog?.Report(new EnsembleActivityItem
							{
								ActivityType = "Consensus",
								PayeeName = group.DisplayPayee,
								TransactionCount = group.TransactionCount,
								ProviderName = "Challenge",
								CategoryPath = newCatPath,
								Confidence = newConf,
								ConsensusType = newType,
								Reasoning = resolvedFromChallenge
									? $"Challenge resolved conflict"
									: "Challenge did not resolve conflict",
							});

							// The post-increment reports the count from before this group, then
							// increases it.
							progress?.Report(new EnsembleProgress(processed++, totalItems, group.DisplayPayee, "Challenge", challengeProvider.Name));
						}
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch (Exception ex)
					{
						// Any failure other than cancellation is logged, and the group keeps its
						// NoConsensus result.
						_logger.LogWarning(ex, "Challenge failed for '{Payee}': {Error}", group.DisplayPayee, ex.Message);
					}
				}
			}
			else
			{
				_logger.LogWarning("No Tier 4 provider available for Challenge pass — {Count} conflicts remain unresolved", conflicting.Count);
			}
		}

		return allResults;
	}

	/// <summary>
	/// Attempts to inherit a categorization result from a previously resolved group.
	/// Checks exact normalized payee match first, then similarity matching.
	/// </summary>
	private static PayeeGroupResult? TryInheritFromSession(
		PayeeGroupContext group,
		Dictionary<string, (Guid CategoryId, string CategoryPath, decimal Confidence)> sessionResolved)
	{
		// While nothing has been resolved yet, every group goes straight to the providers.
		if (sessionResolved.Count == 0)
		{
			return null;
		}

		// Exact normalized payee match
		if (sessionResolved.TryGetValue(group.NormalizedPayee, out var exactMatch))
		{
			// An exact key match is checked first, so a similar but different payee cannot take
			// precedence over it.
			return BuildInheritedResult(group, exactMatch, group.NormalizedPayee);
		}

		// Similarity match (containment check)
		foreach (var (resolvedPayee, match) in sessionResolved)
		{
			// Returns the first similar entry found while enumerating the dictionary, not the
			// closest match.
			if (PayeeMatchingHelper.IsSimilarPayee(group.NormalizedPayee, resolvedPayee))
			{
				return BuildInheritedResult(group, match, resolvedPayee);
			}
		}

		return null;
	}

	/// <summary>
	/// The result has one synthetic vote carrying the source's category and confidence unchanged.
	/// The previous category is left for the caller to fill in.
	/// </summary>
	private static PayeeGroupResult BuildInheritedResult(
		PayeeGroupContext group,
		(Guid CategoryId, string CategoryPath, decimal Confidence) match,
		string inheritedFrom)
	{
		var vote = new ProviderVote(
			"SessionInherit",
			match.CategoryId,
			match.CategoryPath,
			match.Confidence,
			$"Inherited from previously categorized payee '{inheritedFrom}'");

		return new PayeeGroupResult
		{
			NormalizedPayee = group.NormalizedPayee,
			DisplayPayee = group.DisplayPayee,
			TransactionCount = group.TransactionCount,
			Votes = [vote],
			ConsensusCategoryId = match.CategoryId,
			ConsensusCategoryPath = match.CategoryPath,
			ConsensusConfidence = match.Confidence,
			ConsensusType = ConsensusType.SessionInherited,
			TransactionIds = group.TransactionIds,
			RepresentativeAmount = group.RepresentativeContext.Amount,
			RepresentativeMemo = group.RepresentativeContext.Memo,
			InheritedFromPayee = inheritedFrom,
		};
	}

	/// <summary>
	/// Starts every provider at once and waits for all. The votes come back in provider order,
	/// whether or not a call failed.
	/// </summary>
	private async Task<IReadOnlyList<ProviderVote>> CollectProviderVotesAsync(
		PayeeGroupContext group,
		IReadOnlyList<IAICategorizationProvider> providers,
		IReadOnlySet<string>? excludedPrefixes,
		decimal minVoteConfidence,
		IProgress<EnsembleActivityItem>? activityLog,
		CancellationToken ct)
	{
		// The exclusion set goes into a copy of the context, so the group's stored context is not
		// changed.
		var contextForProvider = excludedPrefixes is null
			? group.RepresentativeContext
			: group.RepresentativeContext with
			{
				ExcludedCategoryPrefixes = excludedPrefixes,
			};

		var voteTasks = providers.Select(async provider =>
		{
			try
			{
				// Check cache first
				if (_resultCache.TryGet(group.NormalizedPayee, provider.Name, out var cachedVote) && cachedVote is not null)
				{
					// A cached vote is returned as it is, including void votes cached earlier.
					// Neither the provider nor the evaluator runs again.
					activityLog?.Report(new EnsembleActivityItem
					{
						ActivityType = "ProviderVote",
						PayeeName = group.DisplayPayee,
						ProviderName = cachedVote.ProviderName,
						CategoryPath = cachedVote.CategoryPath,
						Confidence = cachedVote.Confidence,
						Reasoning = $"[Cached] {cachedVote.Reasoning}",
					});
					return cachedVote;
				}

				// Query provider with retry for transient HTTP errors
				var suggestion = await ProviderRetryHelper.ExecuteWithRetryAsync(
					async token => await provider.CategorizeAsync(contextForProvider, token),
					ct);

				// Evaluate the result before trusting it
				var outcome = await _evaluator.EvaluateAsync(suggestion, contextForProvider, minVoteConfidence, ct);

				// A vote carries a category only when the evaluator passes it and returns a
				// suggestion. The evaluator's suggestion is used, not the raw one.
				ProviderVote vote;
				if (outcome.Result == EvaluationResult.Pass && outcome.Suggestion is not null)
				{
					var validSuggestion = outcome.Suggestion;
					vote = new ProviderVote(
						provider.Name,
						validSuggestion.SuggestedCategoryId,
						validSuggestion.SuggestedCategoryFullPath,
						validSuggestion.Confidence,
						validSuggestion.Reasoning);
				}
				else
				{
					// Rejected — create a zero-confidence void vote preserving metadata
					vote = new ProviderVote(
						provider.Name,
						null,
						suggestion.SuggestedCategoryFullPath,
						0m,
						$"[Eval: {outcome.Reason}] {suggestion.Reasoning}");
				}

				// Cache the result
				_resultCache.Add(group.NormalizedPayee, provider.Name, vote);

				activityLog?.Report(new EnsembleActivityItem
				{
					ActivityType = "ProviderVote",
					PayeeName = group.DisplayPayee,
					ProviderName = vote.ProviderName,
					CategoryPath = vote.CategoryPath,
					Confidence = vote.Confidence,
					Reasoning = vote.Reasoning,
				});

				return vote;
			}
			catch (OperationCanceledException)
			{
				// Cancellation is re-thrown, so Task.WhenAll fails and the whole run stops.
				throw;
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Provider {Provider} failed for payee '{Payee}': {Error}",
					provider.Name, group.DisplayPayee, ex.Message);

				activityLog?.Report(new EnsembleActivityItem
				{
					ActivityType = "Error",
					PayeeName = group.DisplayPayee,
					ProviderName = provider.Name,
					Reasoning = ex.Message,
				});

				// A failure becomes a void vote, so one provider error does not stop the other
				// votes or the consensus.
				return new ProviderVote(provider.Name, null, null, 0, $"Error: {ex.Message}");
			}
		});

		var results = await Task.WhenAll(voteTasks);
		return results.ToList();
	}

	private IReadOnlyList<IAICategorizationProvider> GetSelectedProviders(IReadOnlyList<string> providerNames)
	{
		// Names match without regard to case, and a provider must also be enabled. Sorting by Tier
		// is what the challenge pass relies on to pick its provider.
		var selected = _providers
			.Where(p => providerNames.Contains(p.Name, StringComparer.OrdinalIgnoreCase) && p.IsEnabled)
			.OrderBy(p => p.Tier)
			.ToList();

		// An empty selection is only logged. Groups then get no votes apart from skip and
		// inheritance.
		if (selected.Count == 0)
		{
			_logger.LogWarning("No matching enabled providers found for names: {Names}",
				string.Join(", ", providerNames));
		}

		return selected;
	}

	internal static string NormalizePayee(string? payee)
	{
		if (string.IsNullOrWhiteSpace(payee))
		{
			return string.Empty;
		}

		// Casing and outer spaces are removed first, so "Tesco " and "TESCO" give the same key.
		var normalized = payee.Trim().ToUpperInvariant();

		// CSV import embeds store# in PayeeDisplayName (e.g. "PUREGYM #0018") — strip
		int hashIndex = normalized.IndexOf('#');
		// Cuts from the first '#'. A '#' at position 0 is kept, so "#123" stays "#123".
		if (hashIndex > 0)
		{
			normalized = normalized[..hashIndex].TrimEnd();
		}

		// Strip PayPal* prefix (e.g. "PAYPAL *CLAUDE" → "CLAUDE")
		int starIndex = normalized.IndexOf('*');
		// Keeps only the text after the first '*'. This runs after the '#' cut, so "PAYPAL *CLAUDE
		// #5" gives "CLAUDE".
		if (starIndex > 0)
		{
			normalized = normalized[(starIndex + 1)..].TrimStart();
		}

		// Removes any space left before the text once the '#' and '*' cuts are done.
		return normalized.Trim();
	}
}
