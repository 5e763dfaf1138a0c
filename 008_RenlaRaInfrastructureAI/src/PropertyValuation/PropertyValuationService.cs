using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.RealEstate.DTOs;
using RenlaRa.Application.RealEstate.Services;
using RenlaRa.Infrastructure.AI.Claude;
using RenlaRa.Infrastructure.AI.Gemini;
using RenlaRa.Infrastructure.AI.OpenAI;

namespace RenlaRa.Infrastructure.AI.PropertyValuation;

/// <summary>
/// Estimates a property's market value by asking each configured cloud AI provider for one, and
/// takes the median of the answers as the consensus. Confidence follows how many providers
/// answered and how far apart they were: High for three or more within 10% of the consensus,
/// Medium for two or more within 20%, Low otherwise.
/// </summary>
public partial class PropertyValuationService : IPropertyValuationService
{
    private const string SystemPrompt = """
        You estimate residential property values in US dollars. Given an address, reply with your best
        estimate of its current market value as JSON: {"estimated_value": 350000}. Reply with the JSON only.
        """;

    private readonly IGeminiService _geminiService;
    private readonly IOpenAIService _openAIService;
    private readonly IClaudeService _claudeService;
    private readonly ILogger<PropertyValuationService> _logger;

    public PropertyValuationService(
        IGeminiService geminiService,
        IOpenAIService openAIService,
        IClaudeService claudeService,
        ILogger<PropertyValuationService> logger)
    {
        _geminiService = geminiService;
        _openAIService = openAIService;
        _claudeService = claudeService;
        _logger = logger;
    }

    public bool IsAvailable => Providers().Any();

    public async Task<ValuationResultDto?> GetValuationAsync(
        string address,
        string city,
        string state,
        string zip,
        decimal? purchasePrice = null,
        CancellationToken ct = default)
    {
        var providers = Providers().ToList();
        if (providers.Count == 0)
            return new ValuationResultDto { Success = false, ErrorMessage = "No cloud AI provider is configured." };

        var prompt = $"Address: {address}, {city}, {state} {zip}".TrimEnd(' ', ',');
        if (purchasePrice is > 0)
            prompt += $"\nPurchase price: {purchasePrice.Value.ToString("F0", CultureInfo.InvariantCulture)}";

        var answers = await Task.WhenAll(providers.Select(async p =>
        {
            try
            {
                var reply = await p.Generate(SystemPrompt, prompt, ct);
                var value = ParseValue(reply);
                return value is > 0
                    ? new ValuationSourceDto { SourceName = p.Name, EstimatedValue = value.Value, RetrievedAt = DateTime.UtcNow }
                    : null;
            }
            catch (Exception ex) when (ex is HttpRequestException or TimeoutException or InvalidOperationException)
            {
                _logger.LogWarning(ex, "{Provider} gave no valuation for {Address}", p.Name, address);
                return null;
            }
        }));

        var sources = answers.OfType<ValuationSourceDto>().ToList();
        if (sources.Count == 0)
            return new ValuationResultDto { Success = false, ErrorMessage = "No provider returned an estimate." };

        var values = sources.Select(s => s.EstimatedValue).Order().ToList();
        var consensus = values.Count % 2 == 1
            ? values[values.Count / 2]
            : (values[values.Count / 2 - 1] + values[values.Count / 2]) / 2;
        var spread = values.Max(v => Math.Abs(v - consensus)) / consensus;

        return new ValuationResultDto
        {
            Success = true,
            ConsensusValue = Math.Round(consensus, 0),
            Sources = sources,
            Confidence = sources.Count >= 3 && spread <= 0.10m ? "High"
                : sources.Count >= 2 && spread <= 0.20m ? "Medium"
                : "Low"
        };
    }

    private IEnumerable<(string Name, Func<string, string, CancellationToken, Task<string>> Generate)> Providers()
    {
        if (_geminiService.IsConfigured)
            yield return ("Google Gemini", _geminiService.GenerateAsync);
        if (_openAIService.IsConfigured)
            yield return ("OpenAI", _openAIService.GenerateAsync);
        if (_claudeService.IsConfigured)
            yield return ("Anthropic Claude", _claudeService.GenerateAsync);
    }

    /// <summary>The estimated_value in the reply, or else the first dollar amount in it.</summary>
    internal static decimal? ParseValue(string reply)
    {
        var match = EstimatedValue().Match(reply);
        if (!match.Success)
            match = DollarAmount().Match(reply);
        return match.Success && decimal.TryParse(match.Groups["v"].Value.Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;
    }

    [GeneratedRegex(@"""estimated_value""\s*:\s*""?\$?(?<v>[\d,]+(\.\d+)?)")]
    private static partial Regex EstimatedValue();

    [GeneratedRegex(@"\$\s?(?<v>\d{1,3}(,\d{3})+(\.\d+)?|\d{4,}(\.\d+)?)")]
    private static partial Regex DollarAmount();
}
