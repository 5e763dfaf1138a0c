namespace RenlaRa.Application.Common.Models;

/// <summary>
/// Supported database providers.
/// </summary>
public enum DatabaseProvider
{
    /// <summary>
    /// Explicit values keep stored or serialized provider numbers stable, so existing entries must
    /// not be renumbered.
    /// </summary>
    Sqlite = 0,
    SqlServer = 1,
    PostgreSql = 2
}
