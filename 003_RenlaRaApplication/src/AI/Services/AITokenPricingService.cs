namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Estimates what an AI call cost from its token counts, using the providers' published list
/// prices per million tokens as of <see cref="PricingAsOf"/>. A model is priced by the longest
/// table entry its name starts with; local models and models not in the table count as free.
/// </summary>
public static class AITokenPricingService
{
    public static DateTime PricingAsOf { get; } = new(2025, 10, 1);

    // Model name prefix → (USD per 1M input tokens, USD per 1M output tokens).
    private static readonly Dictionary<string, (decimal Input, decimal Output)> PricePerMillion =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["gpt-4o-mini"] = (0.15m, 0.60m),
            ["gpt-4o"] = (2.50m, 10.00m),
            ["gpt-4-turbo"] = (10.00m, 30.00m),
            ["gpt-4"] = (30.00m, 60.00m),
            ["gpt-3.5-turbo"] = (0.50m, 1.50m),
            ["claude-3-haiku"] = (0.25m, 1.25m),
            ["claude-3-5-haiku"] = (0.80m, 4.00m),
            ["claude-haiku-4-5"] = (1.00m, 5.00m),
            ["claude-3-5-sonnet"] = (3.00m, 15.00m),
            ["claude-3-7-sonnet"] = (3.00m, 15.00m),
            ["claude-sonnet-4"] = (3.00m, 15.00m),
            ["claude-opus-4"] = (15.00m, 75.00m),
            ["gemini-2.0-flash-lite"] = (0.075m, 0.30m),
            ["gemini-2.0-flash"] = (0.10m, 0.40m),
            ["gemini-2.5-flash-lite"] = (0.10m, 0.40m),
            ["gemini-2.5-flash"] = (0.30m, 2.50m),
            ["gemini-flash-latest"] = (0.30m, 2.50m),
            ["gemini-2.5-pro"] = (1.25m, 10.00m),
        };

    public static decimal EstimateCost(string modelName, int inputTokens, int outputTokens)
    {
        if (string.IsNullOrWhiteSpace(modelName))
            return 0m;

        var match = PricePerMillion
            .Where(e => modelName.StartsWith(e.Key, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(e => e.Key.Length)
            .Select(e => e.Value)
            .FirstOrDefault();

        return (Math.Max(inputTokens, 0) * match.Input + Math.Max(outputTokens, 0) * match.Output) / 1_000_000m;
    }

    public static string GetPricingDisclaimer() =>
        $"Costs are estimates from list prices as of {PricingAsOf:MMMM yyyy}; your provider's bill is what counts. " +
        "Local models and models without a known price are shown at $0.";
}
