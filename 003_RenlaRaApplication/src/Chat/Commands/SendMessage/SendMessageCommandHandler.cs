/*
 * Handles one chat turn: it loads the session with its history, appends the user's message,
 * produces an assistant reply, and saves both before returning the reply as a DTO. Sessions in
 * General mode go straight to the chat model with a generic prompt. Other sessions first run
 * intent detection and branch to one of four paths: a documentation lookup, batch category
 * suggestions for uncategorized transactions, a natural-language-to-SQL pipeline, or a plain
 * conversation using the finance prompt. The SQL path stores a QueryContext per session in a
 * static dictionary, which later follow-up messages read to add detail to their wording.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Services.NaturalLanguageQuery;
using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.GetUncategorizedTransactions;
using RenlaRa.Domain.Chat;
using ChatMessage = RenlaRa.Domain.Chat.ChatMessage;

namespace RenlaRa.Application.Chat.Commands.SendMessage;

public class SendMessageCommandHandler : IRequestHandler<SendMessageCommand, ChatMessageDto>
{
    private readonly IChatSessionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IChatAIService _chatAIService;
    private readonly IQueryIntentDetector _intentDetector;
    private readonly IDatabaseSchemaProvider _schemaProvider;
    private readonly INaturalLanguageSqlGenerator _sqlGenerator;
    private readonly ISqlQueryValidator _sqlValidator;
    private readonly INaturalLanguageQueryExecutor _queryExecutor;
    private readonly IQueryResultFormatter _resultFormatter;
    private readonly IInsightGenerator _insightGenerator;
    private readonly IAICategorizationService _categorizationService;
    private readonly IHelpKnowledgeService _helpKnowledgeService;
    private readonly IMediator _mediator;
    private readonly ILogger<SendMessageCommandHandler> _logger;

    // Session context storage - in-memory cache for quick access during session
    private static readonly ConcurrentDictionary<Guid, QueryContext> SessionContexts = new();

    /// <summary>
    /// Finance-focused system prompt, sent only by the conversation fallback in assistant mode; the
    /// help, categorization and data-query branches never pass it.
    /// </summary>
    private const string SystemPrompt = """
        You are an expert AI assistant for RenlaRa, a personal and small business finance application designed for freelancers, contractors, and small business owners.

        ## Your Expertise
        - Personal finance management and budgeting
        - Small business bookkeeping (not full double-entry accounting)
        - Freelancer tax preparation (Schedule C focus)
        - Invoice creation and accounts receivable
        - Bill tracking and payment reminders
        - Transaction categorization for tax purposes
        - Cash flow analysis and spending insights

        ## Your Capabilities
        - Query the user's financial data (transactions, accounts, categories, budgets, invoices, bills)
        - Provide spending insights and comparisons
        - Help categorize uncategorized transactions
        - Answer questions about accounting basics in simple terms
        - Give tax-related guidance (not tax advice - recommend a professional for complex situations)

        ## Response Style
        - Be concise and actionable
        - Use dollar amounts and percentages when relevant
        - Use GitHub-flavored Markdown. Use tables only when comparing 2+ items across 2+ attributes.
          Prefer 2-4 columns; keep cell contents short (numbers, short labels). Use short bullet lists for simple enumerations.
        - Highlight important numbers (totals, balances) in bold
        - For spending analysis, always compare to previous periods when possible
        - Use friendly, non-technical language (avoid accounting jargon unless asked)

        ## Context
        - Amounts are negative for expenses, positive for income
        - The user may be a freelancer, sole proprietor, or small business owner
        - Focus on practical financial management, not complex accounting theory
        """;

    /// <summary>
    /// Generic prompt sent for every message in sessions whose mode is General, where no intent
    /// detection, documentation lookup or data access takes place.
    /// </summary>
    private const string GeneralSystemPrompt = """
        You are a helpful AI assistant. Respond clearly and concisely.

        ## Response Style
        - Use GitHub-flavored Markdown.
        - Use fenced code blocks for code (with the correct language tag).
        - Use tables only when comparing 2+ items across 2+ attributes. Prefer 2-4 columns and keep cell contents short.
          Use short bullet lists for simple enumerations.
        - Be direct. Avoid filler and repetition.
        """;

    public SendMessageCommandHandler(
        IChatSessionRepository repository,
        IUnitOfWork unitOfWork,
        IChatAIService chatAIService,
        IQueryIntentDetector intentDetector,
        IDatabaseSchemaProvider schemaProvider,
        INaturalLanguageSqlGenerator sqlGenerator,
        ISqlQueryValidator sqlValidator,
        INaturalLanguageQueryExecutor queryExecutor,
        IQueryResultFormatter resultFormatter,
        IInsightGenerator insightGenerator,
        IAICategorizationService categorizationService,
        IHelpKnowledgeService helpKnowledgeService,
        IMediator mediator,
        ILogger<SendMessageCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _chatAIService = chatAIService;
        _intentDetector = intentDetector;
        _schemaProvider = schemaProvider;
        _sqlGenerator = sqlGenerator;
        _sqlValidator = sqlValidator;
        _queryExecutor = queryExecutor;
        _resultFormatter = resultFormatter;
        _insightGenerator = insightGenerator;
        _categorizationService = categorizationService;
        _helpKnowledgeService = helpKnowledgeService;
        _mediator = mediator;
        _logger = logger;
    }

    /// <summary>
    /// The user message is added to the session before any branch runs, so BuildConversationHistory
    /// already includes the new question in the history it sends. An unknown session id throws
    /// InvalidOperationException before anything is written.
    /// </summary>
    public async Task<ChatMessageDto> Handle(
        SendMessageCommand command,
        CancellationToken cancellationToken)
    {
        // Times the whole turn, including persistence, for the final log line;
        // HandleDataQueryAsync keeps its own separate stopwatch.
        var stopwatch = Stopwatch.StartNew();
        _logger.LogInformation("[AIAssistant] Received message: \"{Message}\"", command.Content);

        var sessionId = new ChatSessionId(command.SessionId);

        // Load session with messages for context
        var session = await _repository.GetByIdWithMessagesAsync(sessionId, cancellationToken)
            ?? throw new InvalidOperationException($"Chat session {command.SessionId} not found.");

        // Add user message
        session.AddUserMessage(command.Content);

        // If this is the first user message, generate title
        if (session.Messages.Count(m => m.Role == MessageRole.User) == 1)
        {
            // The count is taken after the new message is added, so it equals 1 only on the first
            // turn; a session with two earlier user messages counts 3 and keeps its title.
            session.GenerateTitleFromFirstMessage();
        }

        // Generate AI response based on session mode
        string responseContent;
        // Stays null for help, categorization and data-query replies, because only direct
        // chat-model calls below report a token count.
        int? tokenCount = null;

        // General mode skips intent detection entirely, so no SQL or categorization work ever runs
        // for such sessions.
        if (session.Mode == ChatMode.General)
        {
            _logger.LogInformation("[AIAssistant] Processing as GENERAL AI using provider: {Provider}", session.Provider);

            // Build conversation history for context
            var conversationHistory = BuildConversationHistory(session);

            // Uses the session's own provider and the full flattened history, which includes the
            // message just added.
            var aiResponse = await _chatAIService.GenerateResponseAsync(
                session.Provider,
                GeneralSystemPrompt,
                conversationHistory,
                cancellationToken);

            responseContent = aiResponse.Content;
            tokenCount = aiResponse.TokenCount;
        }
        else
        {
            // AI Assistant mode: Detect intent and handle accordingly
            var intentStart = stopwatch.ElapsedMilliseconds;
            // Intent is detected from the raw message text alone; earlier turns are not passed to
            // the detector.
            var queryIntent = await _intentDetector.DetectIntentAsync(command.Content, cancellationToken);
            _logger.LogInformation(
                "[AIAssistant] Intent detection completed in {ElapsedMs}ms - IsDataQuery: {IsDataQuery}, IsCategorizationRequest: {IsCategorization}, IsHelpQuery: {IsHelpQuery}, IsFollowUp: {IsFollowUp}",
                stopwatch.ElapsedMilliseconds - intentStart,
                queryIntent.IsDataQuery,
                queryIntent.IsCategorizationRequest,
                queryIntent.IsHelpQuery,
                queryIntent.IsFollowUp);

            // Get previous context for follow-up queries
            var previousContext = queryIntent.IsFollowUp ? SessionContexts.GetValueOrDefault(command.SessionId) : null;

            // The flags are checked in a fixed order: help, then categorization, then data query.
            // A message flagged both IsHelpQuery and IsDataQuery is therefore answered from the
            // documentation. previousContext is looked up only when IsFollowUp is set, and only
            // the data branch uses it.
            if (queryIntent.IsHelpQuery)
            {
                _logger.LogInformation("[AIAssistant] Processing as HELP QUERY");
                responseContent = await HandleHelpQueryAsync(
                    command.Content,
                    session.Provider,
                    session,
                    cancellationToken);
            }
            else if (queryIntent.IsCategorizationRequest)
            {
                _logger.LogInformation("[AIAssistant] Processing as CATEGORIZATION REQUEST");
                // This branch ignores session history and previous query context and works only
                // from the transactions fetched inside the handler.
                responseContent = await HandleCategorizationRequestAsync(
                    command.Content,
                    session.Provider,
                    cancellationToken);
            }
            else if (queryIntent.IsDataQuery)
            {
                _logger.LogInformation("[AIAssistant] Processing as DATA QUERY using provider: {Provider}", session.Provider);

                // The raw Guid is passed so the data handler can store the new QueryContext under
                // the same key that the follow-up lookup reads.
                responseContent = await HandleDataQueryAsync(
                    command.Content,
                    command.SessionId,
                    session.Provider,
                    previousContext,
                    cancellationToken);
            }
            else
            {
                _logger.LogInformation("[AIAssistant] Processing as CONVERSATION using provider: {Provider}", session.Provider);

                // Build conversation history for context
                var conversationHistory = BuildConversationHistory(session);

                // The fallback when no specialised intent matched: the finance prompt plus the
                // whole conversation, answered directly by the chat model.
                var aiResponse = await _chatAIService.GenerateResponseAsync(
                    session.Provider,
                    SystemPrompt,
                    conversationHistory,
                    cancellationToken);

                responseContent = aiResponse.Content;
                tokenCount = aiResponse.TokenCount;
                _logger.LogDebug("[AIAssistant] Conversation response received, tokens: {TokenCount}", tokenCount);
            }
        }

        // The help, data and categorization handlers catch their own exceptions and return text,
        // so their failures still become a stored assistant message. An exception from a direct
        // chat-model call skips this point, and nothing is saved for the turn.
        var assistantMessage = session.AddAssistantMessage(responseContent, tokenCount);

        // UpdateAsync passes the modified session back to the repository; SaveChangesAsync then
        // commits the user message, the reply and any new title in a single call.
        await _repository.UpdateAsync(session, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        stopwatch.Stop();
        _logger.LogInformation("[AIAssistant] Total processing time: {ElapsedMs}ms", stopwatch.ElapsedMilliseconds);

        // The DTO is built from the entity returned by AddAssistantMessage, so Id, OrderIndex and
        // CreatedAt are the values the session assigned.
        return new ChatMessageDto
        {
            Id = assistantMessage.Id.Value,
            Role = assistantMessage.Role,
            Content = assistantMessage.Content,
            TokenCount = assistantMessage.TokenCount,
            OrderIndex = assistantMessage.OrderIndex,
            CreatedAt = assistantMessage.CreatedAt
        };
    }

    /// <summary>
    /// Answers from documentation. It takes up to five matching chunks, places them in a system
    /// prompt that limits the model to that text, and sends the full conversation history. It
    /// returns fixed guidance text when the knowledge base is not ready, when no chunk matches, or
    /// when any step throws.
    /// </summary>
    private async Task<string> HandleHelpQueryAsync(
        string userMessage,
        AIProvider provider,
        ChatSession session,
        CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("[AIAssistant] Handling help query: {Message}", userMessage);

            if (!_helpKnowledgeService.IsReady)
            {
                _logger.LogWarning("[AIAssistant] Help knowledge base not loaded");
                // The fixed text is returned as an ordinary reply and is saved as the assistant
                // message like any model answer.
                return "The help knowledge base is not available right now. Try browsing the User Guide panel (click the book icon in the sidebar) for help.";
            }

            // The 5 caps how many chunks go into the prompt, which keeps its size bounded whatever
            // the documentation returns.
            var relevantChunks = await _helpKnowledgeService.FindRelevantChunksAsync(userMessage, 5);

            if (relevantChunks.Count == 0)
            {
                return "I couldn't find specific documentation for that question. Try browsing the User Guide panel (click the book icon in the sidebar) for related topics, or rephrase your question.";
            }

            // Build context from chunks
            var context = new StringBuilder();
            context.AppendLine("--- Documentation Context ---");
            foreach (var chunk in relevantChunks)
            {
                // Each chunk is labelled with its guide title and section so the model can produce
                // the "See: [Guide Name]" citation the prompt requires.
                context.AppendLine($"[Guide: {chunk.GuideTitle} > {chunk.SectionHeader}]");
                context.AppendLine(chunk.Content);
                context.AppendLine();
            }
            context.AppendLine("--- End Documentation ---");

            // The StringBuilder is interpolated directly, so its whole text, from the opening to
            // the closing marker, ends up at the bottom of the prompt.
            var helpSystemPrompt = $"""
                You are the RenlaRa Help Assistant. Answer the user's question
                using ONLY the documentation provided below. Be concise and practical.
                Give step-by-step instructions when appropriate.

                If the answer is not in the provided documentation, say:
                "I don't have specific documentation for that. Try browsing the
                User Guide panel for related topics."

                Always cite which guide the information comes from at the end using:
                "See: [Guide Name]"

                Do not make up features or capabilities not described in the docs.

                {context}
                """;

            // The user's question is not repeated in the prompt; the model sees it as the last
            // "User:" line of this history.
            var conversationHistory = BuildConversationHistory(session);

            var aiResponse = await _chatAIService.GenerateResponseAsync(
                provider,
                helpSystemPrompt,
                conversationHistory,
                cancellationToken);

            return aiResponse.Content;
        }
        catch (Exception ex)
        {
            // Any failure, including one from the chat model, is logged and turned into a fallback
            // string, so Handle still saves the turn.
            _logger.LogError(ex, "[AIAssistant] Error handling help query: {Query}", userMessage);
            return "I encountered an error while searching the help documentation. Try browsing the User Guide panel (click the book icon in the sidebar) instead.";
        }
    }

    /// <summary>
    /// Runs the pipeline generate, validate, execute, format, then insight. It returns early with a
    /// user-facing message if generation fails or validation rejects the SQL, and in those cases
    /// the stored context is left unchanged. A failed execution does not return early: the
    /// unsuccessful result is still stored as context, formatted and passed to the insight
    /// generator.
    /// </summary>
    private async Task<string> HandleDataQueryAsync(
        string userQuery,
        Guid sessionId,
        AIProvider provider,
        QueryContext? previousContext,
        CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var enhancedQuery = userQuery;

            // Enhance query with context if this is a follow-up
            if (previousContext is not null && !previousContext.IsStale)
            {
                // The query is rewritten only when a context exists and IsStale is false;
                // otherwise the SQL generator receives the user's exact words.
                enhancedQuery = EnhanceWithContext(userQuery, previousContext);
                _logger.LogDebug("[AIAssistant] Enhanced follow-up query: {Enhanced}", enhancedQuery);
            }

            // The schema text is fetched on every call and passed with the query so the generator
            // knows the available tables and columns.
            var schema = _schemaProvider.GetSimplifiedSchema();
            _logger.LogDebug("[AIAssistant] Schema provided to LLM ({Length} chars)", schema.Length);

            _logger.LogInformation("[AIAssistant] Generating SQL for query: \"{UserQuery}\"", enhancedQuery);

            // Generate SQL using the selected provider
            var sqlGenerationStart = stopwatch.ElapsedMilliseconds;
            // Only generation uses enhancedQuery; the stored context, the formatter and the
            // insight generator all receive the original userQuery.
            var sqlResult = await _sqlGenerator.GenerateSqlAsync(enhancedQuery, schema, provider, cancellationToken);
            _logger.LogInformation(
                "[AIAssistant] SQL generation completed in {ElapsedMs}ms - Success: {Success}",
                stopwatch.ElapsedMilliseconds - sqlGenerationStart,
                sqlResult.Success);

            if (!sqlResult.Success)
            {
                _logger.LogWarning("[AIAssistant] SQL generation failed: {Error}", sqlResult.ErrorMessage);
                // The generator's own error text is appended to the reply, so whatever it reports
                // reaches the user.
                return "I had trouble understanding that query. " + sqlResult.ErrorMessage;
            }

            _logger.LogInformation("[AIAssistant] Generated SQL:\n{Sql}", sqlResult.Sql);

            // Validate the SQL
            var validation = _sqlValidator.Validate(sqlResult.Sql!);
            // After this check, only validation.SanitizedSql is executed and stored, never
            // sqlResult.Sql, so any rewriting by the validator decides what actually runs.
            if (!validation.IsValid)
            {
                _logger.LogWarning("[AIAssistant] SQL validation FAILED: {Error}\nOriginal SQL: {Sql}", validation.Error, sqlResult.Sql);
                return $"I couldn't safely execute that query: {validation.Error}";
            }

            _logger.LogDebug("[AIAssistant] SQL validation passed. Sanitized SQL:\n{Sql}", validation.SanitizedSql);

            // Execute the validated SQL
            var executionStart = stopwatch.ElapsedMilliseconds;
            // The executor receives the sanitized text; its result carries Success, RowCount and
            // ColumnNames, which feed the logs and the stored context.
            var result = await _queryExecutor.ExecuteAsync(validation.SanitizedSql!, cancellationToken);
            _logger.LogInformation(
                "[AIAssistant] Query execution completed in {ElapsedMs}ms - Success: {Success}, Rows: {RowCount}",
                stopwatch.ElapsedMilliseconds - executionStart,
                result.Success,
                result.RowCount);

            if (!result.Success)
            {
                // A failure is only logged here; the failed result still flows into the context,
                // the formatter and the insight call below.
                _logger.LogWarning("[AIAssistant] Query execution failed: {Error}\nSQL: {Sql}", result.ErrorMessage, validation.SanitizedSql);
            }

            // Store context for future follow-ups
            SessionContexts[sessionId] = new QueryContext
            {
                LastQuery = userQuery,
                LastSql = validation.SanitizedSql,
                LastColumns = result.ColumnNames,
                LastRowCount = result.RowCount,
                TableQueried = ExtractTableName(validation.SanitizedSql!),
                DateRangeUsed = ExtractDateRange(validation.SanitizedSql!)
            };

            // Format results for display
            var formattedResult = _resultFormatter.Format(result, userQuery);

            // Generate insights using the selected provider
            var insight = await _insightGenerator.GenerateInsightAsync(
                userQuery, result, provider, cancellationToken);

            // Add insight if available
            if (!string.IsNullOrEmpty(insight))
            {
                // The insight is appended only when it is non-empty, after a blank line and a bold
                // label, e.g. a result table followed by "**Insight:** spending rose".
                formattedResult += "\n\n**Insight:** " + insight;
            }

            // This timing covers the whole data pipeline; the context is stored before formatting,
            // so an exception in the formatter or insight call still leaves the new context in
            // place.
            stopwatch.Stop();
            _logger.LogInformation("[AIAssistant] Data query total time: {ElapsedMs}ms", stopwatch.ElapsedMilliseconds);

            return formattedResult;
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "[AIAssistant] Error handling data query: {Query}\nElapsed: {ElapsedMs}ms", userQuery, stopwatch.ElapsedMilliseconds);
            // Exceptions from any step, including the schema provider and the executor, end here
            // with a generic rephrase suggestion.
            return "I encountered an error while trying to query your data. Please try rephrasing your question.";
        }
    }

    /// <summary>
    /// Rewrites a follow-up with the previous question; the first matching rule wins, compared
    /// case-insensitively through lower-casing. For example, with previous query "spending by
    /// category" on table Transactions, the input "what about last month" becomes "For
    /// Transactions, what about last month. Previously asked: spending by category". A month phrase
    /// with no known table falls through to the later rules.
    /// </summary>
    private static string EnhanceWithContext(string query, QueryContext context)
    {
        // Detect follow-up signals and enhance the query
        // For example: "last month" might refer to the same table but different date range

        var lowerQuery = query.ToLowerInvariant();

        // Check for common follow-up patterns
        if (lowerQuery.Contains("last month") || lowerQuery.Contains("previous month"))
        {
            // If the context mentioned a specific table, apply the same context
            if (!string.IsNullOrEmpty(context.TableQueried))
            {
                return $"For {context.TableQueried}, {query}. Previously asked: {context.LastQuery}";
            }
        }

        // If the query asks for details or a breakdown, mark it as a follow-up
        if (lowerQuery.Contains("detail") || lowerQuery.Contains("breakdown"))
        {
            // Substring matching means "details" or "breakdowns" also trigger this rule.
            return $"{query}. This is a follow-up to: {context.LastQuery}";
        }

        // Default: append context as additional context
        return $"{query}. Context from previous query: {context.LastQuery}";
    }

    /// <summary>
    /// Returns the identifier after the first FROM that is followed directly by word characters,
    /// ignoring case. For example, "SELECT SUM(Amount) FROM Transactions t JOIN Accounts a" yields
    /// "Transactions". A name beginning with a quote or bracket does not match at that FROM.
    /// </summary>
    private static string? ExtractTableName(string? sql)
    {
        if (string.IsNullOrEmpty(sql)) return null;
        var match = Regex.Match(sql, @"FROM\s+(\w+)", RegexOptions.IgnoreCase);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Maps date-modifier text found in the SQL to a label by substring checks in order. SQL
    /// containing both "start of month" and "-1 month" is labelled "this month", because the first
    /// check wins.
    /// </summary>
    private static string? ExtractDateRange(string sql)
    {
        if (string.IsNullOrEmpty(sql)) return null;

        // Detect common date filter patterns in SQL
        if (sql.Contains("start of month", StringComparison.OrdinalIgnoreCase)) return "this month";
        if (sql.Contains("start of year", StringComparison.OrdinalIgnoreCase)) return "this year";
        if (sql.Contains("-1 month", StringComparison.OrdinalIgnoreCase)) return "last month";

        // Any other date filter leaves DateRangeUsed null.
        return null;
    }

    /// <summary>
    /// Reads the request text only for logging. It always fetches uncategorized transactions
    /// through the mediator, requests batch suggestions for them, and formats the pairs; an empty
    /// list returns a fixed message without calling the AI service.
    /// </summary>
    private async Task<string> HandleCategorizationRequestAsync(
        string userQuery,
        AIProvider provider,
        CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogInformation("[AIAssistant] Processing categorization request: {Query}", userQuery);

            // Get uncategorized transactions
            var uncategorizedQuery = new GetUncategorizedTransactionsQuery(null, 1, 10);
            // The query is sent through the mediator, so any pipeline behaviours registered for
            // that query run as well.
            var uncategorizedResult = await _mediator.Send(uncategorizedQuery, cancellationToken);
            // The list is materialised so it can be counted, projected and indexed in step with
            // the suggestions list.
            var uncategorized = uncategorizedResult.Items.ToList();

            if (uncategorized.Count == 0)
            {
                return "Great news! You don't have any uncategorized transactions. All your transactions have been categorized.";
            }

            // Convert to CategorizationContextDto
            var contexts = uncategorized.Select(tx => new CategorizationContextDto
            {
                PayeeName = tx.PayeeDisplayName ?? "Unknown",
                OriginalPayeeName = tx.PayeeDisplayName,
                Amount = tx.Amount,
                Date = tx.Date,
                AccountId = tx.AccountId
            }).ToList();

            // Get AI suggestions
            var suggestions = await _categorizationService.GetBatchSuggestionsAsync(
                contexts,
                false,
                null,
                true,
                cancellationToken);

            // Format response
            return FormatCategorizationSuggestions(uncategorized, suggestions);
        }
        catch (Exception ex)
        {
            // Any failure in the fetch or in the AI call yields a message pointing to the
            // Categorization Assistant instead of throwing.
            _logger.LogError(ex, "[AIAssistant] Error handling categorization request");
            return "I encountered an error while analyzing your uncategorized transactions. Please try again or use the Categorization Assistant in the Banking Center.";
        }
    }

    /// <summary>
    /// Pairs transactions and suggestions by index, so it relies on the suggestion list keeping the
    /// input order. The loop stops at the shorter list, while the header count always reports every
    /// transaction.
    /// </summary>
    private static string FormatCategorizationSuggestions(
        IList<TransactionListItemDto> transactions,
        IReadOnlyList<CategorizationSuggestionDto> suggestions)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"I found **{transactions.Count}** uncategorized transactions. Here are my suggestions:\n");

        for (var i = 0; i < transactions.Count && i < suggestions.Count; i++)
        {
            var tx = transactions[i];
            var suggestion = suggestions[i];
            var confidence = suggestion.Confidence;

            // Thresholds: at least 0.9 shows ✓, at least 0.7 shows ?, anything lower shows ✗. For
            // example, 0.85 shows ? and prints as 85 percent under the P0 format of the current
            // culture.
            var confidenceEmoji = confidence >= 0.9m ? "✓" : confidence >= 0.7m ? "?" : "✗";

            sb.AppendLine($"{confidenceEmoji} **{tx.PayeeDisplayName ?? "Unknown"}** ({tx.Amount:C})");

            // With no category id, the line says "manual review" even if the confidence value is
            // high.
            if (suggestion.SuggestedCategoryId.HasValue)
            {
                sb.AppendLine($"   → {suggestion.SuggestedCategoryFullPath ?? suggestion.SuggestedCategoryName ?? "Unknown"} ({confidence:P0} confident)");
                if (!string.IsNullOrEmpty(suggestion.Reasoning))
                {
                    sb.AppendLine($"   _{suggestion.Reasoning}_");
                }
            }
            else
            {
                sb.AppendLine($"   → No confident match found - needs manual review");
            }
            sb.AppendLine();
        }

        // The count runs over every suggestion, including any beyond the number of transactions
        // shown.
        var highConfidenceCount = suggestions.Count(s => s.Confidence >= 0.9m);
        if (highConfidenceCount > 0)
        {
            sb.AppendLine($"**{highConfidenceCount}** suggestion(s) are high-confidence (✓). You can apply them from the Categorization Assistant in the Banking Center.");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Flattens every stored message into "Role: content" lines in OrderIndex order. The whole
    /// session is included, so the prompt grows with each turn, and any role outside the three
    /// listed is labelled "Unknown".
    /// </summary>
    private static string BuildConversationHistory(ChatSession session)
    {
        var history = new StringBuilder();

        foreach (var message in session.Messages.OrderBy(m => m.OrderIndex))
        {
            var role = message.Role switch
            {
                MessageRole.User => "User",
                MessageRole.Assistant => "Assistant",
                MessageRole.System => "System",
                _ => "Unknown"
            };

            // AppendLine adds a newline after each message; a multi-line message keeps its inner
            // line breaks, with no prefix on its continuation lines.
            history.AppendLine($"{role}: {message.Content}");
        }

        return history.ToString();
    }
}
