/*
 * Carries the location and naming details of one statement's file, where StoragePath may be null.
 */
namespace RenlaRa.Application.Statements.Queries.GetStatementStoragePath;

public record StatementFileInfo
{
    public string? StoragePath { get; init; }
    public string FileName { get; init; }
    public string ContentType { get; init; }
}
