/*
 * Runs file import and several transaction and payee commands through MediatR against an in-memory
 * SQLite database. Transactions, payees and duplicate resolutions use real repositories, while
 * accounts, categories and tags use InMemoryStore repositories. xUnit creates a new instance per
 * test and calls InitializeAsync first; it opens the connection, builds the provider, creates the
 * schema and adds one checking account to both the database and the account store. Imports go
 * through ExecuteImportCommand, results are read back from the transaction repository, and
 * ContextUnitOfWork saves through the one shared context.
 */
using System.Text;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.Commands.ExecuteImport;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Parsers;
using RenlaRa.Application.Payees.Commands.CreatePayeeMaster;
using RenlaRa.Application.Payees.Commands.IncrementPayeeUsage;
using RenlaRa.Application.Payees.Commands.LearnPayeeFromTransaction;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Repositories;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.Import;

public sealed class QifImportTests : IAsyncLifetime
{
    /// <summary>
    /// Two QIF records, each ended by ^. D is the date, read month first as 1 and 3 March; T is the
    /// amount, where 1,250.00 has a thousands separator and must come out as 1250.00; P is the
    /// payee.
    /// </summary>
    private const string Qif = """
        !Type:Bank
        D03/01/2025
        T-42.50
        PCORNER MARKET
        ^
        D03/03/2025
        T1,250.00
        PACME PAYROLL
        ^
        """;

    /// <summary>
    /// An in-memory SQLite database exists only while a connection to it is open, so this one is
    /// opened before anything else and disposed after the provider.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private ServiceProvider _provider = null!;
    private Account _checking = null!;

    public async Task InitializeAsync()
    {
        await _connection.OpenAsync();
        // The Remove below uses Single, so setup throws unless AddApplication registers the PDF
        // parser exactly once.
        var services = new ServiceCollection().AddLogging().AddApplication();
        // The PDF parser needs the AI statement reader of the AI part; QIF import does not use it.
        services.Remove(services.Single(d => d.ImplementationType == typeof(PdfStatementParser)));
        // One context for the whole provider, over the open connection, so every repository and
        // ContextUnitOfWork track and save through the same change tracker.
        services.AddSingleton(new RenlaRaDbContext(new DbContextOptionsBuilder<RenlaRaDbContext>().UseSqlite(_connection).Options));
        services.AddScoped<ITransactionRepository, TransactionRepository>();
        services.AddScoped<IPayeeMasterRepository, PayeeMasterRepository>();
        services.AddScoped<IDuplicateResolutionRepository, DuplicateResolutionRepository>();
        services.AddScoped<IUnitOfWork, ContextUnitOfWork>();
        var (accounts, accountStore) = InMemoryStore.Create<IAccountRepository>();
        // Answers true whatever account is asked about.
        accountStore.Answers["ExistsAsync"] = _ => true;
        services.AddSingleton(accounts);
        services.AddSingleton(InMemoryStore.Create<ICategoryRepository>().Repository);
        services.AddSingleton(InMemoryStore.Create<ITagRepository>().Repository);
        _provider = services.BuildServiceProvider();

        var context = _provider.GetRequiredService<RenlaRaDbContext>();
        // Creates the tables from the context's model; no migrations are run.
        await context.Database.EnsureCreatedAsync();
        _checking = Account.CreateChecking("Everyday Checking", Money.USD(0), new DateOnly(2025, 1, 1));
        context.Accounts.Add(_checking);
        await context.SaveChangesAsync();
        // The same account also goes into the account store, so lookups through IAccountRepository
        // find it as well as the database.
        await accounts.AddAsync(_checking);
    }

    public async Task DisposeAsync()
    {
        await _provider.DisposeAsync();
        await _connection.DisposeAsync();
    }

    /// <summary>
    /// Imports the shared QIF text as march.qif into the checking account with auto-categorisation
    /// off; each call gets a fresh stream.
    /// </summary>
    private Task<ImportResultDto> ImportAsync() =>
        _provider.GetRequiredService<IMediator>().Send(new ExecuteImportCommand(
            new MemoryStream(Encoding.UTF8.GetBytes(Qif)),
            "march.qif",
            _checking.Id.Value,
            new ImportOptionsDto { AutoCategorize = false }));

    [Fact]
    public async Task Qif_rows_become_transactions_of_the_chosen_account()
    {
        var result = await ImportAsync();

        Assert.True(result.Success);
        Assert.Equal(2, result.ImportedCount);
        var saved = await _provider.GetRequiredService<ITransactionRepository>().GetByAccountAsync(_checking.Id);
        // Sorted by date so the assertion does not depend on the repository's order; the amounts
        // keep the file's signs.
        Assert.Equal(
            [(new DateOnly(2025, 3, 1), -42.50m, "CORNER MARKET"), (new DateOnly(2025, 3, 3), 1250.00m, "ACME PAYROLL")],
            saved.OrderBy(t => t.Date).Select(t => (t.Date, t.Amount.Amount, t.PayeeOriginalName)));
    }

    [Fact]
    public async Task Importing_the_same_file_again_skips_every_row_as_a_duplicate()
    {
        await ImportAsync();

        // Same file and account a second time: both rows match the stored ones, so none is
        // imported and the account still holds only 2 transactions.
        var again = await ImportAsync();

        Assert.Equal(0, again.ImportedCount);
        Assert.Equal(2, again.SkippedCount);
        Assert.Equal(2, (await _provider.GetRequiredService<ITransactionRepository>().GetByAccountAsync(_checking.Id)).Count);
    }

    [Fact]
    public async Task A_split_withdrawal_entered_as_parts_of_its_size_stores_each_line_with_its_sign()
    {
        var groceries = CategoryId.New();
        var household = CategoryId.New();

        // The header amount is -120, while the splits are entered as positive 70 and 50, which add
        // up to its size.
        var id = await _provider.GetRequiredService<IMediator>().Send(new CreateTransactionCommand(new CreateTransactionRequest
        {
            AccountId = _checking.Id.Value,
            Date = new DateOnly(2025, 3, 5),
            Amount = -120m,
            Payee = "Costco",
            Splits = [new CreateSplitRequest { Amount = 70m, CategoryId = groceries.Value }, new CreateSplitRequest { Amount = 50m, CategoryId = household.Value }]
        }));

        var saved = await _provider.GetRequiredService<ITransactionRepository>().GetByIdWithSplitsAsync(TransactionId.From(id));
        // Each split is stored with the header's sign, -70 and -50, summing to -120; the category
        // ids are made just for this test.
        Assert.Equal([(-70m, groceries), (-50m, household)], saved!.Splits.Select(s => (s.Amount.Amount, s.CategoryId!)));
    }

    [Fact]
    public async Task Learning_a_renamed_payee_reuses_the_payee_that_already_has_the_new_name()
    {
        var mediator = _provider.GetRequiredService<IMediator>();
        var shell = await mediator.Send(new CreatePayeeMasterCommand("Shell"));
        // The first payee gets one recorded use before the second payee exists.
        await mediator.Send(new IncrementPayeeUsageCommand(shell));
        var shellGas = await mediator.Send(new CreatePayeeMasterCommand("Shell Gas"));

        // The returned id must be the existing second payee's, and the list below must still hold
        // exactly the two names, so no payee is created or renamed.
        var learned = await mediator.Send(new LearnPayeeFromTransactionCommand("Shell Gas", "Shell"));

        Assert.Equal(shellGas, learned.PayeeMasterId);
        var payees = await _provider.GetRequiredService<IPayeeMasterRepository>().GetAllAsync();
        Assert.Equal(["Shell", "Shell Gas"], payees.Select(p => p.Name));
    }

    [Fact]
    public async Task Flipped_signs_store_a_card_statements_charges_as_payments()
    {
        // With FlipSigns set each sign is reversed on import: -42.50 is stored as 42.50 and
        // 1250.00 as -1250.00.
        var result = await ImportAsync(Qif, "card.qif", new ImportOptionsDto { AutoCategorize = false, FlipSigns = true });

        Assert.Equal(2, result.ImportedCount);
        var saved = await _provider.GetRequiredService<ITransactionRepository>().GetByAccountAsync(_checking.Id);
        Assert.Equal([42.50m, -1250.00m], saved.OrderBy(t => t.Date).Select(t => t.Amount.Amount));
    }

    [Fact]
    public async Task An_ofx_file_with_closed_value_tags_imports_its_amounts_and_payees()
    {
        // An SGML OFX file whose value tags, such as TRNAMT, carry closing tags. DTPOSTED is given
        // once with a time of day and once as a bare date, and both must give only the date.
        const string ofx = """
            OFXHEADER:100
            DATA:OFXSGML
            VERSION:102

            <OFX>
            <BANKMSGSRSV1><STMTTRNRS><STMTRS>
            <CURDEF>USD</CURDEF>
            <BANKTRANLIST>
            <STMTTRN>
            <TRNTYPE>DEBIT</TRNTYPE>
            <DTPOSTED>20250304120000</DTPOSTED>
            <TRNAMT>-81.17</TRNAMT>
            <FITID>2025030401</FITID>
            <NAME>AT&amp;T WIRELESS</NAME>
            </STMTTRN>
            <STMTTRN>
            <TRNTYPE>CREDIT</TRNTYPE>
            <DTPOSTED>20250306</DTPOSTED>
            <TRNAMT>1250.00</TRNAMT>
            <FITID>2025030601</FITID>
            <NAME>ACME PAYROLL</NAME>
            </STMTTRN>
            </BANKTRANLIST>
            </STMTRS></STMTTRNRS></BANKMSGSRSV1>
            </OFX>
            """;

        var result = await ImportAsync(ofx, "march.ofx", new ImportOptionsDto { AutoCategorize = false });

        Assert.Equal(2, result.ImportedCount);
        var saved = await _provider.GetRequiredService<ITransactionRepository>().GetByAccountAsync(_checking.Id);
        // The &amp; entity in the first NAME must be decoded to a plain ampersand in the stored
        // payee.
        Assert.Equal(
            [(new DateOnly(2025, 3, 4), -81.17m, "AT&T WIRELESS"), (new DateOnly(2025, 3, 6), 1250.00m, "ACME PAYROLL")],
            saved.OrderBy(t => t.Date).Select(t => (t.Date, t.Amount.Amount, t.PayeeOriginalName)));
    }

    /// <summary>
    /// Same as the parameterless ImportAsync, but with the content, file name and options given by
    /// the test.
    /// </summary>
    private Task<ImportResultDto> ImportAsync(string content, string fileName, ImportOptionsDto options) =>
        _provider.GetRequiredService<IMediator>().Send(new ExecuteImportCommand(
            new MemoryStream(Encoding.UTF8.GetBytes(content)), fileName, _checking.Id.Value, options));

    /// <summary>Saves through the test's context (the first commit has no IUnitOfWork implementation).</summary>
    private sealed class ContextUnitOfWork(RenlaRaDbContext context) : IUnitOfWork
    {
        public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => context.SaveChangesAsync(cancellationToken);
        /// <summary>
        /// Returns no events, so nothing raised by entities is reported through this unit of work.
        /// </summary>
        public IEnumerable<IDomainEvent> GetPendingDomainEvents() => [];
        /// <summary>
        /// The transaction calls do nothing, and ExecuteInTransactionAsync just runs the work, so a
        /// failure part way leaves whatever was already saved.
        /// </summary>
        public Task BeginTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task CommitTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task RollbackTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task ExecuteInTransactionAsync(Func<CancellationToken, Task> work, CancellationToken cancellationToken = default) => work(cancellationToken);
        /// <summary>
        /// Clears the tracker of the single shared context, so every repository in the provider
        /// loses its tracked entities at once.
        /// </summary>
        public void ClearChangeTracker() => context.ChangeTracker.Clear();
        /// <summary>
        /// Does nothing, so the shared context stays open when a scope ends.
        /// </summary>
        public void Dispose() { }
    }
}
