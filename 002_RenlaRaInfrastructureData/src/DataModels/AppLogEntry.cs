namespace RenlaRa.Infrastructure.Data.DataModels;

/// <summary>
/// One row of the AppLogs table, which the Desktop's database log sink writes and its log provider
/// reads with plain ADO.NET; the entity exists so the migrations create the table.
/// </summary>
public class AppLogEntry
{
    public Guid Id { get; set; }

    public DateTimeOffset Timestamp { get; set; }

    public string Level { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public string? MessageTemplate { get; set; }

    public string? Exception { get; set; }

    public string? SourceContext { get; set; }

    public string? MachineName { get; set; }

    public string? UserName { get; set; }

    public string? AppVersion { get; set; }

    public int? ProcessId { get; set; }

    public string? Properties { get; set; }
}
