using System.Text;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Parsers;
using Xunit;

namespace RenlaRa.Tests.Application.Import;

public sealed class CsvParserTests
{
    [Fact]
    public async Task Mapped_debit_and_credit_columns_give_signed_amounts_with_the_chosen_date_format()
    {
        const string csv = """
            Posted;Debit;Credit;Details
            05/03/2025;42.50;;CORNER MARKET
            07/03/2025;;1250.00;ACME PAYROLL
            """;
        var options = new ImportOptionsDto
        {
            Delimiter = ';',
            DateFormat = "dd/MM/yyyy",
            CsvMapping = new CsvColumnMappingDto
            {
                DateColumn = 0, DebitColumn = 1, AmountColumn = 2, PayeeColumn = 3, SeparateDebitCredit = true
            }
        };

        var parsed = await new CsvParser().ParseAsync(new MemoryStream(Encoding.UTF8.GetBytes(csv)), options);

        Assert.Equal(
            [(new DateOnly(2025, 3, 5), -42.50m, "CORNER MARKET"), (new DateOnly(2025, 3, 7), 1250.00m, "ACME PAYROLL")],
            parsed.Select(t => (t.Date!.Value, t.Amount!.Value, t.Payee!)));
    }
}
