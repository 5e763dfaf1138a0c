/*
 * Watches up to two folders for newly created or renamed files that look like a bank statement,
 * and raises CandidateDetected once per distinct file content. Each watcher callback starts
 * HandleFileAsync without awaiting it. The handler filters by name score, waits until the file can
 * be opened, skips files written too long before the recorded click time, then hashes the content.
 * Hashes are checked against a dismissed set that survives restarts and an emitted set that each
 * Start resets. Start must be called to begin watching, Stop drops all watchers, and after Dispose
 * any further Start throws.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Statements.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services;

public sealed class StatementFileWatcherService : IStatementFileWatcherService, IDisposable
{
    private readonly ILogger<StatementFileWatcherService>? _logger;
    private readonly StatementFileMatcher _matcher = new();
    /// <summary>
    /// Hashes passed to Dismiss. Stop never clears them, so a dismissed file stays hidden across
    /// restarts. A concurrent dictionary is used because handlers read it from several threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _dismissedHashes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Hashes already raised in the current run. A plain HashSet, so every access locks on the set
    /// itself.
    /// </summary>
    private readonly HashSet<string> _alreadyEmitted = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<FileSystemWatcher> _watchers = new();

    private string? _lastFileName;
    /// <summary>
    /// Files whose last write is more than 2 seconds before this moment are ignored.
    /// </summary>
    private DateTime _clickedAtUtc;
    private bool _disposed;

    public event EventHandler<StatementFileCandidate>? CandidateDetected;

    public StatementFileWatcherService(ILogger<StatementFileWatcherService>? logger = null)
    {
        _logger = logger;
    }

    public void Start(string? rememberedFolder, string? downloadsFolder, string? lastFileName, DateTime clickedAtUtc)
    {
        if (_disposed) throw new ObjectDisposedException(nameof(StatementFileWatcherService));

        // Calling Stop first means a repeated Start replaces the old watchers instead of adding to
        // them.
        Stop();
        _lastFileName = lastFileName;
        _clickedAtUtc = clickedAtUtc;
        _alreadyEmitted.Clear();

        // Both paths are normalized and compared case-insensitively, so if the remembered folder
        // is the Downloads folder only one watcher is created.
        var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrWhiteSpace(rememberedFolder)) folders.Add(NormalizePath(rememberedFolder!));
        if (!string.IsNullOrWhiteSpace(downloadsFolder)) folders.Add(NormalizePath(downloadsFolder!));

        foreach (var folder in folders)
        {
            TryCreateWatcher(folder);
        }
    }

    private void TryCreateWatcher(string folder)
    {
        try
        {
            if (!Directory.Exists(folder))
            {
                _logger?.LogDebug("Statement watcher folder does not exist, skipping: {Folder}", folder);
                return;
            }

            var watcher = new FileSystemWatcher(folder)
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
            };

            watcher.Created += OnFileEvent;
            // A file that appears under its final name through a rename, rather than a create, is
            // still seen; e.FullPath is the new name.
            watcher.Renamed += OnFileRenamed;
            watcher.EnableRaisingEvents = true;
            _watchers.Add(watcher);
            _logger?.LogDebug("Statement watcher started on {Folder}", folder);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to start statement watcher on {Folder}", folder);
        }
    }

    private void OnFileEvent(object sender, FileSystemEventArgs e)
    {
        // The task is discarded, but HandleFileAsync catches every exception. Several events for
        // the same file can be handled at the same time.
        _ = HandleFileAsync(e.FullPath);
    }

    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        _ = HandleFileAsync(e.FullPath);
    }

    private async Task HandleFileAsync(string fullPath)
    {
        try
        {
            var fileName = Path.GetFileName(fullPath);

            var scoreResult = _matcher.Score(fileName, _lastFileName);
            // A score of 0 means the name does not match. This check runs before the wait, so
            // unrelated files cause no delay.
            if (scoreResult.Score == 0)
            {
                return;
            }

            var stable = await WaitForStableAsync(fullPath);
            if (!stable) return;

            var modifiedUtc = File.GetLastWriteTimeUtc(fullPath);
            // Allows 2 seconds of clock slack: with a click at 10:00:05, a file written at
            // 10:00:04 passes and one written at 10:00:02 is skipped.
            if (modifiedUtc < _clickedAtUtc.AddSeconds(-2)) return;

            string hash;
            try
            {
                // Hashing by content means the same statement saved twice under different names is
                // only raised once.
                hash = ComputeSha256(fullPath);
            }
            catch (IOException)
            {
                return;
            }

            if (_dismissedHashes.ContainsKey(hash)) return;

            lock (_alreadyEmitted)
            {
                // Add returns false if the hash is already present. That check and the insert
                // happen under one lock, so two concurrent handlers cannot both raise the same
                // file.
                if (!_alreadyEmitted.Add(hash)) return;
            }

            var info = new FileInfo(fullPath);
            var candidate = new StatementFileCandidate(
                FullPath: fullPath,
                FileName: fileName,
                SizeBytes: info.Length,
                Score: scoreResult.Score,
                MatchReason: scoreResult.Reason,
                DetectedAtUtc: DateTime.UtcNow,
                Sha256Hash: hash);

            // The event is raised from the background handler, so it may arrive on a thread-pool
            // thread.
            CandidateDetected?.Invoke(this, candidate);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Statement watcher handler swallowed exception for {Path}", fullPath);
        }
    }

    /// <summary>
    /// Downloads can fire Created before the file is fully written. Poll with FileShare.Read until lock
    /// is acquired, retrying briefly to let the browser finish writing.
    /// </summary>
    private static async Task<bool> WaitForStableAsync(string path)
    {
        // The first check happens after 300 ms, with at most three tries (about 900 ms in total).
        // After that the file is given up on.
        const int MaxAttempts = 3;
        const int DelayMs = 300;

        for (var attempt = 0; attempt < MaxAttempts; attempt++)
        {
            await Task.Delay(DelayMs);
            try
            {
                // Opening with FileShare.Read fails with an IOException while another process
                // still holds write access. Success means the writer has finished, and the stream
                // is closed at once.
                using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                // Still being written — try again
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        return false;
    }

    private static string ComputeSha256(string path)
    {
        using var stream = File.OpenRead(path);
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(stream);
        // Produces 64 lowercase hex characters; this is the form Dismiss later receives through
        // the candidate.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static string NormalizePath(string path)
    {
        try
        {
            // A full path makes differently written forms of one folder compare equal. If
            // GetFullPath throws, the raw path is kept and Directory.Exists decides whether it is
            // used.
            return Path.GetFullPath(path);
        }
        catch
        {
            return path;
        }
    }

    public void Dismiss(string sha256Hash)
    {
        if (!string.IsNullOrEmpty(sha256Hash))
        {
            // The byte value is never read, so the dictionary acts as a set and repeated
            // dismissals change nothing.
            _dismissedHashes[sha256Hash] = 1;
        }
    }

    public void Stop()
    {
        // Each watcher is disabled, unsubscribed and disposed inside its own try, so a failure on
        // one does not stop the rest from being cleaned up.
        foreach (var w in _watchers)
        {
            try
            {
                w.EnableRaisingEvents = false;
                w.Created -= OnFileEvent;
                w.Renamed -= OnFileRenamed;
                w.Dispose();
            }
            catch
            {
                // watcher cleanup must never throw at shutdown
            }
        }
        _watchers.Clear();
        // Locked because handlers started earlier may still be adding to the set.
        lock (_alreadyEmitted) _alreadyEmitted.Clear();
    }

    public void Dispose()
    {
        // A second Dispose does nothing, and from here on Start throws.
        if (_disposed) return;
        _disposed = true;
        Stop();
    }
}
