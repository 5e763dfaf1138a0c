using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Value object representing the result of an import operation.
/// </summary>
public sealed record ImportResult : ValueObject
{
    private readonly bool _success;
    private readonly int _totalRowsRead;
    private readonly int _transactionsImported;
    private readonly int _duplicatesSkipped;
    private readonly int _errorsEncountered;
    private readonly IReadOnlyList<ImportError> _errors;
    private readonly IReadOnlyList<Guid> _importedTransactionIds;

    /// <summary>Whether the import succeeded.</summary>
    public bool Success => _success;

    /// <summary>The total number of rows read.</summary>
    public int TotalRowsRead => _totalRowsRead;

    /// <summary>The number of transactions imported.</summary>
    public int TransactionsImported => _transactionsImported;

    /// <summary>The number of duplicate transactions skipped.</summary>
    public int DuplicatesSkipped => _duplicatesSkipped;

    /// <summary>The number of errors encountered.</summary>
    public int ErrorsEncountered => _errorsEncountered;

    /// <summary>The errors encountered during import.</summary>
    public IReadOnlyList<ImportError> Errors => _errors;

    /// <summary>The identifiers of the imported transactions.</summary>
    public IReadOnlyList<Guid> ImportedTransactionIds => _importedTransactionIds;

    private ImportResult(
        bool success,
        int totalRowsRead,
        int transactionsImported,
        int duplicatesSkipped,
        int errorsEncountered,
        IReadOnlyList<ImportError> errors,
        IReadOnlyList<Guid> importedTransactionIds)
    {
        _success = success;
        _totalRowsRead = totalRowsRead;
        _transactionsImported = transactionsImported;
        _duplicatesSkipped = duplicatesSkipped;
        _errorsEncountered = errorsEncountered;
        _errors = errors;
        _importedTransactionIds = importedTransactionIds;
    }

    /// <summary>
    /// Creates a successful import result.
    /// </summary>
    public static ImportResult Successful(int imported, int duplicates, IEnumerable<Guid> transactionIds)
    {
        // The ids are copied into a new list so later changes to the caller's sequence do not
        // alter this result.
        var idList = transactionIds.ToList().AsReadOnly();
        // The row total counts only imported and duplicate rows, e.g. 10 imported and 5 duplicates
        // give 15 rows and a SuccessRate of 10/15.
        return new ImportResult(
            success: true,
            totalRowsRead: imported + duplicates,
            transactionsImported: imported,
            duplicatesSkipped: duplicates,
            errorsEncountered: 0,
            errors: Array.Empty<ImportError>(),
            importedTransactionIds: idList);
    }

    /// <summary>
    /// Creates a partial success import result.
    /// </summary>
    public static ImportResult PartialSuccess(int imported, int duplicates, int errors, IEnumerable<ImportError> errorDetails, IEnumerable<Guid>? transactionIds = null)
    {
        // The errors count is taken as given and is not checked against the number of error
        // details, so ErrorsEncountered and Errors.Count can differ.
        var errorList = errorDetails.ToList().AsReadOnly();
        // Ids are optional here and default to an empty list, so ImportedTransactionIds is never
        // null.
        var idList = transactionIds?.ToList().AsReadOnly() ?? (IReadOnlyList<Guid>)Array.Empty<Guid>();

        // A partial result still reports success; the errors are counted into the row total, e.g.
        // 8 imported, 2 duplicates and 3 errors give 13 rows read.
        return new ImportResult(
            success: true,
            totalRowsRead: imported + duplicates + errors,
            transactionsImported: imported,
            duplicatesSkipped: duplicates,
            errorsEncountered: errors,
            errors: errorList,
            importedTransactionIds: idList);
    }

    /// <summary>
    /// Creates a failed import result.
    /// </summary>
    public static ImportResult Failure(IEnumerable<ImportError> errors)
    {
        var errorList = errors.ToList().AsReadOnly();

        // A failure reports zero rows read even when errors carry row numbers, so SuccessRate is 0
        // and only ErrorsEncountered reflects the problem rows.
        return new ImportResult(
            success: false,
            totalRowsRead: 0,
            transactionsImported: 0,
            duplicatesSkipped: 0,
            errorsEncountered: errorList.Count,
            errors: errorList,
            importedTransactionIds: Array.Empty<Guid>());
    }

    /// <summary>The success rate (0-1) of transaction import.</summary>
    public decimal SuccessRate =>
        TotalRowsRead > 0 ? (decimal)TransactionsImported / TotalRowsRead : 0;

    /// <summary>Whether there were any errors.</summary>
    public bool HasErrors => Errors.Count > 0;

    /// <summary>Whether there were any duplicate transactions skipped.</summary>
    public bool HasDuplicates => DuplicatesSkipped > 0;

    /// <summary>
    /// Merges this import result with another (for combining results).
    /// </summary>
    public ImportResult Merge(ImportResult other)
    {
        // Merging combines counts and concatenates errors and ids in order, this result first.
        Guard.NotNull(other);

        var allIds = ImportedTransactionIds.Concat(other.ImportedTransactionIds).ToList().AsReadOnly();
        var allErrors = Errors.Concat(other.Errors).ToList().AsReadOnly();
        var totalImported = TransactionsImported + other.TransactionsImported;
        var totalDuplicates = DuplicatesSkipped + other.DuplicatesSkipped;
        var totalErrors = ErrorsEncountered + other.ErrorsEncountered;

        // The merged result counts as successful if anything was imported, so one failed part with
        // another that imported rows still yields success; two successes with zero imports also
        // stay successful.
        return new ImportResult(
            success: totalImported > 0 || (Success && other.Success),
            totalRowsRead: TotalRowsRead + other.TotalRowsRead,
            transactionsImported: totalImported,
            duplicatesSkipped: totalDuplicates,
            errorsEncountered: totalErrors,
            errors: allErrors,
            importedTransactionIds: allIds);
    }
}
