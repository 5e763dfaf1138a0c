/*
 * Finds transactions for import deduplication and for payee-based matching through the shared
 * _context. The payee queries load candidate rows from the database and then filter them in
 * memory, comparing each name after AlredorNormalization.NormalizeExactPayeeName. The caller must
 * pass search names that are already normalized.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categories;
using RenlaRa.Domain.Payees;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
	/// <summary>
	/// Returns the first transaction in the account whose import id matches exactly, or null if
	/// there is none; no normalization is applied.
	/// </summary>
	public async Task<Transaction?> FindExistingByImportIdAsync(
		AccountId accountId,
		string importId,
		CancellationToken cancellationToken = default)
	{
		return await _context.Transactions
			.Where(t => t.AccountId == accountId && t.ImportId == importId)
			.FirstOrDefaultAsync(cancellationToken);
	}

	public async Task<IReadOnlyList<Transaction>> FindSimilarByExactPayeeNameAsync(
		string normalizedPayeePattern,
		TransactionId? excludeTransactionId = null,
		CancellationToken cancellationToken = default)
	{
		// A blank pattern returns an empty list without querying the database.
		if (string.IsNullOrWhiteSpace(normalizedPayeePattern))
		{
			return Array.Empty<Transaction>();
		}

		var query = _context.Transactions.Where(t => t.PayeeOriginalName is not null);
		if (excludeTransactionId is not null)
		{
			query = query.Where(t => t.Id != excludeTransactionId);
		}

		// Every transaction with a payee name, except the excluded one, is loaded before the
		// normalized names are compared in memory.
		var candidates = await query.ToListAsync(cancellationToken);

		return candidates.Where(t =>
			AlredorNormalization.NormalizeExactPayeeName(t.PayeeOriginalName) == normalizedPayeePattern).ToList();
	}

	public async Task<IReadOnlyList<Transaction>> FindRecentCategorizedByPayeeAsync(
		string normalizedPayeeName,
		string? aliasResolvedName,
		string? normalizedDisplayName,
		int maxResults,
		CancellationToken cancellationToken = default)
	{
		if (string.IsNullOrWhiteSpace(normalizedPayeeName))
		{
			return Array.Empty<Transaction>();
		}

		// Sorting newest-first before the in-memory filter makes Take keep the most recent
		// matches: with maxResults 3 and five matches, the three latest dates are returned.
		var candidates = await _context.Transactions
			.Where(t => t.CategoryId != null
				&& t.Status != TransactionStatus.Void
				&& t.Status != TransactionStatus.Failed
				&& (t.PayeeOriginalName != null || t.PayeeDisplayName != null))
			.OrderByDescending(t => t.Date)
			.ToListAsync(cancellationToken);

		return candidates
			.Where(t =>
			{
				var originalName = t.PayeeOriginalName is not null
					? AlredorNormalization.NormalizeExactPayeeName(t.PayeeOriginalName)
					: null;
				var displayName = t.PayeeDisplayName is not null
					? AlredorNormalization.NormalizeExactPayeeName(t.PayeeDisplayName)
					: null;

				// The alias is compared only against the original name, and the display name
				// counts only when normalizedDisplayName is supplied.
				return originalName == normalizedPayeeName
					|| (aliasResolvedName is not null && originalName == aliasResolvedName)
					|| (normalizedDisplayName is not null && displayName == normalizedDisplayName);
			})
			.Take(maxResults)
			.ToList();
	}
}
