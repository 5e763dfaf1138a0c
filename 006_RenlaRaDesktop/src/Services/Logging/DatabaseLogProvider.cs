/*
 * Reads log rows back out of the AppLogs table for a viewer. Each public method opens its own
 * connection from the provider configuration, runs one command and closes everything before it
 * returns. For GetLogsAsync, BuildSelectSql turns a LogQuery into a parameterised WHERE clause,
 * attaching the parameters to the same command it writes the text for. MapRecord then converts
 * each row, by column position, into a LogRecord with a rendered one-line text form. Column order
 * in the SELECT and the ordinals in MapRecord must stay in step.
 */
using System.Data;
using System.Data.Common;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Desktop.Services.Logging;

/// <summary>
/// Reads structured log records from the database's <c>AppLogs</c> table using plain ADO.NET through a connection created by the active
/// database provider configuration.
/// </summary>
public sealed class DatabaseLogProvider : ILogProvider
{
    /// <summary>
    /// Three-letter tags used in the rendered raw line; a level missing from this map, such as
    /// Unknown, falls back to the stored text upper-cased.
    /// </summary>
    private static readonly IReadOnlyDictionary<LogLevel, string> LevelTags = new Dictionary<LogLevel, string>
    {
        [LogLevel.Verbose] = "VRB",
        [LogLevel.Debug] = "DBG",
        [LogLevel.Information] = "INF",
        [LogLevel.Warning] = "WRN",
        [LogLevel.Error] = "ERR",
        [LogLevel.Fatal] = "FTL"
    };

    private readonly IDatabaseProviderConfiguration _providerConfig;
    private readonly string _connectionString;

    public DatabaseLogProvider(IDatabaseProviderConfiguration providerConfig, string connectionString)
    {
        // Both arguments are checked here, so every later query can assume a usable configuration
        // and a non-blank connection string.
        _providerConfig = providerConfig ?? throw new ArgumentNullException(nameof(providerConfig));
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentException("Connection string must not be empty.", nameof(connectionString));
        }

        _connectionString = connectionString;
    }

    /// <summary>
    /// True because BuildSelectSql filters on MachineName when the query supplies one.
    /// </summary>
    public bool SupportsMachineFilter => true;

    public string SourceDescription => "AppLogs @ " + _providerConfig.ProviderName;

    /// <inheritdoc />
    public async Task<IReadOnlyList<LogRecord>> GetLogsAsync(LogQuery query, CancellationToken ct = default)
    {
        await using var connection = _providerConfig.CreateConnection(_connectionString);
        await connection.OpenAsync(ct).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // BuildSelectSql must receive this very command, since it adds the parameters the returned
        // text refers to.
        command.CommandText = BuildSelectSql(query, command);

        var records = new List<LogRecord>();
        // Rows arrive newest first and are capped at MaxRows by the SQL, so the list needs no
        // further sorting or trimming.
        await using var reader = await command.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            records.Add(MapRecord(reader));
        }

        return records;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> GetMachineNamesAsync(CancellationToken ct = default)
    {
        await using var connection = _providerConfig.CreateConnection(_connectionString);
        await connection.OpenAsync(ct).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT DISTINCT \"MachineName\" FROM \"AppLogs\" ORDER BY \"MachineName\"";

        var machines = new List<string>();
        await using var reader = await command.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            // NULL machine names are skipped, so the list can hold fewer entries than the DISTINCT
            // query returned.
            if (!await reader.IsDBNullAsync(0, ct).ConfigureAwait(false))
            {
                machines.Add(reader.GetString(0));
            }
        }

        return machines;
    }

    /// <inheritdoc />
    public async Task<LogSourceInfo> GetSourceInfoAsync(CancellationToken ct = default)
    {
        await using var connection = _providerConfig.CreateConnection(_connectionString);
        await connection.OpenAsync(ct).ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM \"AppLogs\"";
        // Convert.ToInt64 accepts whatever numeric type the provider returns for COUNT(*).
        long count = Convert.ToInt64(await command.ExecuteScalarAsync(ct).ConfigureAwait(false));
        // Singular only for exactly one row: 1 gives "(1 row)", while 0 or 1500 give "(0 rows)" or
        // "(1,500 rows)", with digit grouping following the current culture.
        return new LogSourceInfo($"{SourceDescription} ({count:N0} row{(count == 1 ? string.Empty : "s")})", null, null, count > 0);
    }

    private static string BuildSelectSql(LogQuery query, DbCommand command)
    {
        var conditions = new List<string>();

        // Blank or whitespace-only text adds no filter; both sides are upper-cased for a
        // case-insensitive substring match, so "disk" becomes the pattern "%DISK%".
        if (!string.IsNullOrWhiteSpace(query.SearchText))
        {
            AddParameter(command, "@SearchPattern", DbType.String, "%" + query.SearchText.ToUpperInvariant() + "%");
            conditions.Add("UPPER(\"Message\") LIKE @SearchPattern");
        }

        // ErrorsOnly takes precedence, and Levels is ignored when it is set.
        if (query.ErrorsOnly)
        {
            conditions.Add("\"Level\" IN ('Error', 'Fatal')");
        }
        else if (query.Levels != null)
        {
            var levelParameters = new List<string>();
            int index = 0;
            // Unknown is skipped and numbering advances only for kept levels, so {Warning,
            // Unknown, Error} yields @Level0 = 'Warning' and @Level1 = 'Error'.
            foreach (LogLevel level in query.Levels)
            {
                if (level == LogLevel.Unknown)
                {
                    continue;
                }

                string parameterName = $"@Level{index++}";
                AddParameter(command, parameterName, DbType.String, level.ToString());
                levelParameters.Add(parameterName);
            }

            // An empty or all-Unknown level list produces "1 = 0", which matches nothing, rather
            // than an invalid "IN ()".
            conditions.Add(levelParameters.Count > 0
                ? "\"Level\" IN (" + string.Join(", ", levelParameters) + ")"
                : "1 = 0");
        }

        if (!string.IsNullOrWhiteSpace(query.MachineName))
        {
            AddParameter(command, "@MachineName", DbType.String, query.MachineName);
            conditions.Add("\"MachineName\" = @MachineName");
        }

        // The bound is inclusive, so rows stamped exactly at Since are returned.
        if (query.Since is { } since)
        {
            AddParameter(command, "@Since", DbType.DateTimeOffset, since);
            conditions.Add("\"Timestamp\" >= @Since");
        }

        // MaxRows is always bound, because the FETCH clause below always refers to it.
        AddParameter(command, "@MaxRows", DbType.Int32, query.MaxRows);

        string whereClause = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : string.Empty;

        // Standard OFFSET/FETCH (ANSI SQL:2008) instead of a provider-specific TOP clause.
        return "SELECT \"Timestamp\", \"Level\", \"Message\", \"SourceContext\", \"MachineName\", \"Exception\"\r\n" +
               "FROM \"AppLogs\"\r\n" +
               whereClause + "\r\n" +
               "ORDER BY \"Timestamp\" DESC\r\n" +
               "OFFSET 0 ROWS FETCH NEXT @MaxRows ROWS ONLY";
    }

    /// <summary>
    /// Timestamp, Level and Message are read without a NULL check, while SourceContext, MachineName
    /// and Exception may be NULL. An unparseable level becomes Unknown but keeps its stored text in
    /// the tag, and a non-empty exception is appended on its own line.
    /// </summary>
    private static LogRecord MapRecord(DbDataReader reader)
    {
        DateTimeOffset timestamp = reader.GetFieldValue<DateTimeOffset>(0);
        string levelText = reader.GetString(1);
        LogLevel level = Enum.TryParse<LogLevel>(levelText, ignoreCase: true, out var parsedLevel) ? parsedLevel : LogLevel.Unknown;
        string message = reader.GetString(2);
        string? sourceContext = reader.IsDBNull(3) ? null : reader.GetString(3);
        string? machineName = reader.IsDBNull(4) ? null : reader.GetString(4);
        string? exception = reader.IsDBNull(5) ? null : reader.GetString(5);

        string levelTag = LevelTags.TryGetValue(level, out var tag) ? tag : levelText.ToUpperInvariant();
        string raw = $"{timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{levelTag}] [{machineName}] {message}"
                     + (string.IsNullOrEmpty(exception) ? string.Empty : Environment.NewLine + exception);

        return new LogRecord(timestamp, level, message, sourceContext, machineName, exception, raw);
    }

    /// <summary>
    /// The parameter is created through the command, so its concrete type matches the active
    /// provider.
    /// </summary>
    private static void AddParameter(DbCommand command, string name, DbType dbType, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.DbType = dbType;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }
}
