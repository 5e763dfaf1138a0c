/*
 * Requests an integer count for a payee name, optionally excluding one transaction.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Payees.Queries.GetSimilarTransactionCount;

public record GetSimilarTransactionCountQuery(string OriginalPayeeName, Guid? ExcludeTransactionId = null) : IQuery<int>;
