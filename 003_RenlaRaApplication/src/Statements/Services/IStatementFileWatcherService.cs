namespace RenlaRa.Application.Statements.Services;

/// <summary>
/// Watches a folder for new files after a statement fetch — disk truth behind
/// the download integrity gate (the page-observer events alone miss blob: and
/// Chromium-internal downloads, which was most of the imported Discover set).
/// UI-free by rule: CandidateDetected carries FindStatementFiles data shapes;
/// a FileSystemWatcher on the watched folder raises it off-thread, so the
/// subscriber marshals to the UI thread.
/// </summary>
public interface IStatementFileWatcherService : IDisposable
{
    /// <summary>Off-thread: the event fires on the watcher's worker thread.</summary>
    event EventHandler<StatementFileCandidate> CandidateDetected;

    /// <summary>
    /// Watch rememberedFolder if set, else downloadsFolder, for the 2-minute
    /// window beginning at clickedAtUtc. lastFileName pre-seeds SameNameFileFinder's
    /// (InternalPdfViewer) file-set snapshot so that mode sees only changes. Arm
    /// synchronously BEFORE triggerAction() — the second download gesture has
    /// no click event and must never be missed.
    /// </summary>
    void Start(string rememberedFolder, string downloadsFolder, string lastFileName, DateTime clickedAtUtc);

    /// <summary>
    /// Forget a file so the next FolderScan pass re-surfaces it: the grid's
    /// manual-pick fallback calls this when a candidate turns out non-statement.
    /// </summary>
    void Dismiss(string sha256Hash);

    /// <summary>Stop the watch and unsubscribe. Idempotent; safe to call twice.</summary>
    void Stop();
}
