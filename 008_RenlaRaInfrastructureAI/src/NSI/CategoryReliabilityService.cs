/*
 * Keeps in-memory tallies of accepted and corrected category suggestions and turns them into a
 * reliability score per category name. The Record methods update the tallies atomically.
 * GetReliabilityAsync, GetRejectedCategoriesAsync and GetAllStatsAsync all read the tallies
 * through the same Reliability formula, so a category below the sample minimum is reported as
 * fully reliable everywhere.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI.NSI;

/// <summary>
/// Counts, per category, how often providers' suggestions of it were accepted or corrected.
/// Reliability is correct / (correct + incorrect); a category with fewer than
/// NSISettings.MinSamplesForRejection outcomes counts as fully reliable, and one at or past that
/// many outcomes whose reliability is below MinCategoryReliability is rejected.
/// </summary>
public class CategoryReliabilityService : ICategoryReliabilityService
{
    private readonly NSISettings _settings;
    private readonly ILogger<CategoryReliabilityService> _logger;
    /// <summary>
    /// Keys ignore case, so "Groceries" and "groceries" share one tally. The provider name is not
    /// stored, so tallies are per category only.
    /// </summary>
    private readonly ConcurrentDictionary<string, Counts> _counts = new(StringComparer.OrdinalIgnoreCase);

    public CategoryReliabilityService(IOptions<NSISettings> settings, ILogger<CategoryReliabilityService> logger)
    {
        _settings = settings.Value;
        _logger = logger;
    }

    public Task<decimal> GetReliabilityAsync(string categoryName, CancellationToken ct = default)
        => Task.FromResult(Reliability(_counts.GetValueOrDefault(categoryName)));

    public Task RecordCorrectAsync(string categoryName, string providerName, CancellationToken ct = default)
    {
        // Counts is immutable: each update builds a new record, so ConcurrentDictionary replaces
        // the whole value and concurrent calls lose no increment.
        _counts.AddOrUpdate(categoryName, _ => new Counts(1, 0), (_, c) => c with { Correct = c.Correct + 1 });
        return Task.CompletedTask;
    }

    public Task RecordIncorrectAsync(string categoryName, string providerName, CancellationToken ct = default)
    {
        var counts = _counts.AddOrUpdate(categoryName, _ => new Counts(0, 1), (_, c) => c with { Incorrect = c.Incorrect + 1 });
        _logger.LogDebug("Category '{Category}' suggested wrongly by {Provider} ({Correct} right, {Incorrect} wrong)",
            categoryName, providerName, counts.Correct, counts.Incorrect);
        return Task.CompletedTask;
    }

    public Task<IReadOnlySet<string>> GetRejectedCategoriesAsync(CancellationToken ct = default)
    {
        // Example: with MinSamplesForRejection 5 and MinCategoryReliability 0.7, a category at 3
        // right and 2 wrong scores 0.6 and is rejected. At 3 right and 1 wrong it is still under
        // five samples, scores 1.0 and is kept.
        IReadOnlySet<string> rejected = _counts
            .Where(kv => kv.Value.Total >= _settings.MinSamplesForRejection
                         && Reliability(kv.Value) < _settings.MinCategoryReliability)
            .Select(kv => kv.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return Task.FromResult(rejected);
    }

    public Task<IReadOnlyList<CategoryReliabilityStats>> GetAllStatsAsync(CancellationToken ct = default)
    {
        IReadOnlyList<CategoryReliabilityStats> stats = _counts
            .OrderBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
            .Select(kv => new CategoryReliabilityStats
            {
                CategoryName = kv.Key,
                CorrectCount = kv.Value.Correct,
                IncorrectCount = kv.Value.Incorrect,
                Reliability = Reliability(kv.Value)
            })
            .ToList();
        return Task.FromResult(stats);
    }

    /// <summary>
    /// An unknown category and one with too few outcomes both score 1.0; only at or past the
    /// minimum does the ratio apply.
    /// </summary>
    private decimal Reliability(Counts? counts)
        => counts is null || counts.Total < _settings.MinSamplesForRejection
            ? 1.0m
            : (decimal)counts.Correct / counts.Total;

    private sealed record Counts(int Correct, int Incorrect)
    {
        public int Total => Correct + Incorrect;
    }
}
