/*
 * Checks the transaction list's CSV exports and the reconciliation statement matcher. Both export
 * tests write into a fresh temporary folder, read the file back and run under a fixed culture
 * through InCultureAsync, so number and date formatting do not depend on the machine. The grouped
 * test splits lines with Cells, which keeps a quoted amount such as 1,250.00 in one cell; a
 * thousands comma outside quotes would add a cell and fail the five-cell check. The matching test
 * calls SimpleTransactionMatcher.Match directly on two register entries that differ only in date.
 */
using System.Globalization;
using RenlaRa.Application.Export.Models;
using RenlaRa.Application.Export.Services;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.Services.Reconciliation;
using Xunit;

namespace RenlaRa.Tests.Desktop.Services;

/// <summary>
/// The Desktop's transaction exports (as the transaction list writes them) and the statement
/// matcher of the reconciliation screen.
/// </summary>
public class ExportAndMatchingTests
{
    /// <summary>Splits one CSV line into its cells, honouring quoted cells.</summary>
    private static List<string> Cells(string line)
    {
        // Walks the line once and builds the current cell; quoted tracks whether the scan is
        // inside quotes, where commas are kept as text.
        var cells = new List<string>();
        var cell = new System.Text.StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (quoted)
            {
                // Inside quotes a doubled quote becomes one literal quote and i++ skips its
                // partner; a lone quote only ends the quoted part, so any text after it joins the
                // same cell.
                if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') quoted = false;
                else cell.Append(c);
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { cells.Add(cell.ToString()); cell.Clear(); }
            else cell.Append(c);
        }
        // The last cell has no comma after it, so it is added here: "a," gives two cells, the
        // second one empty, and an empty line gives one empty cell.
        cells.Add(cell.ToString());
        return cells;
    }

    /// <summary>
    /// Sets CurrentCulture only for the run and puts the earlier culture back in finally, even if
    /// run throws; the setting reaches the awaited code through the async context.
    /// </summary>
    private static async Task<T> InCultureAsync<T>(string culture, Func<Task<T>> run)
    {
        var before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try { return await run(); }
        finally { CultureInfo.CurrentCulture = before; }
    }

    [Fact]
    public async Task Grouped_csv_in_charge_and_credit_columns_keeps_amounts_of_a_thousand_or_more_in_one_cell()
    {
        var rows = new[]
        {
            new ExportRow { Values = new() { ["Date"] = new DateTime(2026, 3, 1), ["Payee"] = "Landlord", ["Category"] = "Rent", ["Amount"] = -1250.00m } },
            new ExportRow { Values = new() { ["Date"] = new DateTime(2026, 3, 15), ["Payee"] = "Employer", ["Category"] = "Salary", ["Amount"] = 3400.00m } },
        };
        // Grouping by Category adds a leading Group 1 column, and debit/credit mode replaces
        // Amount with Charge and Credit, so the header has five cells.
        var config = new ExportConfiguration
        {
            Format = ExportFormat.Csv,
            GroupLevels = [new ExportGroupLevel { FieldKey = "Category" }],
            VisibleColumnKeys = ["Date", "Payee", "Amount"],
            UseDebitCreditMode = true,
        };
        var grouped = new ExportGroupingService().GroupRows(rows, config.GroupLevels);
        var path = Path.Combine(Directory.CreateTempSubdirectory("renlara-export-").FullName, "custom.csv");

        // en-US uses a comma as the group separator and a point for decimals, so 3400.00 is
        // written as 3,400.00.
        var lines = await InCultureAsync("en-US", async () =>
        {
            await TransactionExportWriter.WriteGroupedAsync(grouped, config,
                new TransactionExportDataSource("Transactions").AvailableFields, "Transactions", path);
            return (await File.ReadAllLinesAsync(path)).Where(l => l.Length > 0).Select(Cells).ToList();
        });

        // Header: Group 1, Date, Payee, Charge, Credit. Every row has those five cells.
        Assert.Equal(["Group 1", "Date", "Payee", "Charge", "Credit"], lines[0]);
        Assert.All(lines, cells => Assert.Equal(5, cells.Count));
        Assert.Contains(lines, cells => cells[2] == "Landlord" && cells[3] == "1,250.00" && cells[4] == "");
        Assert.Contains(lines, cells => cells[2] == "Employer" && cells[3] == "" && cells[4] == "3,400.00");
        Assert.Contains(lines, cells => cells[0] == "Salary" && cells[1].StartsWith("Subtotal") && cells[4] == "3,400.00");
        // The grand total is 3400.00 − 1250.00 = 2150.00, and it appears in the Credit column.
        Assert.Contains(lines, cells => cells[1].StartsWith("Grand Total") && cells[4] == "2,150.00");
    }

    [Fact]
    public async Task Transaction_csv_writes_dates_with_slashes_whatever_the_culture()
    {
        var data = new TransactionExportData
        {
            Title = "Transactions",
            Subtitle = "",
            Rows = [new TransactionExportRow { Date = new DateTime(2026, 3, 1), Payee = "Landlord", Category = "Rent", Amount = -1250.00m }],
        };
        var path = Path.Combine(Directory.CreateTempSubdirectory("renlara-export-").FullName, "transactions.csv");

        // Under de-DE the culture's own short date uses dots, so a slash-separated date in the
        // first data row shows that the writer uses a fixed format instead of the current culture.
        var lines = await InCultureAsync("de-DE", async () =>
        {
            await TransactionExportWriter.WriteStandardAsync(new TransactionExportService(), data, "csv", path);
            return await File.ReadAllLinesAsync(path);
        });

        Assert.StartsWith("03/01/2026,", lines[1]);
    }

    [Fact]
    public void Statement_line_pairs_with_the_register_entry_of_its_own_date_not_last_months()
    {
        // Rent of the same amount to the same payee every month; last month's entry is still in
        // the register, and the statement shows this month's payment.
        TransactionDto Rent(DateOnly date) => new()
        {
            Id = Guid.NewGuid(), Date = date, Amount = -1250.00m, PayeeDisplayName = "Oak Street Properties",
            AccountName = "Checking", CurrencyCode = "USD", Status = "Uncleared", Splits = [],
        };
        var february = Rent(new DateOnly(2026, 2, 1));
        var march = Rent(new DateOnly(2026, 3, 1));
        var statement = new List<ParsedStatementTransaction>
        {
            new() { Index = 0, Date = new DateOnly(2026, 3, 1), Description = "OAK STREET PROPERTIES", Amount = -1250.00m, Type = "debit" },
        };

        // Both entries share amount and payee, and only one has the statement line's date, so the
        // single match must be that entry and not the older one.
        var matches = SimpleTransactionMatcher.Match(statement, [february, march]);

        var match = Assert.Single(matches);
        Assert.Equal(march.Id, match.RegisterTransactionId);
    }
}
