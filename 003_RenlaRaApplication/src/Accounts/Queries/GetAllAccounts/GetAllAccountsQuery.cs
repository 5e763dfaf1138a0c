/*
 * Query record for account summaries; the closed and archived flags both default to false.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetAllAccounts;

public record GetAllAccountsQuery(
    bool IncludeClosed = false,
    bool IncludeArchived = false) : IQuery<IReadOnlyList<AccountSummaryDto>>;
