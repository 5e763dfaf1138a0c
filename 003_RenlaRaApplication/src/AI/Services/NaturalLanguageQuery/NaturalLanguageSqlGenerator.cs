/*
 * Asks a chat model to write a SQLite SELECT for a user's question and pulls the SQL text out of
 * its reply. GenerateSqlAsync rejects blank questions and unavailable providers before making any
 * call. It then fills the schema and question into the prompt template, sends it with a short
 * system prompt, and passes the reply to ExtractSql. ExtractSql strips markdown fences and any
 * text before the first SELECT. Every outcome, exceptions included, comes back as a
 * SqlGenerationResult whose flag, SQL and error message describe success or failure.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Generates SQL queries from natural language using LLM
/// </summary>
public class NaturalLanguageSqlGenerator : INaturalLanguageSqlGenerator
{
    private readonly IChatAIService _chatAIService;
    private readonly ILogger<NaturalLanguageSqlGenerator> _logger;

    /// <summary>
    /// The {schema} and {query} markers are plain text filled in by string.Replace in
    /// GenerateSqlAsync, not format placeholders, so braces elsewhere in the template need no
    /// escaping.
    /// </summary>
    private const string SqlGenerationPrompt = """
        You are a SQL generator for SQLite. Generate ONLY a valid SELECT query based on the user's request.
        Do NOT include any explanation, just the raw SQL.

        IMPORTANT RULES:
        - SQLite syntax only
        - Always include LIMIT clause (default: 100, unless user specifies a count)
        - Use LIKE '%term%' for text searches (case-insensitive)
        - Date column is TEXT in YYYY-MM-DD format - use date comparisons like Date >= '2026-01-01'
        - For "this month" use: Date >= date('now', 'start of month')
        - For "last month" use: Date >= date('now', '-1 month', 'start of month') AND Date < date('now', 'start of month')
        - Amount column is negative for expenses, positive for income
        - For "expenses over $50" use: Amount < -50 (negative because expenses are negative)
        - For "income over $1000" use: Amount > 1000
        - JOIN with Categories table when category name is needed
        - JOIN with Accounts table when account name is needed
        - CategoryId IS NULL means uncategorized
        - Order by Date DESC for most queries to show recent first

        DATABASE SCHEMA:
        {schema}

        USER REQUEST: {query}

        SQL:
        """;

    public NaturalLanguageSqlGenerator(
        IChatAIService chatAIService,
        ILogger<NaturalLanguageSqlGenerator> logger)
    {
        _chatAIService = chatAIService;
        _logger = logger;
    }

    /// <summary>
    /// Generates a SQL query from natural language
    /// </summary>
    public async Task<SqlGenerationResult> GenerateSqlAsync(
        string userQuery,
        string schema,
        AIProvider provider,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(userQuery))
        {
            _logger.LogWarning("[SqlGenerator] Empty query received");
            return new SqlGenerationResult(false, null, "Empty query");
        }

        if (!_chatAIService.IsProviderAvailable(provider))
        {
            _logger.LogWarning("[SqlGenerator] Provider {Provider} is not available", provider);
            return new SqlGenerationResult(false, null, $"AI provider {provider} is not available");
        }

        try
        {
            // The schema is substituted first, so a {query} marker that appears inside the schema
            // text is also replaced by the user's question.
            var prompt = SqlGenerationPrompt
                .Replace("{schema}", schema)
                .Replace("{query}", userQuery);

            _logger.LogDebug("[SqlGenerator] Sending prompt to {Provider}:\n{Prompt}", provider, prompt);

            var result = await _chatAIService.GenerateResponseAsync(
                provider,
                "You are a SQL query generator. Output only valid SQL, no explanations.",
                prompt,
                cancellationToken);

            if (!result.Success)
            {
                _logger.LogWarning("[SqlGenerator] LLM returned error: {Error}", result.ErrorMessage);
                return new SqlGenerationResult(false, null, result.ErrorMessage ?? "Failed to generate SQL");
            }

            _logger.LogDebug("[SqlGenerator] Raw LLM response:\n{Response}", result.Content);

            // Extract SQL from response (handle cases where LLM adds extra text)
            var sql = ExtractSql(result.Content);

            // A reply made up only of fences or whitespace reduces to an empty string here and is
            // reported as a failure instead of returning empty SQL.
            if (string.IsNullOrWhiteSpace(sql))
            {
                _logger.LogWarning("[SqlGenerator] Failed to extract SQL from LLM response");
                return new SqlGenerationResult(false, null, "AI did not generate a valid SQL query");
            }

            _logger.LogInformation("[SqlGenerator] Extracted SQL: {Sql}", sql);

            return new SqlGenerationResult(true, sql, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[SqlGenerator] Exception during SQL generation");
            // The exception message is passed back to the caller inside the error text, and
            // cancellation is caught here like any other exception.
            return new SqlGenerationResult(false, null, $"Error generating SQL: {ex.Message}");
        }
    }

    /// <summary>
    /// Extracts SQL from LLM response, handling markdown code blocks and extra text
    /// </summary>
    private static string ExtractSql(string? response)
    {
        if (string.IsNullOrWhiteSpace(response))
        {
            return string.Empty;
        }

        var trimmed = response.Trim();

        // Handle markdown code blocks: ```sql ... ```
        if (trimmed.StartsWith("```sql", StringComparison.OrdinalIgnoreCase))
        {
            // The ```sql test must come before the bare ``` test, or "sql" would be left in front
            // of the query. [6..] drops exactly the six fence characters, and the case-insensitive
            // match also covers ```SQL.
            trimmed = trimmed[6..];
        }
        else if (trimmed.StartsWith("```"))
        {
            trimmed = trimmed[3..];
        }

        // A reply of "```sql\nSELECT 1\n```" has lost its opening fence by this point, drops the
        // closing one here, and becomes "SELECT 1" after the trim below.
        if (trimmed.EndsWith("```"))
        {
            trimmed = trimmed[..^3];
        }

        trimmed = trimmed.Trim();

        // If the response still doesn't start with SELECT, try to find it
        var selectIndex = trimmed.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase);
        // An index of 0 means the text already starts with SELECT, and -1 means none was found.
        // Both leave the text unchanged, so a reply with no SELECT is returned as it is.
        if (selectIndex > 0)
        {
            trimmed = trimmed[selectIndex..];
        }

        return trimmed.Trim();
    }
}
