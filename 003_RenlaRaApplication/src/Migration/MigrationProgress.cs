namespace RenlaRa.Application.Migration;

/// <summary>
/// Reports progress during SQLite to PostgreSQL migration.
/// </summary>
public class MigrationProgress
{
    /// <summary>
    /// Gets the name of the table currently being migrated.
    /// </summary>
    public string CurrentTable { get; init; } = string.Empty;

    /// <summary>
    /// Gets the number of rows completed for the current table.
    /// </summary>
    public int RowsCompleted { get; init; }

    /// <summary>
    /// Gets the total number of rows to migrate for the current table.
    /// </summary>
    public int TotalRows { get; init; }

    /// <summary>
    /// Gets the percentage complete for the current table.
    /// </summary>
    public double PercentComplete => TotalRows > 0 ? (double)RowsCompleted / TotalRows * 100 : 0;
}

/// <summary>
/// Indicates the result of a migration operation.
/// </summary>
public class MigrationResult
{
    /// <summary>
    /// Gets whether the migration was successful.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets the error message if migration failed.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Gets the total number of rows migrated.
    /// </summary>
    public int TotalRowsMigrated { get; init; }

    /// <summary>
    /// Gets the duration of the migration.
    /// </summary>
    public TimeSpan Duration { get; init; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static MigrationResult Succeeded(int rowsMigrated, TimeSpan duration) =>
        new() { Success = true, TotalRowsMigrated = rowsMigrated, Duration = duration };

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static MigrationResult Failed(string error) =>
        new() { Success = false, ErrorMessage = error };
}
