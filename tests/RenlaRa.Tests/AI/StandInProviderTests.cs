/*
 * Builds the real AI service registration from AddInfrastructureAI over an in-memory category
 * repository and in-memory configuration, then drives two cloud providers against a local HTTP
 * server started by StandInServer. One test asks the provider named "Anthropic Claude" to
 * categorize a grocery payee and checks that the answer is the ledger's own Groceries category.
 * The other renders a one-page statement PDF with QuestPDF and checks the parsed rows, start date,
 * opening balance and balance check. Build is the shared setup, and each test passes only the API
 * key and base URL of the provider it exercises.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuestPDF.Fluent;
using RenlaRa.Application;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Validation;
using RenlaRa.Domain.Categorization;
using RenlaRa.Infrastructure.AI;
using RenlaRa.Tests.Application.Business;
using RenlaRa.Tests.MarketData;
using Xunit;

namespace RenlaRa.Tests.AI;

/// <summary>
/// The AI part as the program registers it (AddInfrastructureAI), its cloud clients pointed at
/// the AI stand-in server (stubs/AIServer) on 127.0.0.1.
/// </summary>
public class StandInProviderTests
{
    [Fact]
    public async Task The_cloud_model_categorizes_a_transaction_into_the_ledger_category()
    {
        // StartAsync returns the base URL of the "AIServer" server, and each test points one
        // provider's BaseUrl setting at it.
        var url = await StandInServer.StartAsync("AIServer");
        var (categories, _) = InMemoryStore.Create<ICategoryRepository>();
        var groceries = Category.CreateRoot("Groceries", CategoryType.Expense);
        await categories.AddAsync(groceries);
        // Three expense roots exist, so the assertions check for Groceries among several
        // candidates, not merely any category.
        await categories.AddAsync(Category.CreateRoot("Utilities", CategoryType.Expense));
        await categories.AddAsync(Category.CreateRoot("Coffee Shops", CategoryType.Expense));
        await using var provider = Build(categories, ("Claude:ApiKey", "test-key"), ("Claude:BaseUrl", url));

        // Every registered IAICategorizationProvider is resolved and the one with this Name is
        // picked; Single throws if none or several carry it.
        var claude = provider.GetServices<IAICategorizationProvider>().Single(p => p.Name == "Anthropic Claude");
        Assert.True(await claude.IsAvailableAsync());
        var suggestion = await claude.CategorizeAsync(new CategorizationContextDto
        {
            PayeeName = "CORNER GROCERY MARKET",
            Amount = -45.99m,
            Date = new DateOnly(2025, 1, 5)
        });

        // The returned id must equal the in-memory Groceries category's Id, so the suggestion
        // refers to a category that exists in this ledger.
        Assert.Equal(groceries.Id.Value, suggestion.SuggestedCategoryId);
        Assert.Equal("Groceries", suggestion.SuggestedCategoryName);
        Assert.True(suggestion.Confidence >= 0.70m);
    }

    [Fact]
    public async Task A_statement_pdf_is_read_into_its_transactions_and_balances()
    {
        var url = await StandInServer.StartAsync("AIServer");
        var (categories, _) = InMemoryStore.Create<ICategoryRepository>();
        // The OpenAI base URL gets "/v1" appended to the server URL, while the Claude test uses
        // the bare URL.
        await using var provider = Build(categories, ("OpenAI:ApiKey", "test-key"), ("OpenAI:BaseUrl", url + "/v1"));
        // Each string becomes one text item in a single column on one page, and GeneratePdf
        // returns the document as bytes for the parser.
        var pdf = Document.Create(document => document.Page(page => page.Content().Column(column =>
        {
            foreach (var line in new[]
            {
                "First Test Bank - Checking Account Number: ****1234",
                "Statement Period: 01/01/2025 - 01/31/2025",
                "Beginning Balance: $1,000.00",
                "01/05/2025 Corner Grocery -45.99",
                "01/15/2025 Payroll Deposit 1,500.00",
                "01/20/2025 City Electric Company -120.00",
                "Ending Balance: $2,334.01"
            })
            {
                column.Item().Text(line);
            }
        }))).GeneratePdf();

        // The parser is resolved inside a scope that is disposed at the end of the test.
        using var scope = provider.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IStatementAIParser>()
            .ParseStatementFromPdfAsync(pdf, "statement.pdf");

        // ErrorMessage is passed as the assertion message, so a failed parse reports why it
        // failed.
        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(
            new (DateOnly?, decimal?)[] { (new(2025, 1, 5), -45.99m), (new(2025, 1, 15), 1500m), (new(2025, 1, 20), -120m) },
            result.Transactions.Select(t => (t.Date, t.Amount)).ToArray());
        Assert.Contains("Corner Grocery", result.Transactions[0].Payee, StringComparison.OrdinalIgnoreCase);
        Assert.Equal(new DateOnly(2025, 1, 1), result.StatementStartDate);
        Assert.Equal(1000m, result.BeginningBalance);
        // The printed balances agree: 1000.00 - 45.99 + 1500.00 - 120.00 = 2334.01, the ending
        // balance, so validation is expected to pass.
        Assert.True(result.BalanceValidationPassed);
    }

    private static ServiceProvider Build(ICategoryRepository categories, params (string Key, string Value)[] settings)
    {
        // The per-test settings come first, then PdfExtraction and XGBoost are switched off for
        // every build.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>(s.Key, s.Value))
                .Append(new("PdfExtraction:Enabled", "false"))
                .Append(new("XGBoost:Enabled", "false")))
            .Build();
        var services = new ServiceCollection().AddLogging().AddApplication();
        // The two prompt services of AddAICategorizationServices the AI part's providers use (its
        // Application-side providers need the Data part's repositories).
        services.AddSingleton<IPromptBuilder, PromptFactory>();
        services.AddSingleton<ICategorizationValidator, CategorizationValidator>();
        // categories is typed ICategoryRepository, so this registers that one instance as the
        // singleton for the interface.
        services.AddSingleton(categories);
        services.AddInfrastructureAI(configuration);
        return services.BuildServiceProvider();
    }
}
