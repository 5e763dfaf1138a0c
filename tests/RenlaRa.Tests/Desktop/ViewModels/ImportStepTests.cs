/*
 * Checks four import steps on their own. It covers the column mapping reset between files, QBO
 * account counts and the proceed rule, the QBO file step losing its proceed state when the
 * accounts file is cleared, and the final balance after an import that skipped a duplicate. The
 * progress test answers mediator requests through a lambda keyed on the request's type, so no
 * database is used.
 */
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Import.Commands.ExecuteImport;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Desktop.ViewModels.Import;
using RenlaRa.Desktop.ViewModels.Import.QboMigration;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

public class ImportStepTests
{
    [Fact]
    public void Field_mapping_for_a_second_file_keeps_nothing_of_the_first_layout()
    {
        var folder = Directory.CreateTempSubdirectory("renlara-map-");
        try
        {
            var split = Path.Combine(folder.FullName, "split.csv");
            // A debit/credit layout with a memo column is loaded first, so any of its mapping that
            // lingered would show up.
            File.WriteAllText(split, "Date,Description,Debit,Credit,Memo\n01/02/2026,Coffee,4.50,,x\n");
            var single = Path.Combine(folder.FullName, "single.csv");
            File.WriteAllText(single, "Date,Payee,Amount\n01/02/2026,Coffee,-4.50\n");

            var step = new FieldMappingStepViewModel();
            step.Initialize(new ImportFileInfo { FilePath = split });
            // The second Initialize must rebuild the mapping from the single-amount file alone.
            step.Initialize(new ImportFileInfo { FilePath = single });

            var result = step.GetMappingResult();
            Assert.False(result.UseSeparateDebitCredit);
            Assert.Equal((0, 1, 2), (result.DateColumnIndex, result.PayeeColumnIndex, result.AmountColumnIndex));
            // −1 marks an unmapped column; the debit, credit and memo indexes from the first file
            // must be gone.
            Assert.Equal((-1, -1, -1), (result.DebitColumnIndex, result.CreditColumnIndex, result.MemoColumnIndex));
        }
        finally
        {
            folder.Delete(recursive: true);
        }
    }

    [Fact]
    public void Qbo_account_step_does_not_count_skipped_accounts()
    {
        static AccountMappingDto Mapping(string name, AccountMappingAction action, int count) => new()
        {
            QboAccountName = name,
            AccountInfo = new QboAccountInfo { QboAccountName = name, InferredCategory = QboAccountCategory.BankAccount },
            Action = action,
            TransactionCountToImport = count
        };

        var step = new QboAccountMappingStepViewModel();
        // Only the CreateNew mapping counts, giving one account with 10 transactions; the skipped
        // account's 5 transactions are left out.
        step.Initialize(new QboMigrationAnalysisDto { FilePath = "t.xlsx", FileName = "t.xlsx", FileSize = 1 }, [Mapping("Checking", AccountMappingAction.CreateNew, 10), Mapping("Old", AccountMappingAction.Skip, 5)]);
        Assert.Equal((1, 10), (step.SelectedAccountCount, step.SelectedTransactionCount));

        step.BankAccounts[0].Action = AccountMappingAction.Skip;
        // Once its only counted account is skipped, nothing is selected, so the step cannot
        // proceed.
        Assert.False(step.CanProceed);
    }

    [Fact]
    public void Qbo_file_step_cannot_proceed_once_the_accounts_file_is_cleared()
    {
        var step = new QboFileAnalysisStepViewModel();
        // A new step can proceed before anything is cleared.
        Assert.True(step.CanProceed);

        step.ClearAccountsFileCommand.Execute(null);
        Assert.False(step.CanProceed);
    }

    [Fact]
    public async Task Import_step_shows_the_balance_without_a_selected_row_the_import_skipped_as_a_duplicate()
    {
        var account = Guid.NewGuid();
        var folder = Directory.CreateTempSubdirectory("renlara-import-");
        try
        {
            var ofx = Path.Combine(folder.FullName, "january.ofx");
            File.WriteAllText(ofx, "OFXHEADER:100");
            // The import saves the fuel row and skips the grocer row, already in the account
            // (1,000.00 opening, grocer -100.00), which then holds 850.00.
            var mediator = SettingsAndGroupingTests.Fake<IMediator>.Create((member, args) => args.FirstOrDefault() switch
            {
                ExecuteImportCommand => Task.FromResult(ImportResultDto.Succeeded(1, 1, [Guid.NewGuid()], TimeSpan.Zero)),
                GetAllAccountsQuery => Task.FromResult<IReadOnlyList<AccountSummaryDto>>([new AccountSummaryDto { Id = account, Name = "Checking", CurrentBalance = 850m }]),
                _ => null
            });
            ImportPreviewRowViewModel Row(int number, string payee, decimal amount) => new()
            {
                RowNumber = number, Payee = payee, Amount = amount, Date = new DateTime(2026, 1, 5)
            };
            var step = new ImportProgressViewModel(mediator);

            // The option's starting balance of 900 already includes the grocer row. Adding both
            // rows would give 750, while adding only the saved fuel row gives 850.
            await step.StartImportAsync([Row(1, "GROCER", -100m), Row(2, "FUEL", -50m)],
                new ImportAccountOption { Id = account, Name = "Checking", Balance = 900m },
                new ImportFileInfo { FilePath = ofx, FileName = "january.ofx" });

            Assert.Equal((ImportPhase.Complete, 1, 1), (step.Phase, step.ImportedCount, step.SkippedDuplicatesCount));
            Assert.Equal(850m, step.FinalBalance);
        }
        finally
        {
            folder.Delete(recursive: true);
        }
    }
}
