/*
 * Immutable outcome of an import run, with one factory method for success and one for failure.
 * Succeeded fixes ErrorCount at zero and leaves Errors empty, while Failed zeroes the imported and
 * skipped counts and leaves the id list empty.
 */
using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Import.DTOs;

public partial record ImportResultDto
{
    public bool Success { get; init; }
    public int ImportedCount { get; init; } = 0;
    public int SkippedCount { get; init; } = 0;
    public int ErrorCount { get; init; } = 0;
    /// <summary>
    /// The empty-array defaults keep both lists non-null when a factory does not set them.
    /// </summary>
    public IReadOnlyList<Guid> ImportedTransactionIds { get; init; } = Array.Empty<Guid>();
    public IReadOnlyList<ImportErrorDto> Errors { get; init; } = Array.Empty<ImportErrorDto>();
    public TimeSpan Duration { get; init; }

    public static ImportResultDto Succeeded(
        int importedCount,
        int skippedCount,
        IReadOnlyList<Guid> importedIds,
        TimeSpan duration)
    {
        return new ImportResultDto
        {
            Success = true,
            ImportedCount = importedCount,
            SkippedCount = skippedCount,
            ErrorCount = 0,
            ImportedTransactionIds = importedIds,
            Duration = duration
        };
    }

    public static ImportResultDto Failed(
        IReadOnlyList<ImportErrorDto> errors,
        TimeSpan duration)
    {
        // ErrorCount is taken from errors.Count, so three errors give ErrorCount 3, and a null
        // list throws here.
        return new ImportResultDto
        {
            Success = false,
            ImportedCount = 0,
            SkippedCount = 0,
            ErrorCount = errors.Count,
            Errors = errors,
            Duration = duration
        };
    }
}
