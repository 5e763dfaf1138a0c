/*
 * Checks how GetAISuggestionQuery turns a cloud-tier provider's category name into a ledger
 * category. CloudModelServices registers the Application handlers with the real
 * AICategorizationService, ProviderChainOrchestrator and CategorizationEvaluator, and
 * CloudModelAnswers as the only IAICategorizationProvider, which answers from a table keyed by
 * payee. The tests then add categories to the in-memory repository and send queries through
 * MediatR, so what is checked is how those registered services match the name and apply the
 * confidence threshold.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries;
using RenlaRa.Application.AI.Services;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data;
using RenlaRa.Infrastructure.Data.Repositories;
using RenlaRa.Tests.Application.Business;
using Xunit;

namespace RenlaRa.Tests.Application.AI;

public class SuggestionThresholdTests
{
    [Fact]
    public async Task An_AI_category_name_maps_to_the_ledger_category_only_at_or_above_the_threshold()
    {
        var (categories, _) = InMemoryStore.Create<ICategoryRepository>();
        // Answers are keyed by the exact PayeeName each query carries; 0.93 is above and 0.85
        // below the 90% threshold named below.
        await using var provider = CloudModelServices(categories, new()
        {
            ["STARBUCKS #1234"] = ("Coffee Shop", 0.93m),
            ["BLUE BOTTLE"] = ("Coffee Shop", 0.85m)
        });
        var mediator = provider.GetRequiredService<IMediator>();

        // The category is added after the provider is built; the repository is a shared singleton,
        // so the handlers still see it.
        var cafes = Category.CreateRoot("Coffee & Cafes", CategoryType.Expense);
        await categories.AddAsync(cafes);

        // The model names "Coffee Shop"; the ledger calls it "Coffee & Cafes". Below the default
        // 90% threshold the same answer is not suggested at all.
        var sure = await mediator.Send(new GetAISuggestionQuery("STARBUCKS #1234", -5.75m, new DateOnly(2025, 3, 4)));
        var unsure = await mediator.Send(new GetAISuggestionQuery("BLUE BOTTLE", -6.20m, new DateOnly(2025, 3, 5)));

        Assert.Equal(cafes.Id.Value, sure.SuggestedCategoryId);
        Assert.Equal("Coffee & Cafes", sure.SuggestedCategoryName);
        // Only the id is checked for the unsure answer: below the threshold no category id is set,
        // even though the model gave the same name.
        Assert.Null(unsure.SuggestedCategoryId);
    }

    [Fact]
    public async Task A_rent_deposit_takes_Rental_Income_and_a_tax_payment_takes_Income_Tax()
    {
        var (categories, _) = InMemoryStore.Create<ICategoryRepository>();
        await using var provider = CloudModelServices(categories, new()
        {
            ["TENANT 4B RENT"] = ("Rental Income", 0.95m),
            ["IRS USATAXPYMT"] = ("Income Tax", 0.95m)
        });
        var mediator = provider.GetRequiredService<IMediator>();

        // Each category's type runs against a word in its name: Income for "Rental Income" and
        // Expense for "Income Tax".
        var rentalIncome = Category.CreateRoot("Rental Income", CategoryType.Income);
        var incomeTax = Category.CreateRoot("Income Tax", CategoryType.Expense);
        await categories.AddAsync(rentalIncome);
        await categories.AddAsync(incomeTax);

        // "rent" in "Rental Income" is not an expense, and "income" in "Income Tax" is not income.
        var deposit = await mediator.Send(new GetAISuggestionQuery("TENANT 4B RENT", 1500m, new DateOnly(2025, 3, 1)));
        var payment = await mediator.Send(new GetAISuggestionQuery("IRS USATAXPYMT", -800m, new DateOnly(2025, 4, 15)));

        // The deposit is positive and the payment negative, and each must still map to the
        // category with exactly the name the model gave.
        Assert.Equal(rentalIncome.Id.Value, deposit.SuggestedCategoryId);
        Assert.Equal(incomeTax.Id.Value, payment.SuggestedCategoryId);
    }

    /// <summary>
    /// The Application's AI suggestion handlers over in-memory categories, with
    /// <paramref name="answers"/> as the only provider's model answers.
    /// </summary>
    private static ServiceProvider CloudModelServices(
        ICategoryRepository categories, Dictionary<string, (string Category, decimal Confidence)> answers)
    {
        var services = new ServiceCollection().AddLogging().AddApplication();
        services.AddSingleton(categories);
        // The transaction repository gets a fresh SQLite in-memory context per scope; these tests
        // save no transactions.
        var options = new DbContextOptionsBuilder<RenlaRaDbContext>().UseSqlite("DataSource=:memory:").Options;
        services.AddScoped(_ => new RenlaRaDbContext(options));
        services.AddScoped<ITransactionRepository, TransactionRepository>();
        services.AddTransient<IAICategorizationService, AICategorizationService>();
        services.AddTransient<IProviderChainOrchestrator, ProviderChainOrchestrator>();
        services.AddTransient<ICategorizationEvaluator, CategorizationEvaluator>();
        // A factory registration, so each resolve builds a new CloudModelAnswers over the same
        // answers dictionary.
        services.AddTransient<IAICategorizationProvider>(_ => new CloudModelAnswers(answers));
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// A cloud-tier provider whose model answers with a category name (no id) and a confidence.
    /// </summary>
    private sealed class CloudModelAnswers(Dictionary<string, (string Category, decimal Confidence)> answers)
        : IAICategorizationProvider
    {
        public string Name => "Cloud model";
        public int Tier => (int)AIProviderTier.CloudLLM;
        /// <summary>
        /// Always enabled and available, with no batch support, so nothing in the provider itself
        /// skips or batches a request.
        /// </summary>
        public bool IsEnabled => true;
        public bool SupportsBatchProcessing => false;

        public Task<bool> IsAvailableAsync(CancellationToken ct = default) => Task.FromResult(true);

        public Task<CategorizationSuggestionDto> CategorizeAsync(CategorizationContextDto context, CancellationToken ct = default)
        {
            // An unknown payee makes the indexer throw KeyNotFoundException, so every query must
            // use a key from the table.
            var (category, confidence) = answers[context.PayeeName];
            // Only the name is filled, never SuggestedCategoryId, so any id in the query result
            // comes from matching that name to the ledger.
            return Task.FromResult(new CategorizationSuggestionDto
            {
                SuggestedCategoryName = category,
                Confidence = confidence,
                ProviderName = Name,
                ProviderTier = Tier
            });
        }

        /// <summary>
        /// Runs CategorizeAsync for each context and awaits them all; WhenAll keeps the input
        /// order, and progress is never reported.
        /// </summary>
        public async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
            IReadOnlyList<CategorizationContextDto> contexts,
            CancellationToken ct = default,
            IProgress<(int completed, int total, int retriesUsed)>? progress = null)
            => await Task.WhenAll(contexts.Select(c => CategorizeAsync(c, ct)));
    }
}
