/*
 * Runs the given SQL on the context's own connection and copies every row into a dictionary keyed
 * by column name. The connection is opened only if it was closed, and it is closed afterwards only
 * in that case. Errors other than cancellation come back as an unsuccessful result with a zero
 * count and the exception message.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.AI.Services.NaturalLanguageQuery;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Runs a validated read-only query on the open company file's connection and returns its rows by
/// column name. Failures come back as an unsuccessful result rather than an exception.
/// </summary>
public class NaturalLanguageQueryExecutor : INaturalLanguageQueryExecutor
{
    private readonly RenlaRaDbContext _context;

    public NaturalLanguageQueryExecutor(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<QueryExecutionResult> ExecuteAsync(string sql, CancellationToken cancellationToken = default)
    {
        var connection = _context.Database.GetDbConnection();
        // Records whether this call opened the connection, so a connection the context or a caller
        // already had open is left open.
        var opened = false;
        try
        {
            if (connection.State != ConnectionState.Open)
            {
                await connection.OpenAsync(cancellationToken);
                opened = true;
            }

            await using var command = connection.CreateCommand();
            command.CommandText = sql;
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);

            // Column names are read once from the reader. If two columns share a name, each row
            // keeps only the later value.
            var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            var rows = new List<Dictionary<string, object?>>();
            while (await reader.ReadAsync(cancellationToken))
            {
                var row = new Dictionary<string, object?>(columns.Length);
                for (var i = 0; i < columns.Length; i++)
                    row[columns[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }

            return new QueryExecutionResult(true, rows, columns, rows.Count, null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return new QueryExecutionResult(false, null, null, 0, ex.Message);
        }
        finally
        {
            if (opened)
                await connection.CloseAsync();
        }
    }
}
