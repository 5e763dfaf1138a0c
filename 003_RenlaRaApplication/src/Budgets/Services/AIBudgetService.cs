/*
 * Turns a spending analysis summary into text prompts, sends them to the first AI provider that
 * reports itself available, and parses the reply into budget-suggestion or spending-insight DTOs.
 * Each public call follows the same path: pick a provider, build a system prompt that fixes the
 * JSON shape, build a user prompt from the analysis, call GenerateResponseAsync, then parse.
 * Parsing cuts the text between the first '{' and the last '}', deserializes it case-insensitively
 * into private JSON models, and maps the result to DTOs. When the reply cannot be read as JSON, a
 * fallback is built from the statistical figures in the analysis and the raw reply text. The
 * service keeps no state beyond its two injected dependencies.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Implementation of AI-powered budget suggestions.
/// </summary>
public class AIBudgetService : IAIBudgetService
{
    /// <summary>
    /// Supplies both the provider status list used to choose a provider and the text generation
    /// itself.
    /// </summary>
    private readonly IChatAIService _chatAIService;
    private readonly ILogger<AIBudgetService> _logger;
    
    public AIBudgetService(
        IChatAIService chatAIService,
        ILogger<AIBudgetService> logger)
    {
        _chatAIService = chatAIService;
        _logger = logger;
    }
    
    /// <summary>
    /// Check if AI service is available.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            // Provider statuses are queried again on every read, so the result follows the chat
            // service's current state rather than a cached one.
            var status = GetAvailableProvider();
            return status.HasValue;
        }
    }
    
    /// <summary>
    /// Get budget suggestions from AI based on spending analysis.
    /// </summary>
    public async Task<AIBudgetSuggestionDto> GetBudgetSuggestionsAsync(
        SpendingAnalysisSummaryDto spendingAnalysis,
        decimal? monthlyIncome = null,
        List<string>? goals = null,
        CancellationToken cancellationToken = default)
    {
        // This runs outside the try block, so an exception from GetProviderStatuses reaches the
        // caller instead of becoming a Failed result.
        var provider = GetAvailableProvider();
        if (!provider.HasValue)
        {
            _logger.LogWarning("No AI provider available for budget suggestions");
            return AIBudgetSuggestionDto.Failed("No AI provider available. Configure an AI provider in Settings.");
        }
        
        try
        {
            // Build the prompt
            var systemPrompt = BuildBudgetSystemPrompt();
            // The user prompt holds at most 15 categories, plus income and goals only when they
            // are supplied.
            var userPrompt = BuildBudgetUserPrompt(spendingAnalysis, monthlyIncome, goals);
            
            _logger.LogDebug("Requesting AI budget suggestions from {Provider}", provider.Value);
            
            var response = await _chatAIService.GenerateResponseAsync(
                provider.Value,
                systemPrompt,
                userPrompt,
                cancellationToken);
            
            // A failed response with a null ErrorMessage still gives a readable message through
            // the generic text.
            if (!response.Success)
            {
                _logger.LogWarning("AI budget suggestion failed: {Error}", response.ErrorMessage);
                return AIBudgetSuggestionDto.Failed(response.ErrorMessage ?? "AI request failed");
            }
            
            // The original analysis is passed along so that category names returned by the AI can
            // be mapped back to category ids.
            return ParseBudgetSuggestions(response.Content, spendingAnalysis);
        }
        catch (Exception ex)
        {
            // This also catches OperationCanceledException, so a cancelled request returns a
            // Failed result rather than throwing.
            _logger.LogError(ex, "Error getting AI budget suggestions");
            return AIBudgetSuggestionDto.Failed($"Error: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Get spending insights and pattern analysis from AI.
    /// </summary>
    public async Task<SpendingInsightsDto> GetSpendingInsightsAsync(
        SpendingAnalysisSummaryDto spendingAnalysis,
        CancellationToken cancellationToken = default)
    {
        var provider = GetAvailableProvider();
        if (!provider.HasValue)
        {
            return new SpendingInsightsDto { Success = false, ErrorMessage = "No AI provider available" };
        }
        
        try
        {
            // The keys in this template must match the SpendingInsightsJson properties; matching
            // ignores case, so the camelCase keys bind to the PascalCase properties.
            var systemPrompt = @"You are a financial analyst AI. Analyze spending patterns and provide insights.
Be concise and actionable. Focus on:
1. Overall spending health
2. Key patterns (seasonal, trending up/down)
3. Areas of concern
4. Quick wins for savings

Respond in JSON format:
{
    ""overallAssessment"": ""brief assessment"",
    ""patterns"": [""pattern 1"", ""pattern 2""],
    ""topCategories"": [""category 1"", ""category 2""],
    ""recommendations"": [""recommendation 1"", ""recommendation 2""],
    ""healthScore"": 75
}";

            // Unlike the budget prompt, this one sends only the top 10 categories and no ranges or
            // percentages.
            var userPrompt = BuildSpendingDataPrompt(spendingAnalysis);
            
            var response = await _chatAIService.GenerateResponseAsync(
                provider.Value,
                systemPrompt,
                userPrompt,
                cancellationToken);
            
            if (!response.Success)
            {
                // Unlike the budget path, ErrorMessage is passed through as is here and may be
                // null.
                return new SpendingInsightsDto { Success = false, ErrorMessage = response.ErrorMessage };
            }
            
            return ParseSpendingInsights(response.Content);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting spending insights");
            // Cancellation lands here too and becomes an unsuccessful DTO.
            return new SpendingInsightsDto { Success = false, ErrorMessage = ex.Message };
        }
    }
    
    private AIProvider? GetAvailableProvider()
    {
        var statuses = _chatAIService.GetProviderStatuses();
        // The first status with IsAvailable set wins, in the order the chat service returns them;
        // when none is available the method returns null.
        var available = statuses.FirstOrDefault(s => s.IsAvailable);
        return available?.Provider;
    }
    
    private static string BuildBudgetSystemPrompt()
    {
        // The keys in this template must match AIBudgetResponseJson and AIBudgetItemJson, since
        // ParseBudgetSuggestions deserializes into those types.
        return @"You are a personal finance AI assistant specializing in budget optimization.
Your task is to analyze spending data and provide smart budget recommendations.

Guidelines:
1. Categorize spending into priorities: Essential (rent, utilities, groceries), Important (insurance, debt), Discretionary (dining, entertainment)
2. Apply the 50/30/20 rule as a baseline but adjust based on actual patterns
3. Identify high-spending areas that could be reduced
4. Suggest realistic targets (don't suggest cutting a $500 grocery budget to $100)
5. Consider that some categories vary seasonally

Respond in JSON format:
{
    ""summary"": ""Brief overall recommendation"",
    ""suggestedSavingsTarget"": 500,
    ""items"": [
        {
            ""categoryName"": ""Category Name"",
            ""currentAverage"": 300,
            ""suggestedAmount"": 275,
            ""adjustmentReason"": ""Slightly above average for similar households"",
            ""priorityLevel"": 2,
            ""potentialSavings"": 25,
            ""isHighSpendingAlert"": false
        }
    ],
    ""savingsOpportunities"": [
        {
            ""area"": ""Dining Out"",
            ""currentSpending"": 400,
            ""potentialSavings"": 150,
            ""recommendation"": ""Consider meal prepping to reduce dining expenses"",
            ""difficulty"": ""Moderate""
        }
    ]
}";
    }
    
    private static string BuildBudgetUserPrompt(
        SpendingAnalysisSummaryDto analysis, 
        decimal? monthlyIncome,
        List<string>? goals)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("Please analyze this spending data and suggest an optimized budget:");
        sb.AppendLine();
        sb.AppendLine($"Analysis Period: {analysis.MonthsCovered} months");
        sb.AppendLine($"Total Spending: ${analysis.TotalSpending:N2}");
        sb.AppendLine($"Monthly Average: ${analysis.AverageMonthlyTotal:N2}");
        
        if (monthlyIncome.HasValue)
        {
            sb.AppendLine($"Monthly Income: ${monthlyIncome.Value:N2}");
            // Example: income 4000 and monthly average 3000 give ((4000 - 3000) / 4000) * 100 =
            // 25.0%. Spending above income gives a negative rate, and zero or negative income
            // reports 0 to avoid dividing by zero.
            var savingsRate = monthlyIncome.Value > 0 
                ? ((monthlyIncome.Value - analysis.AverageMonthlyTotal) / monthlyIncome.Value) * 100 
                : 0;
            sb.AppendLine($"Current Savings Rate: {savingsRate:N1}%");
        }
        
        sb.AppendLine();
        sb.AppendLine("Spending by Category:");
        
        // Categories are ordered by monthly average, largest first, so the 15 biggest are the ones
        // the AI sees.
        foreach (var cat in analysis.Categories.OrderByDescending(c => c.MonthlyAverage).Take(15))
        {
            // Example: a 600 category against a 3000 monthly total prints 20.0%. A zero total
            // prints 0 for every category.
            var percentage = analysis.AverageMonthlyTotal > 0
                ? (cat.MonthlyAverage / analysis.AverageMonthlyTotal) * 100
                : 0;
            sb.AppendLine($"  - {cat.CategoryName}: ${cat.MonthlyAverage:N2}/month ({percentage:N1}% of total)");
            // The lowest and highest single-month amounts show the AI how much a category varies.
            sb.AppendLine($"    Range: ${cat.LowestMonth:N2} - ${cat.HighestMonth:N2}");
        }
        
        // A null or empty goals list leaves out the whole goals section.
        if (goals != null && goals.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("User's Financial Goals:");
            foreach (var goal in goals)
            {
                sb.AppendLine($"  - {goal}");
            }
        }
        
        return sb.ToString();
    }
    
    private static string BuildSpendingDataPrompt(SpendingAnalysisSummaryDto analysis)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"Analyze this spending data:");
        sb.AppendLine($"Period: {analysis.MonthsCovered} months");
        sb.AppendLine($"Total: ${analysis.TotalSpending:N2}");
        sb.AppendLine($"Monthly Average: ${analysis.AverageMonthlyTotal:N2}");
        sb.AppendLine();
        sb.AppendLine("Categories:");
        
        foreach (var cat in analysis.Categories.OrderByDescending(c => c.MonthlyAverage).Take(10))
        {
            sb.AppendLine($"  {cat.CategoryName}: ${cat.MonthlyAverage:N2}/month");
        }
        
        return sb.ToString();
    }
    
    private AIBudgetSuggestionDto ParseBudgetSuggestions(
        string aiResponse, 
        SpendingAnalysisSummaryDto originalAnalysis)
    {
        try
        {
            // Try to extract JSON from the response
            var jsonStart = aiResponse.IndexOf('{');
            // Taking the first '{' and the last '}' strips any prose or code fences around the
            // JSON. If the text holds more than one object or stray braces, the cut may not be
            // valid JSON, and the resulting JsonException leads to the fallback.
            var jsonEnd = aiResponse.LastIndexOf('}');
            
            if (jsonStart >= 0 && jsonEnd > jsonStart)
            {
                var json = aiResponse.Substring(jsonStart, jsonEnd - jsonStart + 1);
                // Keys that are missing leave numeric properties at 0 and list properties null,
                // which the code below replaces with defaults.
                var parsed = JsonSerializer.Deserialize<AIBudgetResponseJson>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                
                if (parsed != null)
                {
                    var suggestions = new List<AIBudgetItemSuggestionDto>();
                    
                    // Match AI suggestions with original categories
                    foreach (var item in parsed.Items ?? new List<AIBudgetItemJson>())
                    {
                        // Names are matched ignoring case. A name that matches no category gets
                        // Guid.Empty, and its StatisticalSuggestion falls back to the AI's own
                        // suggested amount.
                        var originalCategory = originalAnalysis.Categories
                            .FirstOrDefault(c => c.CategoryName.Equals(item.CategoryName, StringComparison.OrdinalIgnoreCase));
                        
                        suggestions.Add(new AIBudgetItemSuggestionDto
                        {
                            CategoryId = originalCategory?.CategoryId ?? Guid.Empty,
                            CategoryName = item.CategoryName,
                            CurrentAverage = item.CurrentAverage,
                            SuggestedAmount = item.SuggestedAmount,
                            StatisticalSuggestion = originalCategory?.SuggestedBudget ?? item.SuggestedAmount,
                            AdjustmentReason = item.AdjustmentReason,
                            PriorityLevel = item.PriorityLevel,
                            PotentialSavings = item.PotentialSavings,
                            IsHighSpendingAlert = item.IsHighSpendingAlert
                        });
                    }
                    
                    // Add any categories not mentioned by AI
                    foreach (var cat in originalAnalysis.Categories)
                    {
                        // Example: the AI returns Groceries and Pets, and the analysis has
                        // Groceries and Rent. Groceries matches by id, Pets stays with Guid.Empty,
                        // and Rent is appended here with its statistical budget and priority 2.
                        if (!suggestions.Any(s => s.CategoryId == cat.CategoryId))
                        {
                            suggestions.Add(new AIBudgetItemSuggestionDto
                            {
                                CategoryId = cat.CategoryId,
                                CategoryName = cat.CategoryName,
                                CurrentAverage = cat.MonthlyAverage,
                                SuggestedAmount = cat.SuggestedBudget,
                                StatisticalSuggestion = cat.SuggestedBudget,
                                PriorityLevel = 2
                            });
                        }
                    }
                    
                    // A missing savingsOpportunities array gives an empty list, and a missing
                    // difficulty becomes "Moderate".
                    var opportunities = (parsed.SavingsOpportunities ?? new List<SavingsOpportunityJson>())
                        .Select(o => new SavingsOpportunityDto
                        {
                            Area = o.Area,
                            CurrentSpending = o.CurrentSpending,
                            PotentialSavings = o.PotentialSavings,
                            Recommendation = o.Recommendation,
                            Difficulty = o.Difficulty ?? "Moderate"
                        })
                        .ToList();
                    
                    // A missing suggestedSavingsTarget reaches the DTO as 0.
                    return AIBudgetSuggestionDto.Successful(
                        suggestions,
                        parsed.Summary ?? "AI budget recommendations generated.",
                        parsed.SuggestedSavingsTarget,
                        opportunities);
                }
            }
            
            // If JSON parsing fails, return a fallback based on statistical suggestions
            _logger.LogWarning("Could not parse AI response as JSON, using fallback");
            // This is reached when the reply has no '{' followed later by a '}', for example a
            // plain-prose answer.
            return CreateFallbackSuggestions(originalAnalysis, aiResponse);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Failed to parse AI budget response JSON");
            // Only JSON errors are handled here; any other exception goes up to the catch in
            // GetBudgetSuggestionsAsync.
            return CreateFallbackSuggestions(originalAnalysis, aiResponse);
        }
    }
    
    private static AIBudgetSuggestionDto CreateFallbackSuggestions(
        SpendingAnalysisSummaryDto analysis,
        string aiSummary)
    {
        // Every analysed category is kept, with the statistical budget as its suggestion and a
        // priority inferred from keywords in its name.
        var suggestions = analysis.Categories.Select(c => new AIBudgetItemSuggestionDto
        {
            CategoryId = c.CategoryId,
            CategoryName = c.CategoryName,
            CurrentAverage = c.MonthlyAverage,
            SuggestedAmount = c.SuggestedBudget,
            StatisticalSuggestion = c.SuggestedBudget,
            PriorityLevel = InferPriority(c.CategoryName)
        }).ToList();
        
        // The raw reply becomes the summary, cut to 500 characters plus "...". The savings target
        // is 10% of the monthly average, for example 3000 gives 300, and no savings opportunities
        // are returned.
        return AIBudgetSuggestionDto.Successful(
            suggestions,
            aiSummary.Length > 500 ? aiSummary[..500] + "..." : aiSummary,
            analysis.AverageMonthlyTotal * 0.1m,
            null);
    }
    
    private static int InferPriority(string categoryName)
    {
        // Matching is by substring, and the essential list is checked first. So "Health Insurance"
        // gives 1, and "Medical Travel" also gives 1 even though it contains "travel".
        var lower = categoryName.ToLowerInvariant();
        if (lower.Contains("rent") || lower.Contains("mortgage") || lower.Contains("utilities") ||
            lower.Contains("groceries") || lower.Contains("insurance") || lower.Contains("medical") ||
            lower.Contains("health") || lower.Contains("childcare"))
            return 1; // Essential
        
        if (lower.Contains("dining") || lower.Contains("restaurant") || lower.Contains("entertainment") ||
            lower.Contains("shopping") || lower.Contains("subscription") || lower.Contains("travel") ||
            lower.Contains("hobby") || lower.Contains("clothing"))
            return 3; // Discretionary
        
        // Any name that matches neither list, including an empty one, falls here.
        return 2; // Important
    }
    
    private SpendingInsightsDto ParseSpendingInsights(string aiResponse)
    {
        try
        {
            // The same first-'{' to last-'}' cut is used as in ParseBudgetSuggestions.
            var jsonStart = aiResponse.IndexOf('{');
            var jsonEnd = aiResponse.LastIndexOf('}');
            
            if (jsonStart >= 0 && jsonEnd > jsonStart)
            {
                var json = aiResponse.Substring(jsonStart, jsonEnd - jsonStart + 1);
                var parsed = JsonSerializer.Deserialize<SpendingInsightsJson>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                
                if (parsed != null)
                {
                    // Missing lists become empty, and a missing assessment gets default text. The
                    // score is clamped, so 120 becomes 100, -5 becomes 0, and a missing score
                    // stays 0.
                    return new SpendingInsightsDto
                    {
                        Success = true,
                        OverallAssessment = parsed.OverallAssessment ?? "Analysis complete.",
                        Patterns = parsed.Patterns ?? new List<string>(),
                        TopCategories = parsed.TopCategories ?? new List<string>(),
                        Recommendations = parsed.Recommendations ?? new List<string>(),
                        HealthScore = Math.Clamp(parsed.HealthScore, 0, 100)
                    };
                }
            }
            
            // Without a JSON object the result is still reported as successful, with the first 300
            // characters of the raw reply and a default score of 70. Unlike the budget fallback,
            // no "..." is added.
            return new SpendingInsightsDto
            {
                Success = true,
                OverallAssessment = aiResponse.Length > 300 ? aiResponse[..300] : aiResponse,
                HealthScore = 70
            };
        }
        catch
        {
            // Any deserialization error, such as a healthScore given as 75.5 or as a string that
            // cannot bind to the int property, ends here with the same text-based result.
            return new SpendingInsightsDto
            {
                Success = true,
                OverallAssessment = aiResponse.Length > 300 ? aiResponse[..300] : aiResponse,
                HealthScore = 70
            };
        }
    }
    
    #region JSON Models
    
    /// <summary>
    /// This mirrors the JSON template in BuildBudgetSystemPrompt; renaming a property here without
    /// changing the prompt stops that key from binding.
    /// </summary>
    private class AIBudgetResponseJson
    {
        public string? Summary { get; set; }
        /// <summary>
        /// Because this decimal is not nullable, a missing key reads as 0 rather than null.
        /// </summary>
        public decimal SuggestedSavingsTarget { get; set; }
        public List<AIBudgetItemJson>? Items { get; set; }
        public List<SavingsOpportunityJson>? SavingsOpportunities { get; set; }
    }
    
    private class AIBudgetItemJson
    {
        public string CategoryName { get; set; } = "";
        /// <summary>
        /// When the AI leaves out priorityLevel, the middle priority 2 is kept, the same value used
        /// for categories the AI did not mention.
        /// </summary>
        public int PriorityLevel { get; set; } = 2;
        public decimal CurrentAverage { get; set; }
        public decimal SuggestedAmount { get; set; }
        public string? AdjustmentReason { get; set; }
        public decimal PotentialSavings { get; set; }
        public bool IsHighSpendingAlert { get; set; }
    }
    
    private class SavingsOpportunityJson
    {
        /// <summary>
        /// These defaults keep Area and Recommendation non-null when the AI leaves them out.
        /// </summary>
        public string Area { get; set; } = "";
        public decimal CurrentSpending { get; set; }
        public decimal PotentialSavings { get; set; }
        public string Recommendation { get; set; } = "";
        public string? Difficulty { get; set; }
    }
    
    private class SpendingInsightsJson
    {
        public string? OverallAssessment { get; set; }
        public List<string>? Patterns { get; set; }
        public List<string>? TopCategories { get; set; }
        public List<string>? Recommendations { get; set; }
        /// <summary>
        /// An int here means a fractional score in the reply makes deserialization throw, which
        /// leads to the text fallback in ParseSpendingInsights.
        /// </summary>
        public int HealthScore { get; set; }
    }
    
    #endregion
}
