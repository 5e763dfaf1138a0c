/*
 * Turns the rows of an executed query into a short AI-written remark, or returns null when none is
 * wanted. GenerateInsightAsync first drops failed or empty results. It then asks
 * ShouldGenerateInsight whether the question and columns look financial. If so, it builds a text
 * prompt with BuildInsightPrompt, which uses FormatValue for each cell, and sends it with the
 * fixed system prompt through the chat service. Every path that yields no usable insight, errors
 * included, ends in null rather than an exception.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Generates natural language insights from query results using AI.
/// </summary>
public class InsightGenerator : IInsightGenerator
{
    private readonly IChatAIService _chatService;
    private readonly ILogger<InsightGenerator> _logger;

    /// <summary>
    /// The model is told to answer with the NO_INSIGHT token when it has nothing to add, and
    /// GenerateInsightAsync looks for that token to decide whether to return null.
    /// </summary>
    private const string InsightSystemPrompt = """
        You are a financial insights assistant. Given query results, provide a brief (1-2 sentence)
        actionable insight. Focus on: comparisons, trends, anomalies, or practical observations.
        If there's nothing notable to say, respond with just "NO_INSIGHT".
        Do NOT repeat the data - the user already sees it. Add value with analysis.
        """;

    private static readonly string[] InsightTriggerKeywords = ["spending", "spent", "budget", "category", "total",
        "sum", "average", "compare", "trend", "over", "under", "how much"];

    public InsightGenerator(IChatAIService chatService, ILogger<InsightGenerator> logger)
    {
        _chatService = chatService;
        _logger = logger;
    }

    public async Task<string?> GenerateInsightAsync(string originalQuery, QueryExecutionResult results, AIProvider provider, CancellationToken ct = default)
    {
        // Rows is checked for null here, which lets BuildInsightPrompt enumerate it without its
        // own check.
        if (!results.Success || results.Rows == null || results.RowCount == 0)
        {
            return null;
        }

        if (!ShouldGenerateInsight(originalQuery, results))
        {
            _logger.LogDebug("[InsightGenerator] Skipping insight - query doesn't warrant analysis");
            return null;
        }

        try
        {
            var prompt = BuildInsightPrompt(originalQuery, results);
            _logger.LogDebug("[InsightGenerator] Generating insight for query: {Query}", originalQuery);

            var result = await _chatService.GenerateResponseAsync(provider, InsightSystemPrompt, prompt, ct);

            if (!result.Success)
            {
                _logger.LogWarning("[InsightGenerator] Failed to generate insight: {Error}", result.ErrorMessage);
                return null;
            }

            var response = result.Content?.Trim();
            // The token is searched for anywhere in the reply, ignoring case, so a reply that only
            // mentions NO_INSIGHT in passing is also dropped.
            if (string.IsNullOrEmpty(response) || response.Contains("NO_INSIGHT", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            _logger.LogDebug("[InsightGenerator] Generated insight: {Insight}", response);
            return response;
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation through ct, is logged and turned into null.
            _logger.LogWarning(ex, "[InsightGenerator] Exception generating insight");
            return null;
        }
    }

    private static bool ShouldGenerateInsight(string query, QueryExecutionResult results)
    {
        var lowerQuery = query.ToLowerInvariant();

        if (!InsightTriggerKeywords.Any(kw => lowerQuery.Contains(kw)))
        {
            return false;
        }

        if (results.ColumnNames == null) return false;

        // Both gates must pass, and column names match by case-insensitive substring, so names
        // such as "TotalAmount" or "budgeted_sum" qualify.
        return results.ColumnNames.Any(c =>
            c.Contains("Amount", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Total", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Balance", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Spent", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Remaining", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Budgeted", StringComparison.OrdinalIgnoreCase));
    }

    private static string BuildInsightPrompt(string query, QueryExecutionResult results)
    {
        var sb = new StringBuilder();

        sb.AppendLine($"User asked: \"{query}\"");
        sb.AppendLine();
        sb.AppendLine($"Results: {results.RowCount} rows");
        sb.AppendLine($"Columns: {string.Join(", ", results.ColumnNames ?? [])}");
        sb.AppendLine();
        sb.AppendLine("Data (first 10 rows):");

        // Only ten rows go into the prompt; with a RowCount of 25, the lines below add "... and 15
        // more rows".
        foreach (var row in results.Rows.Take(10))
        {
            var values = row.Select(kvp => $"{kvp.Key}={FormatValue(kvp.Value)}");
            sb.AppendLine($"  {string.Join(", ", values)}");
        }

        if (results.RowCount > 10)
        {
            sb.AppendLine($"  ... and {results.RowCount - 10} more rows");
        }

        sb.AppendLine();
        sb.AppendLine("Provide a brief insight about these results (or 'NO_INSIGHT' if nothing notable):");

        return sb.ToString();
    }

    private static string FormatValue(object? value)
    {
        // Floating-point and decimal values use N2 in the current culture, so 1234.5 becomes
        // "1,234.50" under en-US; integers and other types fall through to ToString.
        return value switch
        {
            null => "null",
            double d => d.ToString("N2"),
            decimal d => d.ToString("N2"),
            float f => f.ToString("N2"),
            _ => value.ToString() ?? "null"
        };
    }
}
