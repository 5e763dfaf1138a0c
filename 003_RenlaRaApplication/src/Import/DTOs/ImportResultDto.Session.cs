namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// The import session and batch a result belongs to, and the positional form ImportService
/// builds results with.
/// </summary>
public partial record ImportResultDto
{
    public ImportResultDto() { }

    public ImportResultDto(
        Guid ImportSessionId,
        bool Success,
        int ImportedCount,
        int SkippedCount,
        int ErrorCount,
        IReadOnlyList<Guid> ImportedTransactionIds,
        IReadOnlyList<ImportErrorDto> Errors,
        TimeSpan Duration,
        Guid? BatchId = null)
    {
        this.ImportSessionId = ImportSessionId;
        this.Success = Success;
        this.ImportedCount = ImportedCount;
        this.SkippedCount = SkippedCount;
        this.ErrorCount = ErrorCount;
        this.ImportedTransactionIds = ImportedTransactionIds;
        this.Errors = Errors;
        this.Duration = Duration;
        this.BatchId = BatchId;
    }

    /// <summary>Empty when the import stopped before a session began.</summary>
    public Guid ImportSessionId { get; init; }

    public Guid? BatchId { get; init; }
}
