/*
 * Feeds a two-row CSV statement to the simple CSV parser and checks that every date is read day
 * first.
 */
using RenlaRa.Application.Reconciliation.Services;
using Xunit;

namespace RenlaRa.Tests.Application.Reconciliation;

/// <summary>
/// The reconciliation screen's parser for simple CSV statements.
/// </summary>
public class StatementParserTests
{
    [Fact]
    public async Task A_day_first_statement_reads_every_row_day_first()
    {
        var rows = await new StatementParserService().TryParseSimpleCsvAsync(
            "Date,Description,Amount\n05/03/2024,Coffee Shop,-4.50\n25/03/2024,Grocer,-60.00\n");

        // 25/03 can only be day first, so 05/03 must be read as 5 March too, not 3 May.
        Assert.Equal([new DateOnly(2024, 3, 5), new DateOnly(2024, 3, 25)], rows!.Select(r => r.Date));
    }
}
