namespace RenlaRa.Application.Common.Models;

/// <summary>
/// Provider-agnostic description of how to reach a book's database. Carries enough
/// information to both build a standard ADO.NET connection string and to surface a
/// human-readable title in the UI. The provider discriminator selects which fields
/// are meaningful: <see cref="FilePath"/> for SQLite, <see cref="Server"/> /
/// <see cref="DatabaseName"/> / <see cref="UseWindowsAuth"/> / credentials for SQL
/// Server, <see cref="Host"/> / <see cref="Port"/> / <see cref="DatabaseName"/> /
/// credentials for PostgreSQL.
/// </summary>
public class DatabaseConnectionInfo
{
    /// <summary>Which DBMS this book lives on. Drives the connection-string shape.</summary>
    public DatabaseProvider Provider { get; init; }

    /// <summary>Full path to the SQLite file. Only meaningful for SQLite.</summary>
    public string? FilePath { get; init; }

    /// <summary>SQL Server instance name, e.g. <c>localhost</c> or <c>.\\SQLEXPRESS</c>.</summary>
    public string? Server { get; init; }

    /// <summary>PostgreSQL server hostname or IP address. Only meaningful for PostgreSQL.</summary>
    public string? Host { get; init; }

    /// <summary>Database (catalog) name on the server. Meaningful for SQL Server and PostgreSQL.</summary>
    public string? DatabaseName { get; init; }

    /// <summary>True for integrated Windows authentication; false to use a SQL login (requires <see cref="Username"/>/<see cref="Password"/>).</summary>
    public bool UseWindowsAuth { get; init; } = true;

    /// <summary>PostgreSQL server port. Defaults to 5432.</summary>
    public int Port { get; init; } = 5432;

    /// <summary>Login name: SQL Server login when <see cref="UseWindowsAuth"/> is false, or the PostgreSQL user.</summary>
    public string? Username { get; init; }

    /// <summary>Password paired with <see cref="Username"/>. May be null when WindowsAuth is true.</summary>
    public string? Password { get; init; }

    /// <summary>
    /// Builds the connection string appropriate for <see cref="Provider"/>.
    /// </summary>
    /// <param name="includeSecrets">If true, embeds the password for SQL Server and PostgreSQL. If false, omits it so credentials are not persisted alongside the connection details.</param>
    public string BuildConnectionIdentifier(bool includeSecrets = true)
    {
        return Provider switch
        {
            DatabaseProvider.Sqlite => FilePath ?? throw new InvalidOperationException("FilePath is required for SQLite."),
            DatabaseProvider.SqlServer => BuildSqlServerConnectionString(includeSecrets),
            DatabaseProvider.PostgreSql => BuildPostgreSqlConnectionString(includeSecrets),
            _ => throw new ArgumentOutOfRangeException(nameof(Provider)),
        };
    }

    private string BuildSqlServerConnectionString(bool includeSecrets)
    {
        if (string.IsNullOrEmpty(Server))
        {
            throw new InvalidOperationException("Server is required for SQL Server.");
        }

        if (string.IsNullOrEmpty(DatabaseName))
        {
            throw new InvalidOperationException("DatabaseName is required for SQL Server.");
        }

        var sb = new System.Text.StringBuilder();
        sb.Append(Pair("Server", Server) + Pair("Database", DatabaseName));

        if (UseWindowsAuth)
        {
            sb.Append("Trusted_Connection=True;");
        }
        else
        {
            if (string.IsNullOrEmpty(Username))
            {
                throw new InvalidOperationException("Username is required for SQL Server Authentication.");
            }

            sb.Append(Pair("User Id", Username));
            if (includeSecrets)
            {
                sb.Append(Pair("Password", Password));
            }
        }

        sb.Append("TrustServerCertificate=True;Encrypt=Optional;Connect Timeout=30;MultipleActiveResultSets=True;");
        return sb.ToString();
    }

    private string BuildPostgreSqlConnectionString(bool includeSecrets)
    {
        if (string.IsNullOrEmpty(Host))
        {
            throw new InvalidOperationException("Host is required for PostgreSQL.");
        }

        if (string.IsNullOrEmpty(DatabaseName))
        {
            throw new InvalidOperationException("DatabaseName is required for PostgreSQL.");
        }

        if (string.IsNullOrEmpty(Username))
        {
            throw new InvalidOperationException("Username is required for PostgreSQL.");
        }

        var passwordPart = includeSecrets ? Pair("Password", Password) : string.Empty;
        return $"{Pair("Host", Host)}Port={Port};{Pair("Database", DatabaseName)}{Pair("Username", Username)}{passwordPart}Timeout=30";
    }

    private static string Pair(string keyword, string? value)
    {
        var pair = new System.Text.StringBuilder();
        System.Data.Common.DbConnectionStringBuilder.AppendKeyValuePair(pair, keyword, value ?? string.Empty);
        return pair.Append(';').ToString();
    }

    /// <summary>
    /// Human-readable subtitle: file path for SQLite, <c>server / database</c> for SQL Server,
    /// <c>host:port / database</c> for PostgreSQL.
    /// </summary>
    public string DisplaySubtitle
    {
        get
        {
            return Provider switch
            {
                DatabaseProvider.Sqlite => FilePath ?? "(no path)",
                DatabaseProvider.SqlServer => $"{Server} / {DatabaseName}",
                DatabaseProvider.PostgreSql => $"{Host}:{Port} / {DatabaseName}",
                _ => "(unknown provider)",
            };
        }
    }

    /// <summary>Book name displayed in the UI.</summary>
    public string DisplayName { get; init; } = string.Empty;
}

/// <summary>Result of a database connection test.</summary>
public sealed record DatabaseConnectionTestResult(bool CanConnect, bool DatabaseExists, string? ErrorMessage)
{
    /// <summary>Builds a successful test result.</summary>
    public static DatabaseConnectionTestResult Reachable(bool databaseExists) =>
        new(true, databaseExists, null);

    /// <summary>Builds a failure result with the underlying SDK error message.</summary>
    public static DatabaseConnectionTestResult Unreachable(string error) =>
        new(false, false, error);
}
