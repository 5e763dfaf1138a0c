using MediatR;

namespace RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;

/// <summary>
/// Query to find all transactions pointing at a non-<c>OK</c> transfer
/// counterpart — a missing mirror (<c>PairMissing</c>), a counterpart that
/// no longer points back (<c>PairNotLinkedBack</c>), or a counterpart
/// whose link was cleared without the transfer row being removed
/// (<c>PairExcluded</c>). These can never reconcile from inside a single
/// account register, since no transaction in either register will ever
/// complete the junction leg; this query (and its page) is the only
/// discovery surface for them since the per-account Unmatched chip (and,
/// after this query ships, would not see them at all). Distinct from
/// <see cref="Services.ITransferIntegrityService.FindOrphanedTransferCodesAsync"/>,
/// which finds transactions carrying a stamped transfer code with no
/// Transfer row or ledger leg at all.
/// </summary>
public record FindOrphanedTransfersQuery : IRequest<IReadOnlyList<OrphanedTransferDto>>;
