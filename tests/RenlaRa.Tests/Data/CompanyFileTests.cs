/*
 * Builds real data-layer service providers for SQLite and PostgreSQL and creates a company file
 * the same way each time: settings, path, schema, then connect. Each test writes in one DI scope
 * and reads back in a fresh one, so the reads go to the database. Helpers check that the schema
 * matches the model, that a transaction survives a round trip, and that category paths join with
 * colons. The PostgreSQL tests return early, and pass, when RENLARA_TEST_PG is empty. Otherwise
 * they work in a uniquely named database that a finally block drops, while the SQLite tests run
 * inside a temporary folder that is removed afterwards.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.PostgreSql;
using RenlaRa.Infrastructure.Data.Sqlite;
using Xunit;
using Xunit.Abstractions;

namespace RenlaRa.Tests.Data;

/// <summary>
/// A new company file is made the way the Desktop's file service makes one: the provider's
/// initialization service writes the settings and runs the migrations, the connection service
/// opens it, and repositories resolved from the Data part's registrations write and read it.
/// </summary>
public sealed class CompanyFileTests(ITestOutputHelper output)
{
    [Fact]
    public async Task Sqlite_new_company_file_has_the_whole_schema_and_keeps_a_transaction()
    {
        await InTempFolderAsync(async dir =>
        {
            // The provider is disposed at the end of the callback, which runs before
            // InTempFolderAsync deletes the folder.
            await using var provider = SqliteServices();

            var file = Path.Combine(dir.FullName, "Books.renlara");
            // For SQLite, the identifier passed through the whole setup is the file path.
            await CreateCompanyFileAsync(provider, file);

            await AssertWholeSchemaAsync(provider);
            await AssertTransactionRoundTripAsync(provider);
            await AssertCategoryPathsAsync(provider);
            // Closing the connection here releases the file before the folder is cleaned up.
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    [Fact]
    public async Task Sqlite_password_protected_company_file_reopens_with_its_password_only()
    {
        await InTempFolderAsync(async dir =>
        {
            await using var provider = SqliteServices();
            // The password holder is a singleton, so setting it here governs every later create
            // and connect on this provider.
            var password = provider.GetRequiredService<IDatabasePasswordProvider>();
            var connection = provider.GetRequiredService<IDatabaseConnectionService>();
            var file = Path.Combine(dir.FullName, "Locked.renlara");

            // The file is created under this password.
            password.SetPassword("correct horse");
            await CreateCompanyFileAsync(provider, file);
            await AssertTransactionRoundTripAsync(provider);
            await connection.DisconnectAsync();

            password.SetPassword("wrong guess");
            // A different password makes ConnectAsync report failure.
            Assert.False((await connection.ConnectAsync(file)).Success);

            password.SetPassword("correct horse");
            // With the right password restored, the same file opens and still holds the one
            // transaction written before disconnecting.
            Assert.True((await connection.ConnectAsync(file)).Success);
            using (var scope = provider.CreateScope())
                Assert.Single(await scope.ServiceProvider.GetRequiredService<ITransactionRepository>().GetAllAsync());
            await connection.DisconnectAsync();
        });
    }

    [Fact]
    public async Task Sqlite_company_file_log_viewer_reads_the_log_the_program_writes()
    {
        await InTempFolderAsync(async dir =>
        {
            // The Desktop's registrations: the database log sink writes only to server databases.
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton(new RenlaRa.Desktop.Services.Logging.DatabaseLogSink());
            // These Desktop registrations also bring in the log provider resolved below.
            RenlaRa.Desktop.DependencyInjection.DatabaseProviderRegistration.AddAllDatabaseProviders(services);
            services.AddInfrastructureDataWithDynamicPath();
            await using var provider = services.BuildServiceProvider();
            await CreateCompanyFileAsync(provider, Path.Combine(dir.FullName, "Books.renlara"));

            var logs = provider.GetRequiredService<RenlaRa.Desktop.Services.Logging.ILogProvider>();
            // The only check is that reading the log of a SQLite file completes without throwing;
            // the rows returned are not inspected.
            await logs.GetLogsAsync(new RenlaRa.Desktop.Services.Logging.LogQuery(MaxRows: 100));
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    [Fact]
    public async Task Sqlite_company_file_keeps_a_transfer_pattern_confirmed_twice()
    {
        await InTempFolderAsync(async dir =>
        {
            await using var provider = SqliteServices();
            await CreateCompanyFileAsync(provider, Path.Combine(dir.FullName, "Books.renlara"));
            var (checking, savings) = (AccountId.New(), AccountId.New());
            // The first pass finds nothing and adds the pattern with one confirmation; the second
            // pass, in a new scope, finds the saved pattern and records confirmation 2.
            foreach (var confirmation in new[] { 1, 2 })
            {
                using var scope = provider.CreateScope();
                var patterns = scope.ServiceProvider.GetRequiredService<ITransferPatternRepository>();
                if (await patterns.FindPatternAsync(checking, savings, "to savings") is { } pattern)
                    pattern.RecordConfirmation(confirmation);
                else
                    await patterns.AddAsync(TransferPattern.Create(checking, savings, "to savings", "from checking", 1));
                // Saving in each pass means the second pass's lookup reads what the first pass
                // wrote.
                await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            }

            using (var scope = provider.CreateScope())
            {
                var patterns = scope.ServiceProvider.GetRequiredService<ITransferPatternRepository>();
                // One active pattern with a count of 2 shows that the second pass updated the row
                // instead of adding another.
                Assert.Equal(2, Assert.Single(await patterns.GetActiveAsync()).ConfirmationCount);
                // Matching by source account and description finds that same pattern.
                Assert.Single(await patterns.FindMatchingPatternsAsync(checking, "to savings"));
            }
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    [Fact]
    public async Task PostgreSql_new_company_database_has_the_whole_schema_and_keeps_a_transaction()
    {
        // This holds a PostgreSQL server connection string; when it is unset, the test writes a
        // note and returns, which xUnit reports as passed.
        var server = Environment.GetEnvironmentVariable("RENLARA_TEST_PG");
        if (string.IsNullOrWhiteSpace(server))
        {
            output.WriteLine("RENLARA_TEST_PG is not set; the PostgreSQL company database test is skipped.");
            return;
        }

        // Each run makes its own database on the server and drops it afterwards.
        var database = "renlara_" + Guid.NewGuid().ToString("N");
        // The "N" format gives 32 hex digits with no dashes. The server string is reused with only
        // its database swapped for the new name, and for PostgreSQL this connection string serves
        // as the identifier.
        var connection = new Npgsql.NpgsqlConnectionStringBuilder(server) { Database = database }.ConnectionString;
        await using var provider = PostgreSqlServices();
        try
        {
            await CreateCompanyFileAsync(provider, connection);

            await AssertWholeSchemaAsync(provider);
            await AssertTransactionRoundTripAsync(provider);
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        }
        finally
        {
            // Pooled connections to the test database are cleared first, so none are left idle on
            // it during the drop.
            Npgsql.NpgsqlConnection.ClearAllPools();
            await using var admin = new Npgsql.NpgsqlConnection(server);
            await admin.OpenAsync();
            await using var drop = admin.CreateCommand();
            // WITH (FORCE) ends any remaining sessions so an open connection cannot block the
            // drop, and IF EXISTS covers a run that failed before the database was created.
            drop.CommandText = $"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)";
            await drop.ExecuteNonQueryAsync();
        }
    }

    [Fact]
    public async Task Sqlite_company_file_migrates_to_PostgreSql_with_its_accounts_and_transactions()
    {
        var server = Environment.GetEnvironmentVariable("RENLARA_TEST_PG");
        if (string.IsNullOrWhiteSpace(server))
        {
            output.WriteLine("RENLARA_TEST_PG is not set; the migration to PostgreSQL test is skipped.");
            return;
        }

        // The new database is named after the server connection's database, with a suffix of its own.
        var admin = new Npgsql.NpgsqlConnectionStringBuilder(server);
        // A server database named postgres gives postgres_ followed by 32 hex digits; with no
        // database named, the result is renlara_ and the digits.
        var database = $"{admin.Database ?? "renlara"}_{Guid.NewGuid():N}";
        var dir = Directory.CreateTempSubdirectory("renlara-data-");
        try
        {
            // The Desktop's registrations, which its Migrate Database dialog uses.
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton(new RenlaRa.Desktop.Services.Logging.DatabaseLogSink());
            RenlaRa.Desktop.DependencyInjection.DatabaseProviderRegistration.AddAllDatabaseProviders(services);
            services.AddInfrastructureDataWithDynamicPath();
            // The source SQLite file is created under the Desktop's registrations, since the
            // migration service is built from them.
            await using var desktop = services.BuildServiceProvider();
            var file = Path.Combine(dir.FullName, "Books.renlara");
            await CreateCompanyFileAsync(desktop, file);
            // This writes the single Checking account of 1000 and the -42.17 Corner Grocery
            // transaction that the migration has to carry over.
            await AssertTransactionRoundTripAsync(desktop);
            // The SQLite file is closed before the migration runs.
            await desktop.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();

            // ActivatorUtilities builds the migration service, filling its constructor arguments
            // from the Desktop provider.
            var migration = ActivatorUtilities.CreateInstance<RenlaRa.Desktop.Services.DatabaseMigrationService>(desktop);
            // The source is the SQLite file path; the target takes host, port, user and password
            // from the server string, plus the new database name.
            var result = await migration.MigrateAsync(
                new DatabaseConnectionInfo { Provider = DatabaseProvider.Sqlite, FilePath = file },
                new DatabaseConnectionInfo
                {
                    Provider = DatabaseProvider.PostgreSql, Host = admin.Host, Port = admin.Port, DatabaseName = database,
                    Username = admin.Username, Password = admin.Password
                },
                new Progress<RenlaRa.Application.Migration.MigrationProgress>(), CancellationToken.None);
            Assert.True(result.Success, result.ErrorMessage);

            // A separate PostgreSQL-only provider opens the migrated database, so the check does
            // not reuse the migration's own connection.
            await using var postgres = PostgreSqlServices();
            var connected = await postgres.GetRequiredService<IDatabaseConnectionService>()
                .ConnectAsync(new Npgsql.NpgsqlConnectionStringBuilder(server) { Database = database }.ConnectionString);
            Assert.True(connected.Success, connected.ErrorMessage);
            using var scope = postgres.CreateScope();
            var account = Assert.Single(await scope.ServiceProvider.GetRequiredService<IAccountRepository>().GetAllAsync());
            var transaction = Assert.Single(await scope.ServiceProvider.GetRequiredService<ITransactionRepository>().GetAllAsync());
            // The account comes back with its name and a balance of 1000, and the transaction
            // keeps its amount and payee.
            Assert.Equal(("Checking", Money.USD(1000m), Money.USD(-42.17m), "Corner Grocery"),
                (account.Name, account.CurrentBalance, transaction.Amount, transaction.PayeeOriginalName));
            await postgres.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        }
        finally
        {
            // SQLite pools are cleared and the source folder is deleted first, then the database
            // is dropped as in the other PostgreSQL test.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            dir.Delete(recursive: true);
            Npgsql.NpgsqlConnection.ClearAllPools();
            await using var connection = new Npgsql.NpgsqlConnection(server);
            await connection.OpenAsync();
            await using var drop = connection.CreateCommand();
            drop.CommandText = $"DROP DATABASE IF EXISTS \"{database}\" WITH (FORCE)";
            await drop.ExecuteNonQueryAsync();
        }
    }

    [Fact]
    public async Task Sqlite_company_file_finds_the_other_side_of_a_transfer()
    {
        await InTempFolderAsync(async dir =>
        {
            await using var provider = SqliteServices();
            await CreateCompanyFileAsync(provider, Path.Combine(dir.FullName, "Books.renlara"));
            var date = new DateOnly(2025, 3, 14);
            var checking = Account.CreateChecking("Checking", Money.USD(1000m), date.AddDays(-10));
            var savings = Account.CreateSavings("Savings", Money.USD(1000m), date.AddDays(-10));
            // Only the savings side of the transfer is stored; the checking side is looked up
            // below without ever being saved.
            var deposit = Transaction.Create(savings.Id, date, Money.USD(250m), "Transfer from checking");
            using (var scope = provider.CreateScope())
            {
                var accounts = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                await accounts.AddAsync(checking);
                await accounts.AddAsync(savings);
                await scope.ServiceProvider.GetRequiredService<ITransactionRepository>().AddAsync(deposit);
                await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            }

            using (var scope = provider.CreateScope())
            {
                // The checking row of -250 looks for its counterpart by absolute amount and by opposite sign.
                var transactions = scope.ServiceProvider.GetRequiredService<ITransactionRepository>();
                // Looking in savings for 250 on that date finds the deposit as the only candidate.
                Assert.Equal(deposit.Id, Assert.Single(await transactions.FindTransferMatchCandidatesAsync(savings.Id, 250m, date)).Id);
                // A -250 withdrawal from checking finds the +250 deposit held by savings.
                Assert.Equal(deposit.Id, (await transactions.FindMatchingTransferAsync(checking.Id, -250m, date))?.Id);
            }
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    [Fact]
    public async Task Sqlite_company_file_rules_categorize_every_row_of_a_batch()
    {
        await InTempFolderAsync(async dir =>
        {
            // The Data part's registrations with the Application's AI categorization, as the program registers them.
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton<IDatabasePasswordProvider, PasswordHolder>()
                .AddSqliteProvider();
            services.AddInfrastructureDataWithDynamicPath();
            RenlaRa.Application.DependencyInjection.AddApplication(services);
            // The AI categorization services are what turn the rules into batch suggestions here.
            RenlaRa.Application.AI.DependencyInjection.AddAICategorizationServices(services);
            await using var provider = services.BuildServiceProvider();
            await CreateCompanyFileAsync(provider, Path.Combine(dir.FullName, "Books.renlara"));

            var groceries = Category.CreateRoot("Groceries", CategoryType.Expense);
            var gas = Category.CreateRoot("Gas & Fuel", CategoryType.Expense);
            using (var scope = provider.CreateScope())
            {
                var categories = scope.ServiceProvider.GetRequiredService<ICategoryRepository>();
                var rules = scope.ServiceProvider.GetRequiredService<ICategoryRuleRepository>();
                await categories.AddAsync(groceries);
                await categories.AddAsync(gas);
                // Any payee containing "Kroger" or "Shell" maps to its category.
                await rules.AddAsync(CategoryRule.CreatePayeePatternRule("Kroger", "Kroger", PatternMatchType.Contains, groceries.Id));
                await rules.AddAsync(CategoryRule.CreatePayeePatternRule("Shell", "Shell", PatternMatchType.Contains, gas.Id));
                await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            }

            using (var scope = provider.CreateScope())
            {
                var account = Guid.NewGuid();
                // Three rows: two that the rules match, and Corner Kiosk, which neither rule
                // covers.
                var rows = new[] { ("Kroger Marketplace", -54.20m), ("Shell Station 88", -38.75m), ("Corner Kiosk", -6.50m) }
                    .Select(r => new RenlaRa.Application.AI.DTOs.CategorizationContextDto
                    {
                        PayeeName = r.Item1, OriginalPayeeName = r.Item1, Amount = r.Item2,
                        Date = new DateOnly(2025, 3, 14), AccountType = "Checking", AccountId = account
                    })
                    .ToList();
                var suggestions = await scope.ServiceProvider
                    .GetRequiredService<RenlaRa.Application.AI.Interfaces.IAICategorizationService>()
                    .GetBatchSuggestionsAsync(rows);

                // Suggestions come back in the order of the rows, so the first two are checked by
                // position.
                Assert.Equal(
                    new (Guid?, string)[] { (groceries.Id.Value, "Rules Engine"), (gas.Id.Value, "Rules Engine") },
                    suggestions.Take(2).Select(s => (s.SuggestedCategoryId, s.ProviderName)));
                // The unmatched row is answered by something other than the rules engine; which
                // provider answers it is not checked.
                Assert.NotEqual("Rules Engine", suggestions[2].ProviderName);
            }
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    [Fact]
    public async Task Sqlite_company_file_lists_a_split_with_every_part_categorized_as_categorized()
    {
        await InTempFolderAsync(async dir =>
        {
            var services = new ServiceCollection()
                .AddLogging()
                .AddSingleton<IDatabasePasswordProvider, PasswordHolder>()
                .AddSqliteProvider();
            services.AddInfrastructureDataWithDynamicPath();
            RenlaRa.Application.DependencyInjection.AddApplication(services);
            await using var provider = services.BuildServiceProvider();
            await CreateCompanyFileAsync(provider, Path.Combine(dir.FullName, "Books.renlara"));

            var date = new DateOnly(2025, 3, 14);
            var account = Account.CreateChecking("Checking", Money.USD(1000m), date.AddDays(-10));
            var groceries = Category.CreateRoot("Groceries", CategoryType.Expense);
            var household = Category.CreateRoot("Household", CategoryType.Expense);
            var split = Transaction.Create(account.Id, date, Money.USD(-80m), "Superstore");
            // The -80 is split into -50 of groceries and -30 of household, so every part carries a
            // category.
            split.ConvertToSplit([(Money.USD(-50m), groceries.Id, null), (Money.USD(-30m), household.Id, null)]);
            // A plain row with no category, which is the one the query should return.
            var open = Transaction.Create(account.Id, date, Money.USD(-12m), "Corner Kiosk");
            using (var scope = provider.CreateScope())
            {
                var categories = scope.ServiceProvider.GetRequiredService<ICategoryRepository>();
                await categories.AddAsync(groceries);
                await categories.AddAsync(household);
                await scope.ServiceProvider.GetRequiredService<IAccountRepository>().AddAsync(account);
                var transactions = scope.ServiceProvider.GetRequiredService<ITransactionRepository>();
                await transactions.AddAsync(split);
                await transactions.AddAsync(open);
                await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            }

            using (var scope = provider.CreateScope())
            {
                var uncategorized = await scope.ServiceProvider.GetRequiredService<MediatR.IMediator>().Send(
                    new RenlaRa.Application.Transactions.Queries.GetUncategorizedTransactions.GetUncategorizedTransactionsQuery(account.Id.Value));
                // Only the kiosk row is listed, because the split counts as categorized when each
                // of its parts is.
                Assert.Equal(open.Id.Value, Assert.Single(uncategorized.Items).Id);
            }
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    [Fact]
    public async Task Sqlite_company_file_counts_an_installment_billed_on_a_draft_but_not_on_a_cancelled_invoice()
    {
        await InTempFolderAsync(async dir =>
        {
            await using var provider = SqliteServices();
            await CreateCompanyFileAsync(provider, Path.Combine(dir.FullName, "Books.renlara"));
            var customer = RenlaRa.Domain.Customers.Customer.Create("Acme Ltd");
            // One installment run is shared by both invoices.
            var run = Guid.NewGuid();
            var issued = new DateTime(2025, 3, 1);
            var draft = RenlaRa.Domain.Invoicing.Invoice.Create(customer.Id, "INV-0001", issued, issued.AddDays(30));
            // Installment 1 of the run sits on an invoice that stays a draft.
            draft.AddInstallmentLineItem("Laptop 1 of 3", Money.USD(400m), null, null, true, run, 1);
            var cancelled = RenlaRa.Domain.Invoicing.Invoice.Create(customer.Id, "INV-0002", issued, issued.AddDays(30));
            cancelled.AddInstallmentLineItem("Laptop 2 of 3", Money.USD(400m), null, null, true, run, 2);
            // Installment 2 sits on an invoice that is then cancelled.
            cancelled.Cancel("Sent to the wrong contact");
            using (var scope = provider.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<RenlaRa.Domain.Customers.ICustomerRepository>().AddAsync(customer);
                var invoices = scope.ServiceProvider.GetRequiredService<RenlaRa.Domain.Invoicing.IInvoiceRepository>();
                await invoices.AddAsync(draft);
                await invoices.AddAsync(cancelled);
                await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
            }

            using (var scope = provider.CreateScope())
            {
                var billed = await scope.ServiceProvider.GetRequiredService<RenlaRa.Domain.Invoicing.IInvoiceRepository>()
                    .GetBilledInstallmentNumbersAsync([run]);
                // Only installment 1 is reported for the run: the draft's installment counts and
                // the cancelled invoice's does not.
                Assert.Equal(new[] { 1 }, billed[run]);
            }
            await provider.GetRequiredService<IDatabaseConnectionService>().DisconnectAsync();
        });
    }

    /// <summary>Runs a SQLite test in a temporary folder, removed afterwards with the pooled connections.</summary>
    private static async Task InTempFolderAsync(Func<DirectoryInfo, Task> test)
    {
        // A fresh folder under the system temp directory, prefixed with renlara-data-.
        var dir = Directory.CreateTempSubdirectory("renlara-data-");
        try
        {
            await test(dir);
        }
        finally
        {
            // Pooled SQLite connections can keep the file open, so they are cleared before the
            // folder is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            dir.Delete(recursive: true);
        }
    }

    private static ServiceProvider SqliteServices()
    {
        // Registers a singleton password holder, the SQLite provider, and the data registrations
        // whose path CreateCompanyFileAsync sets later.
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IDatabasePasswordProvider, PasswordHolder>()
            .AddSqliteProvider();
        services.AddInfrastructureDataWithDynamicPath();
        return services.BuildServiceProvider();
    }

    private static ServiceProvider PostgreSqlServices()
    {
        // One configuration instance is shared by this registration and the initialization service
        // below.
        var config = new PostgreSqlProviderConfiguration();

        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IDatabaseProviderConfiguration>(config);
        services.AddInfrastructureDataWithDynamicPath();
        // These are registered after the data registrations, so these factories are the ones
        // resolved for the two services.
        services.AddSingleton<IDatabaseInitializationService>(sp => new PostgreSqlDatabaseInitializationService(
            sp.GetRequiredService<IDatabasePathProvider>(), sp.GetRequiredService<IServiceScopeFactory>(), config));
        services.AddSingleton<IDatabaseConnectionService>(sp =>
            new PostgreSqlDatabaseConnectionService(sp.GetRequiredService<IDatabasePathProvider>()));
        return services.BuildServiceProvider();
    }

    /// <summary>The order of the Desktop's FileManagementService: settings, path, schema, connection.</summary>
    private static async Task CreateCompanyFileAsync(IServiceProvider provider, string identifier)
    {
        var init = provider.GetRequiredService<IDatabaseInitializationService>();
        // Settings are written for the identifier first, before the path provider points at it.
        await init.CreateDatabaseSettingsAsync(identifier, new DatabaseSettings { DisplayName = "Books", BaseCurrency = "USD" });
        provider.GetRequiredService<IDatabasePathProvider>().SetPath(identifier);
        // Schema creation runs against the path just set, so SetPath must come before it.
        await init.InitializeSchemaAsync();

        // Connecting reads the settings back, and the display name written above must return.
        var connected = await provider.GetRequiredService<IDatabaseConnectionService>().ConnectAsync(identifier);
        Assert.True(connected.Success, connected.ErrorMessage);
        Assert.Equal("Books", connected.Settings?.DisplayName);
    }

    /// <summary>
    /// Every migration is applied, the migrations match the model, and every column the model maps
    /// exists in the file.
    /// </summary>
    private static async Task AssertWholeSchemaAsync(IServiceProvider provider)
    {
        using var scope = provider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<RenlaRaDbContext>();
        // No migration is left unapplied, and the latest migration matches the current model.
        Assert.Empty(await context.Database.GetPendingMigrationsAsync());
        Assert.False(context.Database.HasPendingModelChanges());

        var missing = new List<string>();
        // Each mapped table is probed with a query that names all of its mapped columns.
        foreach (var table in context.Model.GetRelationalModel().Tables)
        {
            var columns = table.Columns.Select(c => $"\"{c.Name}\"");
            try
            {
                // WHERE 1 = 0 returns no rows, but the statement still fails if the table or any
                // listed column is missing; the names are quoted so their case is kept.
                await context.Database.ExecuteSqlRawAsync($"SELECT {string.Join(", ", columns)} FROM \"{table.Name}\" WHERE 1 = 0");
            }
            catch (Exception ex)
            {
                // Failures are collected instead of thrown, so one run reports every broken table.
                missing.Add($"{table.Name}: {ex.Message}");
            }
        }
        Assert.Empty(missing);
    }

    /// <summary>The category hierarchy gives each subcategory its parent's path before its name.</summary>
    private static async Task AssertCategoryPathsAsync(IServiceProvider provider)
    {
        // Three levels: Home, then Utilities under it, then Water under Utilities.
        var home = Category.CreateRoot("Home", CategoryType.Expense);
        var utilities = Category.CreateChild("Utilities", home.Id, CategoryType.Expense);
        var water = Category.CreateChild("Water", utilities.Id, CategoryType.Expense);
        using (var scope = provider.CreateScope())
        {
            var categories = scope.ServiceProvider.GetRequiredService<ICategoryRepository>();
            foreach (var category in new[] { home, utilities, water })
                await categories.AddAsync(category);
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        }
        using (var scope = provider.CreateScope())
        {
            // The hierarchy is read back in a new scope, so the parents come from the hierarchy
            // query.
            var hierarchy = await scope.ServiceProvider.GetRequiredService<ICategoryRepository>().GetHierarchyAsync();
            // Each level is prefixed by its parents, joined with colons.
            Assert.Equal("Home:Utilities:Water", hierarchy.Single(c => c.Id == water.Id).GetFullPath());
        }
    }

    private static async Task AssertTransactionRoundTripAsync(IServiceProvider provider)
    {
        var date = new DateOnly(2025, 3, 14);
        TransactionId id;
        // The transaction is written in one scope and read in another, so the read is not served
        // from the first scope's tracked instance.
        using (var scope = provider.CreateScope())
        {
            var accounts = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
            var transactions = scope.ServiceProvider.GetRequiredService<ITransactionRepository>();
            var account = Account.CreateChecking("Checking", Money.USD(1000m), date.AddDays(-10));
            await accounts.AddAsync(account);
            var transaction = Transaction.Create(account.Id, date, Money.USD(-42.17m), "Corner Grocery", memo: "weekly shop");
            // The id is kept outside the scope so the second scope can look it up.
            id = transaction.Id;
            await transactions.AddAsync(transaction);
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        }

        using (var scope = provider.CreateScope())
        {
            var read = await scope.ServiceProvider.GetRequiredService<ITransactionRepository>().GetByIdAsync(id);
            Assert.NotNull(read);
            Assert.Equal(date, read.Date);
            Assert.Equal(Money.USD(-42.17m), read.Amount);
            Assert.Equal("Corner Grocery", read.PayeeOriginalName);
            Assert.Equal("weekly shop", read.Memo);
            // A creation time must have been filled in on creation or on save.
            Assert.NotEqual(default, read.CreatedAt);
        }
    }

    /// <summary>
    /// Holds the password in memory, where null means no password is set.
    /// </summary>
    private sealed class PasswordHolder : IDatabasePasswordProvider
    {
        public string? CurrentPassword { get; private set; }
        public bool HasPassword => CurrentPassword != null;
        public void SetPassword(string password) => CurrentPassword = password;
        public void ClearPassword() => CurrentPassword = null;
    }
}
