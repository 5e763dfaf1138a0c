/*
 * Moves attachment files recorded with old-style relative paths out of a "<name>_attachments"
 * folder beside the database into the centralized store, and renames statement files in place to
 * their SHA-256 hash. Each public method opens its own DI scope and DbContext, loads candidate
 * rows, copies or renames files one row at a time and updates each entity's stored path. It saves
 * once at the end, and only if at least one row changed. Per-row failures are logged and the loop
 * moves on, while outer failures are logged and swallowed, so neither method throws to its caller.
 * Attachment migration ends by pruning empty directories from the old folder.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Statements;


namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Migrates legacy per-database attachment folders to the centralized storage location.
/// Moves files from [DatabaseFolder]_attachments/xxx.xxx to centralized folder.
/// </summary>
public class AttachmentMigrationService : IAttachmentMigrationService
{
    /// <summary>
    /// The scope factory lets each migration run resolve its own DbContext, which is disposed with
    /// the scope when the method returns.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IAttachmentStorageService _storageService;
    private readonly ILogger<AttachmentMigrationService> _logger;

    public AttachmentMigrationService(
        IServiceScopeFactory scopeFactory,
        IAttachmentStorageService storageService,
        ILogger<AttachmentMigrationService> logger)
    {
        _scopeFactory = scopeFactory;
        _storageService = storageService;
        _logger = logger;
    }

    /// <summary>
    /// Migrates attachments from legacy per-database folder to centralized storage.
    /// </summary>
    public async Task MigrateIfNeededAsync(string databaseFilePath)
    {
        try
        {
            // The scope lives for the whole method, so every tracked entity change below belongs
            // to one context and one SaveChangesAsync call.
            using var scope = _scopeFactory.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();

            // Find attachments that still use old StoragePath format (contain "/" or "\")
            var attachmentsToMigrate = await context.Attachments
                .Where(a => !a.IsDeleted && (a.StoragePath.Contains("/") || a.StoragePath.Contains("\\")))
                .ToListAsync();

            // Returning here also skips CleanupOldFolder, so an old folder is left in place once
            // no rows need migrating.
            if (attachmentsToMigrate.Count == 0)
                return;

            _logger.LogInformation(
                "Found {Count} attachments to migrate to centralized storage",
                attachmentsToMigrate.Count);

            // Compute old folder path
            var databaseFolder = Path.GetDirectoryName(databaseFilePath) ?? "";
            // For example, "C:\data\books.db" gives the name "books", so the old folder is
            // "C:\data\books_attachments".
            var databaseName = Path.GetFileNameWithoutExtension(databaseFilePath);
            var oldFolderPath = Path.Combine(databaseFolder, $"{databaseName}_attachments");

            var migratedCount = 0;
            var skippedCount = 0;

            // Each attachment is handled on its own, so one failing file does not stop the rest.
            foreach (var attachment in attachmentsToMigrate)
            {
                try
                {
                    // Compute new storage path: just the filename (hash + extension)
                    var newStoragePath = $"{attachment.ContentHash}{attachment.FileExtension}";

                    // Copy file from old location to new centralized location (.tmp → rename)
                    var oldFilePath = Path.Combine(oldFolderPath, attachment.StoragePath);
                    // The new name is content-addressed, so attachments with equal ContentHash and
                    // extension share one centralized file.
                    var newFilePath = _storageService.GetFullPath(newStoragePath);

                    // When the target already exists, the copy is skipped and the old file is
                    // deleted, because the stored file with the same hash is taken to hold the
                    // same content.
                    if (File.Exists(oldFilePath))
                    {
                        // Copy to temp, then rename, unless the target already exists
                        if (!File.Exists(newFilePath))
                        {
                            // Copying to a ".tmp" name and then moving it means the final path
                            // only ever appears once the copy has finished.
                            var tempFilePath = newFilePath + ".tmp";
                            try
                            {
                                File.Copy(oldFilePath, tempFilePath, true); // overwrite temp if exists
                                File.Move(tempFilePath, newFilePath, true);  // replace (overwrite)
                            }
                            finally
                            {
                                // If Copy or Move throws, the leftover temp file is removed here;
                                // errors from that delete are ignored so the first exception
                                // reaches the per-attachment catch.
                                if (File.Exists(tempFilePath))
                                {
                                    try { File.Delete(tempFilePath); } catch { }
                                }
                            }
                        }
                        // Delete old file after successful copy/rename
                        File.Delete(oldFilePath);
                    }
                    else if (!File.Exists(newFilePath))
                    {
                        // File doesn't exist at old location and not at new location - skip
                        _logger.LogWarning(
                            "Attachment {Id} file not found at old path: {Path}",
                            attachment.Id, oldFilePath);
                        // The row keeps its old path format, so the same query picks it up again
                        // on the next run.
                        skippedCount++;
                        continue;
                    }

                    // Update attachment record with new storage path
                    attachment.UpdateStoragePath(newStoragePath);

                    // Handle thumbnail if it also uses old path format
                    if (!string.IsNullOrEmpty(attachment.ThumbnailPath))
                    {
                        // Only a thumbnail path that still holds a separator is moved; a bare file
                        // name counts as already migrated.
                        if (attachment.ThumbnailPath.Contains("/") || attachment.ThumbnailPath.Contains("\\"))
                        {
                            // The thumbnail name comes from the attachment's ContentHash, giving
                            // "<hash>_thumb.jpg".
                            var thumbnailFileName = $"{attachment.ContentHash}_thumb.jpg";
                            var oldThumbPath = Path.Combine(oldFolderPath, attachment.ThumbnailPath);
                            var newThumbPath = _storageService.GetFullPath(thumbnailFileName);

                            // When the old thumbnail file is missing, nothing is copied, but the
                            // record is still pointed at the new thumbnail name.
                            if (File.Exists(oldThumbPath))
                            {
                                // Copy to temp, then rename, unless the target already exists
                                if (!File.Exists(newThumbPath))
                                {
                                    var tempThumbPath = newThumbPath + ".tmp";
                                    try
                                    {
                                        File.Copy(oldThumbPath, tempThumbPath, true);
                                        File.Move(tempThumbPath, newThumbPath, true);
                                    }
                                    finally
                                    {
                                        if (File.Exists(tempThumbPath))
                                        {
                                            try { File.Delete(tempThumbPath); } catch { }
                                        }
                                    }
                                }
                                File.Delete(oldThumbPath);
                            }

                            attachment.SetThumbnailPath(thumbnailFileName);
                        }
                    }

                    // The count includes rows whose file already sat at the new path and had no
                    // old copy.
                    migratedCount++;
                }
                catch (Exception ex)
                {
                    // Entity changes made before the exception stay tracked on the context and are
                    // written if SaveChangesAsync runs below.
                    _logger.LogError(ex,
                        "Failed to migrate attachment {Id}: {Error}",
                        attachment.Id, ex.Message);
                    skippedCount++;
                }
            }

            // Saving is skipped when nothing migrated, so a run where every row was skipped
            // changes no data.
            if (migratedCount > 0)
            {
                await context.SaveChangesAsync();
                _logger.LogInformation(
                    "Migrated {Migrated} attachments, skipped {Skipped}",
                    migratedCount, skippedCount);
            }

            // Try to remove old folder if empty
            CleanupOldFolder(oldFolderPath);
        }
        catch (Exception ex)
        {
            // Failures such as a failed query or save are logged and not rethrown.
            _logger.LogError(ex,
                "Attachment migration failed: {Error}",
                ex.Message);
        }
    }

    /// <summary>
    /// Migrates statements to use hash-based filenames.
    /// </summary>
    public async Task MigrateStatementsIfNeededAsync()
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();

            // Every statement with a non-empty path is loaded, and the filter below decides which
            // ones need work.
            var statementsToMigrate = await context.Statements
                .Where(s => !string.IsNullOrEmpty(s.StoragePath)) // Ensure path exists
                .ToListAsync();
            
            if (statementsToMigrate.Count == 0)
                return;

            var migratedCount = 0;

            foreach (var statement in statementsToMigrate)
            {
                try 
                {
                    var oldPath = statement.StoragePath;
                    // StoragePath is used as a full file path here, and rows whose file is missing
                    // are left unchanged.
                    if (string.IsNullOrEmpty(oldPath) || !File.Exists(oldPath))
                        continue;

                    // Check if file name equals hash (i.e. already migrated)
                    var fileName = Path.GetFileNameWithoutExtension(oldPath);
                    // A 64-character lowercase hex name matches a SHA-256 digest, so such a file
                    // counts as done; an uppercase hex name fails this test and is rehashed.
                    if (fileName.Length == 64 && fileName.All(c => "0123456789abcdef".Contains(c)))
                    {
                        continue; 
                    }
                    
                    // Compute hash again
                    var bytes = await File.ReadAllBytesAsync(oldPath);
                    // The hash is lowercased to match the check above, so a renamed file passes
                    // that check on later runs.
                    var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes)).ToLowerInvariant();
                    var ext = Path.GetExtension(oldPath).ToLowerInvariant();
                    var newFileName = hash + ext;
                    var directory = Path.GetDirectoryName(oldPath); // Same statements folder
                    // The file stays in its current directory and only its name changes, for
                    // example "scan.PDF" becoming "<hash>.pdf".
                    var newPath = Path.Combine(directory!, newFileName);

                    // The comparison is ordinal, so a name that differs only in case still goes
                    // through the rename below.
                    if (oldPath != newPath)
                    {
                        // If destination exists (duplicate), delete old. If not, or if it differs only
                        // in case and may be the same file, rename.
                        if (!File.Exists(newPath) || string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
                        {
                            // This also covers the case-only rename, where newPath may already
                            // exist as the same file.
                            File.Move(oldPath, newPath);
                        }
                        else
                        {
                            // A different file already holds this hash, so the old copy is treated
                            // as a duplicate and the row is pointed at the existing file.
                            File.Delete(oldPath);
                        }
                        
                        statement.UpdateStoragePath(newPath);
                        migratedCount++;
                    }
                }
                catch (Exception ex)
                {
                     // Files moved before an exception stay moved even if the row is not updated.
                     _logger.LogError(ex, "Failed to migrate statement {Id}: {Error}", statement.Id, ex.Message);
                }
            }

            if (migratedCount > 0)
            {
                await context.SaveChangesAsync();
                _logger.LogInformation("Migrated {Count} statement files to hash-based names", migratedCount);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Statement migration failed: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Removes empty subdirectories and the old attachments folder if empty.
    /// </summary>
    private void CleanupOldFolder(string folderPath)
    {
        try
        {
            if (!Directory.Exists(folderPath))
                return;

            // Remove empty subdirectories
            foreach (var subDir in Directory.GetDirectories(folderPath, "*", SearchOption.AllDirectories)
                .OrderByDescending(d => d.Length))
            {
                if (Directory.Exists(subDir) && !Directory.EnumerateFileSystemEntries(subDir).Any())
                {
                    Directory.Delete(subDir);
                }
            }

            // Remove old folder if now empty
            if (!Directory.EnumerateFileSystemEntries(folderPath).Any())
            {
                Directory.Delete(folderPath);
                _logger.LogInformation("Removed empty old attachments folder: {Path}", folderPath);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Could not clean up old attachments folder: {Path}",
                folderPath);
        }
    }
}
