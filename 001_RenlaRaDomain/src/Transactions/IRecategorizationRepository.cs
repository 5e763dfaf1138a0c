using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Repository for recategorization run persistence and querying.
/// </summary>
public interface IRecategorizationRepository : IRepository<RecategorizationRun, RecategorizationRunId>
{
    /// <summary>Add a snapshot of a transaction's state before recategorization.</summary>
    Task AddSnapshotAsync(RecategorizationSnapshot snapshot, CancellationToken ct = default);

    /// <summary>Add multiple snapshots in one operation.</summary>
    Task AddSnapshotsAsync(IEnumerable<RecategorizationSnapshot> snapshots, CancellationToken ct = default);

    /// <summary>Get all snapshots for a run (for undo).</summary>
    Task<IReadOnlyList<RecategorizationSnapshot>> GetSnapshotsByRunAsync(RecategorizationRunId runId, CancellationToken ct = default);

    /// <summary>Get recent runs, ordered by StartedAt descending.</summary>
    Task<IReadOnlyList<RecategorizationRun>> GetRecentRunsAsync(int count = 10, CancellationToken ct = default);
}
