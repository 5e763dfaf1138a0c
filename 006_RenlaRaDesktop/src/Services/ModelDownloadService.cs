/*
 * Fetches model files over HTTP into a per-user application data folder, writing each one to a
 * temporary file that is renamed to its final name only after the whole transfer finishes.
 * EnsureModelDownloadedAsync resolves a model key through the static tables, and
 * DownloadModelAsync probes the server with a HEAD request and a one-byte Range GET. It then takes
 * either the parallel ranged path, where DownloadChunkedAsync runs DownloadChunkAsync per chunk
 * into a pre-allocated file and persists progress with SaveChunkState and LoadChunkState, or the
 * DownloadSingleStreamAsync path. Both paths report through the shared IsDownloading,
 * DownloadProgress and StatusMessage members and the progress event. CancelDownload and
 * DeleteAllPartialDownloads act on the single linked token source that exists only while a
 * transfer runs.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Handles downloading AI models from Azure Blob Storage on first use.
/// Models are downloaded to the user's AppData directory.
/// Uses parallel chunked Range requests for maximum throughput with resume support.
/// </summary>
public class ModelDownloadService : IModelDownloadService
{
    private readonly ILogger<ModelDownloadService> _logger;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Linked to the caller's token for the current transfer; non-null only from the start of
    /// DownloadModelAsync to its finally block, which is what lets CancelDownload and
    /// DeleteAllPartialDownloads stop a running transfer from another thread.
    /// </summary>
    private CancellationTokenSource? _downloadCts;
    /// <summary>
    /// Read by the cancellation handler in DownloadModelAsync to decide whether the temp and state
    /// files survive; volatile because DeleteAllPartialDownloads sets it on a different thread from
    /// the one running the transfer.
    /// </summary>
    private volatile bool _deletePartialOnCancel;

    private const string ModelsDirectory = "Assets/Models";

    // Base URL for downloads - uses Azure Blob Storage directly
    private const string BaseDownloadUrl = "https://downloads.example/releases/models";

    // Number of parallel chunks for download
    private const int ChunkCount = 3;

    // Buffer size for downloading (256KB - optimal for large files)
    private const int BufferSize = 256 * 1024;

    /// <summary>
    /// In chunked mode DownloadProgressChanged is raised from a System.Threading.Timer callback, so
    /// handlers run on a thread-pool thread and must marshal to any UI thread themselves.
    /// </summary>
    public event EventHandler<ModelDownloadProgressEventArgs>? DownloadProgressChanged;
    public event EventHandler<ModelDownloadCompletedEventArgs>? DownloadCompleted;

    /// <summary>
    /// These three members are written both by the download loops and by the progress timer
    /// callback, and are reset at the start of each DownloadModelAsync call.
    /// </summary>
    public bool IsDownloading { get; private set; }
    public double DownloadProgress { get; private set; }
    public string StatusMessage { get; private set; } = string.Empty;

    public ModelDownloadService(ILogger<ModelDownloadService> logger)
    {
        _logger = logger;

        // Create HttpClient with strategies for large file downloads
        var handler = new SocketsHttpHandler
        {
            // Allow more concurrent connections per host for parallel chunked downloads
            EnableMultipleHttp2Connections = true,
            PooledConnectionLifetime = TimeSpan.FromMinutes(30), // Keep connections alive longer
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        };

        // The handler is owned by this client for the lifetime of the service; every request,
        // including each chunk's Range request, gets the two-hour limit.
        _httpClient = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromHours(2) // Long timeout for large model downloads
        };
    }

    /// <summary>
    /// Chunk download state saved to disk for resume support.
    /// </summary>
    private class ChunkDownloadState
    {
        /// <summary>
        /// Size of the whole remote file; LoadChunkState rejects a saved state whose value differs
        /// from the current HEAD Content-Length.
        /// </summary>
        public long TotalBytes { get; set; }
        public long ChunkSize { get; set; }
        public string Url { get; set; } = string.Empty;
        /// <summary>
        /// Bytes written so far for each chunk, indexed by chunk number; LoadChunkState only
        /// accepts an array whose length equals ChunkCount.
        /// </summary>
        public long[] ChunksDownloaded { get; set; } = Array.Empty<long>();
    }

    public string GetModelsDirectory()
    {
        // Store in AppData/Roaming/RenlaRa/Models
        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // For example, on Windows this resolves to something like the Roaming folder plus
        // RenlaRa\Models, shared by all models.
        return Path.Combine(appDataPath, "RenlaRa", "Models");
    }

    public bool IsModelAvailable(string modelName)
    {
        return File.Exists(GetModelPath(modelName));
    }

    /// <summary>
    /// Unknown names fall back to the name plus ".gguf", so "custom" maps to "custom.gguf";
    /// IsModelAvailable can report such a file, but EnsureModelDownloadedAsync still refuses to
    /// download it.
    /// </summary>
    public string GetModelPath(string modelName)
    {
        // Map model name to file name
        var fileName = KnownModels.TryGetValue(modelName, out var file) 
            ? file 
            : $"{modelName}.gguf";
        
        return Path.Combine(GetModelsDirectory(), fileName);
    }

    public async Task<bool> EnsureModelDownloadedAsync(string modelName, CancellationToken cancellationToken = default)
    {
        // Only the final file counts as available; a leftover ".downloading" temp file does not,
        // so a partial download falls through to the resume logic.
        if (IsModelAvailable(modelName))
        {
            _logger.LogInformation("Model {ModelName} already exists locally", modelName);
            return true;
        }

        // Only keys present in the static model table have a remote file name; anything else
        // returns false without touching the network.
        if (!KnownModels.TryGetValue(modelName, out var fileName))
        {
            _logger.LogError("Unknown model: {ModelName}", modelName);
            return false;
        }

        var downloadUrl = $"{BaseDownloadUrl}/{fileName}";
        var localPath = GetModelPath(modelName);

        return await DownloadModelAsync(modelName, downloadUrl, localPath, cancellationToken);
    }

    private async Task<bool> DownloadModelAsync(string modelName, string downloadUrl, string localPath, CancellationToken cancellationToken)
    {
        // Only one transfer at a time: a second call returns false straight away and raises no
        // completion event.
        if (IsDownloading)
        {
            _logger.LogWarning("Download already in progress");
            return false;
        }

        IsDownloading = true;
        DownloadProgress = 0;
        // Linking means both the caller's token and CancelDownload end the transfer through the
        // same token passed to every request and file write.
        _downloadCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Reset per attempt so a delete request made during an earlier transfer does not discard
        // this transfer's partial files.
        _deletePartialOnCancel = false;

        // These suffixes must match the ones DeleteAllPartialDownloads builds, or that method
        // would leave these files behind.
        var tempPath = localPath + ".downloading";
        var statePath = localPath + ".downloading.state";

        try
        {
            _logger.LogInformation("Starting download of {ModelName} from {Url}", modelName, downloadUrl);
            StatusMessage = $"Downloading {modelName}...";
            RaiseProgressChanged(modelName, 0, 0, 0, StatusMessage);

            // Create directory if needed
            var dir = Path.GetDirectoryName(localPath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Get file size and check if server supports range requests
            long totalBytes = -1;
            // totalBytes stays -1 when HEAD fails or omits Content-Length, and supportsRange stays
            // false, which sends the download down the single-stream path.
            bool supportsRange = false;

            try
            {
                // HEAD + GET probe to check for Accept-Ranges: bytes
                using var headRequest = new HttpRequestMessage(HttpMethod.Head, downloadUrl);
                using var headResponse = await _httpClient.SendAsync(headRequest, _downloadCts.Token);
                if (headResponse.IsSuccessStatusCode)
                {
                    totalBytes = headResponse.Content.Headers.ContentLength ?? -1;
                    _logger.LogInformation("HEAD: Content-Length={Size}", totalBytes);
                }

                // GET with Range: bytes=0-0 probe
                if (totalBytes > 0)
                {
                    // Probed only when the size is known: a 206 reply to bytes=0-0 is taken as
                    // Range support, while any other status, such as 200 with the full body, means
                    // no. The response is disposed after the headers so its body is never read.
                    using var probeRequest = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
                    probeRequest.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, 0);
                    var probeResponse = await _httpClient.SendAsync(probeRequest, HttpCompletionOption.ResponseHeadersRead, _downloadCts.Token);
                    try
                    {
                        supportsRange = probeResponse.StatusCode == HttpStatusCode.PartialContent;
                        _logger.LogInformation("Range probe: {Status} (chunked={Chunked})",
                            (int)probeResponse.StatusCode, supportsRange);
                    }
                    finally
                    {
                        probeResponse.Dispose();
                    }
                }
            }
            catch (Exception probeEx) when (probeEx is not OperationCanceledException)
            {
                // Probe failures degrade to the single-stream path, but the filter lets
                // cancellation escape to the outer OperationCanceledException handler.
                _logger.LogWarning(probeEx, "Server probe failed, falling back to single-stream download");
            }

            // The chunked path needs both a known size, to split it into offsets, and confirmed
            // 206 support, since every chunk is a Range request.
            if (supportsRange && totalBytes > 0)
            {
                // Clean up any old single-stream partial download before switching to chunked mode
                if (File.Exists(tempPath) && !File.Exists(statePath))
                {
                    // A temp file without a state file came from the single-stream path and holds
                    // bytes from offset 0; DownloadChunkedAsync only pre-allocates when no temp
                    // file exists, so it is removed to get a fresh full-size file.
                    _logger.LogInformation("Removing old single-stream partial download, switching to chunked mode");
                    File.Delete(tempPath);
                }

                await DownloadChunkedAsync(modelName, downloadUrl, tempPath, statePath, totalBytes, _downloadCts.Token);
            }
            else
            {
                // Clean up chunked state if resuming via single-stream (shouldn't normally happen)
                if (File.Exists(statePath))
                {
                    // The chunked temp file is pre-allocated to full length with unwritten
                    // regions, and the single-stream path treats the file length as bytes already
                    // received, so both files are discarded together.
                    _logger.LogInformation("Range not supported, removing chunked state and pre-allocated file");
                    try { File.Delete(statePath); } catch { }
                    try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
                }

                await DownloadSingleStreamAsync(modelName, downloadUrl, tempPath, _downloadCts.Token);
            }

            // Move temp file to final location
            if (File.Exists(localPath))
            {
                // File.Move without an overwrite flag throws IOException when the destination
                // exists, so any existing final file is removed first.
                File.Delete(localPath);
            }
            File.Move(tempPath, localPath);

            // Clean up state file on success
            try { if (File.Exists(statePath)) File.Delete(statePath); } catch { }

            // Completion is reported only after the rename, so listeners receiving Success = true
            // can open LocalPath at once.
            DownloadProgress = 100;
            StatusMessage = "AI model download complete";
            _logger.LogInformation("Download complete: {Path}", localPath);

            DownloadCompleted?.Invoke(this, new ModelDownloadCompletedEventArgs
            {
                ModelName = modelName,
                Success = true,
                LocalPath = localPath
            });

            return true;
        }
        catch (OperationCanceledException)
        {
            // HttpClient reports its own timeout as a TaskCanceledException, which derives from
            // OperationCanceledException, so a timed-out request also lands here rather than in
            // the transient handler below.
            _logger.LogInformation("Download cancelled — partial file kept for resume ({TempPath})", tempPath);
            // Keep chunked state and temp file for resume on next attempt, unless removal of partial downloads was requested
            if (_deletePartialOnCancel)
            {
                // Deletion happens here, after the chunk tasks have ended and their file streams
                // are closed, which DeleteAllPartialDownloads relies on for the running model's
                // files.
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
                try { if (File.Exists(statePath)) File.Delete(statePath); } catch { }
            }
            StatusMessage = "Download cancelled";
            DownloadCompleted?.Invoke(this, new ModelDownloadCompletedEventArgs
            {
                ModelName = modelName,
                Success = false,
                ErrorMessage = "Download was cancelled"
            });
            return false;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is IOException)
        {
            // Transient network/IO errors — preserve partial file and state for resume
            _logger.LogWarning(ex, "Download interrupted (transient) — partial file kept for resume ({TempPath})", tempPath);
            // HttpRequestException also covers non-success statuses from EnsureSuccessStatusCode
            // and the non-206 chunk reply thrown in DownloadChunkAsync, so those outcomes keep the
            // partial files too.
            StatusMessage = $"Download interrupted: {ex.Message}";
            DownloadCompleted?.Invoke(this, new ModelDownloadCompletedEventArgs
            {
                ModelName = modelName,
                Success = false,
                ErrorMessage = ex.Message
            });
            return false;
        }
        catch (Exception ex)
        {
            // Permanent errors — clean up partial files
            _logger.LogError(ex, "Error downloading model {ModelName}", modelName);
            // Any other exception, for example an UnauthorizedAccessException from file access, is
            // treated as permanent and the partial files are removed so the next attempt starts
            // from zero.
            StatusMessage = $"Download failed: {ex.Message}";
            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                    _logger.LogInformation("Deleted partial download after permanent failure: {TempPath}", tempPath);
                }
                if (File.Exists(statePath))
                {
                    File.Delete(statePath);
                }
            }
            catch (Exception cleanupEx)
            {
                _logger.LogWarning(cleanupEx, "Failed to clean up partial download files");
            }

            DownloadCompleted?.Invoke(this, new ModelDownloadCompletedEventArgs
            {
                ModelName = modelName,
                Success = false,
                ErrorMessage = ex.Message
            });
            return false;
        }
        finally
        {
            // Runs on every path after the in-progress check, so a later call can start a new
            // transfer and CancelDownload becomes a no-op.
            IsDownloading = false;
            _downloadCts?.Dispose();
            _downloadCts = null;
        }
    }

    /// <summary>
    /// Downloads a model using parallel chunked Range requests for maximum throughput.
    /// </summary>
    private async Task DownloadChunkedAsync(string modelName, string downloadUrl, string tempPath, string statePath, long totalBytes, CancellationToken ct)
    {
        // Integer division puts the remainder in the last chunk: for 10 bytes, chunkSize is 3 and
        // the chunks cover bytes 0-2, 3-5 and 6-9.
        var chunkSize = totalBytes / ChunkCount;
        var totalBytesFormatted = FormatBytes(totalBytes);

        // Load or initialize chunk state
        var state = LoadChunkState(statePath, downloadUrl, totalBytes, chunkSize);

        // Pre-allocate file if it doesn't exist
        if (!File.Exists(tempPath))
        {
            // SetLength sizes the file so each chunk task can seek to its own offset and write
            // independently; an existing file is left alone so bytes written before a resume are
            // kept.
            await using var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None);
            fs.SetLength(totalBytes);
            _logger.LogInformation("Pre-allocated {Size} download file", totalBytesFormatted);
        }

        // Start download tasks for each chunk
        var chunkProgress = new long[ChunkCount];
        // chunkProgress starts from the saved per-chunk counts and is shared: chunk tasks publish
        // into it with Interlocked.Exchange while both timers read it with Interlocked.Read, which
        // keeps 64-bit values whole on 32-bit processes.
        for (int i = 0; i < ChunkCount; i++)
        {
            chunkProgress[i] = state.ChunksDownloaded[i];
        }

        // For example, saved counts of 3, 1 and 0 resume the 10-byte file at 4 bytes, or 40%.
        var totalDownloaded = chunkProgress.Sum();
        _logger.LogInformation("Chunked download: {Chunks} chunks x {ChunkSize}, resuming from {Resumed}",
            ChunkCount, FormatBytes(chunkSize), FormatBytes(totalDownloaded));

        // Progress reporting timer
        using var progressTimer = new Timer(_ =>
        {
            // Fires immediately and then every 100 ms; the sum is recomputed each tick from the
            // shared array, so no running total is kept anywhere.
            long downloaded = 0;
            for (int c = 0; c < ChunkCount; c++)
                downloaded += Interlocked.Read(ref chunkProgress[c]);

            var progress = totalBytes > 0 ? (double)downloaded / totalBytes * 100 : 0;
            DownloadProgress = progress;
            var downloadedFormatted = FormatBytes(downloaded);
            StatusMessage = $"Downloading AI model ({progress:F1}% - {downloadedFormatted} of {totalBytesFormatted})";
            RaiseProgressChanged(modelName, progress, downloaded, totalBytes, StatusMessage);
        }, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(100));

        // State saving timer (every 5 seconds)
        using var stateTimer = new Timer(_ =>
        {
            // Exceptions are swallowed because one escaping a timer callback would terminate the
            // process; a missed save only means a resume restarts a little earlier.
            try { SaveChunkState(statePath, downloadUrl, totalBytes, chunkSize, chunkProgress); }
            catch { }
        }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));

        var tasks = new Task[ChunkCount];
        for (int i = 0; i < ChunkCount; i++)
        {
            int chunkIndex = i;
            // For the last chunk the end is clamped to totalBytes - 1, so the remainder is
            // included; chunkExpected is 3, 3 and 4 bytes in the 10-byte example.
            long chunkStart = chunkIndex * chunkSize;
            long chunkEnd = chunkIndex == ChunkCount - 1 ? totalBytes - 1 : chunkStart + chunkSize - 1;
            long chunkExpected = chunkEnd - chunkStart + 1;

            // Skip already-complete chunks
            if (state.ChunksDownloaded[chunkIndex] >= chunkExpected)
            {
                // A completed task keeps the array slot filled so Task.WhenAll can await all slots
                // uniformly.
                _logger.LogDebug("Chunk {Index} already complete", chunkIndex);
                tasks[chunkIndex] = Task.CompletedTask;
                continue;
            }

            // Each chunk gets its saved count as its starting point, so it requests only the bytes
            // it does not yet have.
            tasks[chunkIndex] = DownloadChunkAsync(downloadUrl, tempPath, chunkIndex, chunkStart, chunkEnd, state.ChunksDownloaded[chunkIndex], chunkProgress, ct);
        }

        try
        {
            // Task.WhenAll finishes only after every chunk task has ended, so when one chunk fails
            // the others keep running to their own end before the state is saved and the first
            // exception is rethrown.
            await Task.WhenAll(tasks);
        }
        catch
        {
            // Save state before propagating — preserve partial file for resume
            SaveChunkState(statePath, downloadUrl, totalBytes, chunkSize, chunkProgress);
            // Rethrowing lets DownloadModelAsync choose between keeping the files for resume and
            // deleting them based on the exception type.
            throw;
        }

        // Clean up state file on success
        try { if (File.Exists(statePath)) File.Delete(statePath); } catch { }

        DownloadProgress = 100;
        StatusMessage = $"Downloading AI model (100.0% - {totalBytesFormatted} of {totalBytesFormatted})";
        RaiseProgressChanged(modelName, 100, totalBytes, totalBytes, StatusMessage);
    }

    /// <summary>
    /// Downloads a single byte-range chunk, resuming from the bytes already written.
    /// </summary>
    private async Task DownloadChunkAsync(string downloadUrl, string tempPath, int chunkIndex, long chunkStart, long chunkEnd, long alreadyDownloaded, long[] chunkProgress, CancellationToken ct)
    {
        // Resume the range from where this chunk left off
        long rangeStart = chunkStart + alreadyDownloaded;

        // For a chunk starting at offset 3 with 1 byte already written, rangeStart is 4 and the
        // request asks for bytes 4-5.
        _logger.LogDebug("Chunk {Index}: bytes {Start}-{End} (resume from {Already})",
            chunkIndex, rangeStart, chunkEnd, alreadyDownloaded);

        // Open a separate HTTP request with Range header for this chunk
        using var request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
        request.Headers.Range = new RangeHeaderValue(rangeStart, chunkEnd);

        using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);

        // A 200 reply would carry the whole file from offset 0 and corrupt this chunk's region, so
        // it is raised as HttpRequestException, which the caller treats as transient and keeps the
        // files.
        if (response.StatusCode != HttpStatusCode.PartialContent)
        {
            throw new HttpRequestException($"Expected 206 Partial Content for Range request, got {(int)response.StatusCode}");
        }

        await using var contentStream = await response.Content.ReadAsStreamAsync(ct);
        // FileShare.ReadWrite lets all chunk tasks hold their own handle on the same file at once,
        // and FileMode.Open requires the pre-allocated file to exist already.
        await using var fileStream = new FileStream(tempPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, BufferSize, true);

        // Seek to the correct position in the pre-allocated file
        fileStream.Seek(rangeStart, SeekOrigin.Begin);

        var buffer = new byte[BufferSize];
        // The count is the chunk's total, not this session's, because chunkProgress and the saved
        // state both hold totals per chunk.
        long totalWritten = alreadyDownloaded;

        int bytesRead;
        while ((bytesRead = await contentStream.ReadAsync(buffer, ct)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
            // Flushing each buffer before publishing the new count keeps any saved count at or
            // below the bytes actually written to disk, so a resume never skips unwritten bytes.
            await fileStream.FlushAsync(ct);
            totalWritten += bytesRead;
            Interlocked.Exchange(ref chunkProgress[chunkIndex], totalWritten);
        }

        await fileStream.FlushAsync(ct);
        _logger.LogDebug("Chunk {Index} complete: {Total} bytes", chunkIndex, totalWritten);
    }

    /// <summary>
    /// Downloads a model using a single Range-free stream (fallback when server doesn't support Range).
    /// Still supports resume via calculating existing file size and sending Range for the remainder.
    /// </summary>
    private async Task DownloadSingleStreamAsync(string modelName, string downloadUrl, string tempPath, CancellationToken ct)
    {
        // Resume here relies on the temp file's length alone, since no state file is used on this
        // path.
        _logger.LogInformation("Using single-stream download (server does not support Range)");

        // Check if we can resume an existing partial download
        long existingBytes = 0;
        if (File.Exists(tempPath))
        {
            // The existing length becomes the resume offset, assuming the bytes were written
            // contiguously from offset 0 by this same path.
            existingBytes = new FileInfo(tempPath).Length;
            _logger.LogInformation("Found partial download: {Bytes} bytes already downloaded", existingBytes);
        }

        HttpResponseMessage response;
        long totalBytes;
        FileMode fileMode;
        long bytesDownloaded;

        if (existingBytes > 0)
        {
            // Try to resume with Range header
            var request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
            // An open-ended range asks for everything from existingBytes to the end of the file.
            request.Headers.Range = new RangeHeaderValue(existingBytes, null);

            response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);

            if (response.StatusCode == HttpStatusCode.PartialContent)
            {
                var remainingBytes = response.Content.Headers.ContentLength ?? -1;
                // For example, 100 bytes on disk and a Content-Length of 400 on the 206 reply give
                // a total of 500 bytes; a missing length leaves the total unknown.
                totalBytes = remainingBytes > 0 ? existingBytes + remainingBytes : -1; // Total = existing + remaining

                fileMode = FileMode.Append;
                bytesDownloaded = existingBytes;
                _logger.LogInformation("Resuming download from {ExistingBytes} bytes, {Remaining} remaining",
                    existingBytes, remainingBytes > 0 ? FormatBytes(remainingBytes) : "unknown");
            }
            else
            {
                // Server doesn't support Range — full download
                response.EnsureSuccessStatusCode();
                // Any other success status, typically 200 with the full body, restarts from zero,
                // and FileMode.Create truncates the old partial file.
                totalBytes = response.Content.Headers.ContentLength ?? -1;
                fileMode = FileMode.Create;
                bytesDownloaded = 0;
                _logger.LogWarning("Server does not support resume (HTTP {StatusCode}), restarting download", (int)response.StatusCode);
            }
        }
        else
        {
            // A fresh download has no Range header; failure statuses throw here and reach the
            // transient handler in DownloadModelAsync.
            response = await _httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            totalBytes = response.Content.Headers.ContentLength ?? -1;
            fileMode = FileMode.Create;
            bytesDownloaded = 0;
        }

        using (response)
        {
            var totalBytesFormatted = totalBytes > 0 ? FormatBytes(totalBytes) : "unknown size";
            // With an unknown total, progress stays at 0% throughout and only the byte count
            // changes in the status text.
            var startPercent = totalBytes > 0 ? (double)bytesDownloaded / totalBytes * 100 : 0;

            _logger.LogInformation("Download started: {Size} (starting at {Progress:F1}%)",
                totalBytesFormatted, startPercent);

            StatusMessage = $"Downloading AI model ({startPercent:F1}% of {totalBytesFormatted})";
            DownloadProgress = startPercent;
            RaiseProgressChanged(modelName, startPercent, bytesDownloaded, totalBytes, StatusMessage);

            await using var contentStream = await response.Content.ReadAsStreamAsync(ct);
            // Append continues after the bytes already on disk, while Create starts the file over;
            // FileShare.None blocks other writers during the transfer.
            await using var fileStream = new FileStream(tempPath, fileMode, FileAccess.Write, FileShare.None, BufferSize, true);

            var buffer = new byte[BufferSize];
            var lastProgressUpdate = DateTime.UtcNow;

            int bytesRead;
            while ((bytesRead = await contentStream.ReadAsync(buffer, ct)) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                bytesDownloaded += bytesRead;

                // Progress is throttled to one event per 100 ms or more so large buffers arriving
                // quickly do not flood listeners.
                if ((DateTime.UtcNow - lastProgressUpdate).TotalMilliseconds >= 100)
                {
                    var progress = totalBytes > 0 ? (double)bytesDownloaded / totalBytes * 100 : 0;
                    DownloadProgress = progress;
                    var downloadedFormatted = FormatBytes(bytesDownloaded);
                    StatusMessage = totalBytes > 0
                        ? $"Downloading AI model ({progress:F1}% - {downloadedFormatted} of {totalBytesFormatted})"
                        : $"Downloading AI model ({downloadedFormatted})";
                    RaiseProgressChanged(modelName, progress, bytesDownloaded, totalBytes, StatusMessage);
                    lastProgressUpdate = DateTime.UtcNow;
                }
            }

            // The final flush makes the data reach the file before DownloadModelAsync renames it.
            await fileStream.FlushAsync(ct);
        }
    }

    /// <summary>
    /// Loads the chunk download state from disk, or returns fresh state if not found/mismatched.
    /// </summary>
    private ChunkDownloadState LoadChunkState(string statePath, string url, long totalBytes, long chunkSize)
    {
        if (File.Exists(statePath))
        {
            try
            {
                var json = File.ReadAllText(statePath);
                var state = JsonSerializer.Deserialize<ChunkDownloadState>(json);

                // A saved state is reused only when it names the same URL and total size and has
                // one entry per chunk; otherwise offsets from an old file could land in the wrong
                // places.
                if (state != null &&
                    state.ChunksDownloaded is not null &&
                    state.Url == url &&
                    state.TotalBytes == totalBytes &&
                    state.ChunksDownloaded.Length == ChunkCount)
                {
                    // Counts chunks with any progress, so a finished chunk and a barely started
                    // one both count as resumable.
                    var resumableChunks = state.ChunksDownloaded.Count(b => b > 0);
                    _logger.LogInformation("Loaded chunk state: {Resumable}/{Total} chunks have progress", resumableChunks, ChunkCount);
                    return state;
                }

                // State file is stale (URL/size changed)
                _logger.LogWarning("Chunk state mismatch (URL/size changed), starting fresh");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read chunk state, starting fresh");
            }
        }

        // A fresh state has every chunk at zero, so every chunk is downloaded from its start.
        return new ChunkDownloadState
        {
            Url = url,
            TotalBytes = totalBytes,
            ChunkSize = chunkSize,
            ChunksDownloaded = new long[ChunkCount]
        };
    }

    /// <summary>
    /// Saves the current chunk download state to disk for resume support.
    /// </summary>
    private void SaveChunkState(string statePath, string url, long totalBytes, long chunkSize, long[] chunkProgress)
    {
        // Builds a snapshot from the live counters instead of changing the loaded state, since
        // chunk tasks keep updating chunkProgress while this runs.
        var state = new ChunkDownloadState
        {
            Url = url,
            TotalBytes = totalBytes,
            ChunkSize = chunkSize,
            ChunksDownloaded = new long[ChunkCount]
        };

        for (int i = 0; i < ChunkCount; i++)
        {
            state.ChunksDownloaded[i] = Interlocked.Read(ref chunkProgress[i]);
        }

        var json = JsonSerializer.Serialize(state);
        // WriteAllText replaces the previous contents each time, so the file always holds the most
        // recent snapshot.
        File.WriteAllText(statePath, json);
    }

    public void CancelDownload()
    {
        // Does nothing when no transfer is running; the transfer then ends through the
        // OperationCanceledException handler, which keeps the partial files.
        _downloadCts?.Cancel();
    }

    public void DeleteAllPartialDownloads()
    {
        // The running transfer is cancelled first. Its cancel handler then deletes its own files
        // once they are closed, and this loop deletes the rest.
        _deletePartialOnCancel = true;
        // The flag is set before cancelling so the cancellation handler sees it and removes the
        // running transfer's files itself.
        _downloadCts?.Cancel();

        var dir = GetModelsDirectory();
        if (!Directory.Exists(dir))
            return;

        // Only files of models in the static table are checked; partial files for names outside it
        // are left in place.
        foreach (var modelMeta in Models.Values)
        {
            var localPath = Path.Combine(dir, modelMeta.FileName);
            var tempPath = localPath + ".downloading";
            var statePath = localPath + ".downloading.state";

            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                    _logger.LogInformation("Deleted partial download: {Path}", tempPath);
                }
                if (File.Exists(statePath))
                {
                    File.Delete(statePath);
                    _logger.LogInformation("Deleted download state: {Path}", statePath);
                }
            }
            catch (Exception ex)
            {
                // A file still held open by the cancelling transfer can fail to delete here; the
                // error is logged and the loop moves on to the next model.
                _logger.LogWarning(ex, "Failed to delete partial download for {Model}", modelMeta.Name);
            }
        }
    }

    public IReadOnlyList<ModelMetadata> GetAvailableModels()
    {
        // Returns a new list each call, so callers cannot change the static table through it.
        return Models.Values.ToList();
    }

    public ModelMetadata? GetRecommendedModel(int vramMB, int ramMB)
    {
        // Either GPU memory or system memory alone is enough for a tier: 4096 MB VRAM with 16384
        // MB RAM gets the first tier, and below 3072 MB VRAM and 8192 MB RAM null is returned.
        if (vramMB >= 6144 || ramMB >= 16384)
        {
            return Models["llama-3.1-8b"];
        }

        if (vramMB >= 3072 || ramMB >= 8192)
        {
            return Models["llama-3.2-3b"];
        }

        return null;
    }

    /// <summary>
    /// Checks if any model is available for use.
    /// </summary>
    public bool IsAnyModelAvailable()
    {
        // Checks the final file of each known model, so a model that exists only as a partial
        // download does not count.
        return Models.Keys.Any(name => IsModelAvailable(name));
    }

    public ModelMetadata? GetModelMetadata(string modelName)
    {
        return Models.TryGetValue(modelName, out var meta) ? meta : null;
    }

    public ModelMetadata? GetModelByFileName(string fileName)
    {
        // The comparison ignores case, so a file name differing only in letter case still finds
        // its metadata.
        return Models.Values.FirstOrDefault(m => m.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase));
    }

    private void RaiseProgressChanged(string modelName, double progress, long bytesDownloaded, long totalBytes, string message)
    {
        // The event is raised synchronously on the calling thread, which is the timer thread in
        // chunked mode and the download loop in single-stream mode.
        DownloadProgressChanged?.Invoke(this, new ModelDownloadProgressEventArgs
        {
            ModelName = modelName,
            ProgressPercent = progress,
            BytesDownloaded = bytesDownloaded,
            TotalBytes = totalBytes,
            StatusMessage = message
        });
    }

    /// <summary>
    /// Divides by 1024 until the value is under 1024 or the largest unit is reached: 1536 gives
    /// "1.5 KB", and 5 TB stays in gigabytes as "5120.0 GB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB"];
        int order = 0;
        double size = bytes;
        while (size >= 1024 && order < sizes.Length - 1)
        {
            order++;
            size /= 1024;
        }
        return $"{size:F1} {sizes[order]}";
    }

    // Centralized model definitions using ModelMetadata
    private static readonly Dictionary<string, ModelMetadata> Models = new()
    {
        ["qwen-2.5-7b"] = new ModelMetadata(
            Name: "qwen-2.5-7b",
            FileName: "Qwen2.5-7B-Instruct-Q4_K_M.gguf",
            DisplayName: "Qwen 2.5 7B",
            SizeBytes: 4_680_000_000L, // 4.68 GB
            MinVramMB: 6144, // 6 GB
            MinRamMB: 16384, // 16 GB
            DownloadUrl: $"{BaseDownloadUrl}/Qwen2.5-7B-Instruct-Q4_K_M.gguf"
        ),
        ["llama-3.1-8b"] = new ModelMetadata(
            Name: "llama-3.1-8b",
            FileName: "Llama-3.1-8B-Instruct-Q4_K_M.gguf",
            DisplayName: "Llama 3.1 8B",
            SizeBytes: 4_920_000_000L, // 4.92 GB
            MinVramMB: 6144, // 6 GB
            MinRamMB: 16384, // 16 GB
            DownloadUrl: $"{BaseDownloadUrl}/Llama-3.1-8B-Instruct-Q4_K_M.gguf"
        ),
        ["llama-3.2-3b"] = new ModelMetadata(
            Name: "llama-3.2-3b",
            FileName: "Llama-3.2-3B-Instruct-Q4_K_M.gguf",
            DisplayName: "Llama 3.2 3B",
            SizeBytes: 2_019_000_000L, // 2.019 GB
            MinVramMB: 3072, // 3 GB
            MinRamMB: 8192, // 8 GB
            DownloadUrl: $"{BaseDownloadUrl}/Llama-3.2-3B-Instruct-Q4_K_M.gguf"
        )
    };

    /// <summary>
    /// Known models and their filenames - derived from Models dictionary for consistency.
    /// </summary>
    private static readonly Dictionary<string, string> KnownModels = Models.ToDictionary(
        kvp => kvp.Key,
        kvp => kvp.Value.FileName);
}
