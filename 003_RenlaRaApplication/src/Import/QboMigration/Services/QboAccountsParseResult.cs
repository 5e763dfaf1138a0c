using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Result of parsing a QBO Chart of Accounts CSV
/// </summary>
public record QboAccountsParseResult
{
    /// <summary>
    /// Was the parsing successful?
    /// </summary>
    public bool IsSuccess { get; init; }

    /// <summary>
    /// Error message if parsing failed
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Parsed account info
    /// </summary>
    public IReadOnlyList<QboExportedAccountInfo> Accounts { get; init; } = Array.Empty<QboExportedAccountInfo>();

    /// <summary>
    /// The list is kept as given; ToLookup builds its dictionary from it, so two accounts whose
    /// names differ only by case make ToLookup throw.
    /// </summary>
    public static QboAccountsParseResult Success(IReadOnlyList<QboExportedAccountInfo> accounts) =>
        new() { IsSuccess = true, Accounts = accounts };

    /// <summary>
    /// Accounts stays the empty array here, so callers can enumerate a failed result without a null
    /// check.
    /// </summary>
    public static QboAccountsParseResult Failed(string errorMessage) =>
        new() { IsSuccess = false, ErrorMessage = errorMessage };

    /// <summary>
    /// Get a case-insensitive dictionary for quick lookup
    /// </summary>
    public Dictionary<string, QboExportedAccountInfo> ToLookup() =>
        Accounts.ToDictionary(a => a.AccountName, a => a, StringComparer.OrdinalIgnoreCase);
}
