/*
 * Tests CSV import at two levels. The parser alone must turn chosen columns, signs and a date
 * format into parsed rows. The full ImportService, over a real SQLite file, must decide which rows
 * of a second import repeat ones already stored. The second test builds ImportService by hand from
 * the scope's repositories, with only the CSV parser.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Parsers;
using RenlaRa.Application.Import.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;
using RenlaRa.Tests.Application.Business;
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
        // Column 1 holds debits and column 2 credits. With SeparateDebitCredit set, a debit of
        // 42.50 comes out as -42.50 and a credit of 1250.00 stays positive. The dd/MM/yyyy format
        // reads 05/03/2025 as 5 March.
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

    [Fact]
    public async Task A_weekly_payment_and_a_refund_of_the_same_size_are_imported_beside_an_earlier_payment()
    {
        await using var file = await SqliteCompanyFile.CreateAsync();
        var checking = await file.Mediator.Send(new CreateAccountCommand(new CreateAccountRequest
        {
            Name = "Checking", Type = AccountType.Checking, FinancialClass = FinancialClass.Asset,
            InstitutionName = "Bank", OpeningDate = new DateOnly(2025, 1, 1),
        }));
        var sp = file.Services;
        // Built directly rather than resolved, so the list of parsers holds only the CSV parser;
        // the repositories and unit of work come from the file's scope.
        var import = new ImportService([new CsvParser()], sp.GetRequiredService<ITransactionRepository>(),
            sp.GetRequiredService<IAccountRepository>(), sp.GetRequiredService<ICategoryRepository>(),
            sp.GetRequiredService<IPayeeMasterRepository>(), sp.GetRequiredService<IDuplicateResolutionRepository>(),
            sp.GetRequiredService<IUnitOfWork>(), NullLogger<ImportService>.Instance);
        var options = new ImportOptionsDto
        {
            AutoCategorize = false,
            DateFormat = "yyyy-MM-dd",
            CsvMapping = new CsvColumnMappingDto { DateColumn = 0, AmountColumn = 1, PayeeColumn = 2 }
        };
        // Every call prepends the same header row, so each string passed in holds only data rows.
        Task<ImportResultDto> Import(string rows) => import.ImportAsync(
            new MemoryStream(Encoding.UTF8.GetBytes("Date,Amount,Payee\n" + rows)), "bank.csv", checking, options);

        await Import("2025-03-01,-15.99,CITY GYM\n");
        // Three rows with the same size and payee as the first import's single row, dated one, two
        // and seven days after it, the middle one with the opposite sign.
        var second = await Import("2025-03-02,-15.99,CITY GYM\n2025-03-03,15.99,CITY GYM\n2025-03-08,-15.99,CITY GYM\n");

        // The fee posted a day later is the one already there; the refund and next week's fee are new.
        Assert.Equal((2, 1), (second.ImportedCount, second.SkippedCount));
    }
}
