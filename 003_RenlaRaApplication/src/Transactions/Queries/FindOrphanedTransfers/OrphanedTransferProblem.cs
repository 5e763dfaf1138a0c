namespace RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;

/// <summary>
/// The four shapes a transaction's transfer link can be in instead of a
/// clean <c>OK</c> (both sides pair, neither excluded) or
/// <c>Incomplete</c> (ledger incomplete but still pairing, per
/// memory-bank §15.1). All four are unreconcilable-by-construction from
/// inside a single account manifest window — the whole reason this
/// discovery surface exists.
/// </summary>
public enum OrphanedTransferProblem
{
    /// <summary>
    /// Non-Excluded on this side, but its counterpart no longer exists —
    /// filtered out of <c>TransferPairResolver.Resolve</c> entirely, so
    /// this transaction never enters any account's manifest and can
    /// never be completed by a click.
    /// </summary>
    PairMissing,

    /// <summary>
    /// The counterpart exists and is itself non-Excluded, but its
    /// <c>PairedTransactionId</c> no longer points back — maps to the
    /// existing <c>PairBroken</c> / red-Y icon in <c>TransferLegIcon</c>.
    /// </summary>
    PairNotLinkedBack,

    /// <summary>
    /// The counterpart exists and still points back, but it is Excluded —
    /// maps to the existing <c>PairExcluded</c> / red-reversed-link icon
    /// in <c>TransferLegIcon</c>.
    /// </summary>
    PairExcluded,

    /// <summary>
    /// Stamped with a transfer code, but no <c>Transfer</c> row and no
    /// junction ledger leg at all — the pre-Part-10b integrity surface
    /// (<c>ITransferIntegrityService</c> / the startup banner), which
    /// this page is expected to eventually own outright per memory-bank
    /// §15.5 item 3's retirement note. Folded in here rather than left
    /// to a second page.
    /// </summary>
    OrphanedCode
}
