namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Sorts a chat message by keyword scoring: a question about using the program (help), a request
/// to categorize transactions, a question about the user's own figures (data query), or plain
/// conversation. Short messages that lean on the previous answer are marked as follow-ups.
/// </summary>
public class QueryIntentDetector : IQueryIntentDetector
{
    private static readonly string[] HelpPhrases =
    [
        "how do i", "how can i", "how to ", "how would i", "where do i", "where can i", "where is the",
        "what does the", "is there a way", "can you explain how", "help me with", "how does the app",
        "user guide", "tutorial", "what is the setting", "which setting"
    ];

    private static readonly string[] CategorizationPhrases =
    [
        "categorize", "categorise", "uncategorized", "uncategorised", "categorization", "categorisation",
        "suggest categories", "suggest a category", "assign categories", "what category should"
    ];

    private static readonly string[] QuestionPhrases =
    [
        "how much", "how many", "show me", "list ", "what was", "what were", "what are my", "what is my",
        "total", "sum of", "average", "top ", "biggest", "largest", "smallest", "most ", "find ",
        "which ", "when did", "did i"
    ];

    private static readonly string[] DataTerms =
    [
        "spent", "spend", "spending", "expense", "expenses", "income", "earned", "earn", "paid", "pay ",
        "transaction", "transactions", "balance", "balances", "account", "accounts", "category",
        "categories", "payee", "payees", "merchant", "budget", "budgets", "invoice", "invoices", "bill",
        "bills", "amazon", "order", "orders", "purchase", "purchases", "deposit", "deposits", "refund",
        "this month", "last month", "this year", "last year", "week", "$"
    ];

    private static readonly (FollowUpType Type, string[] Phrases)[] FollowUpPhrases =
    [
        (FollowUpType.Compare, ["compare", "compared to", " vs ", "versus", "than last", "how about last", "what about last"]),
        (FollowUpType.Detail, ["more detail", "details", "break it down", "breakdown", "show them", "which ones", "list them"]),
        (FollowUpType.Confirm, ["is that right", "are you sure", "is that correct", "really?", "confirm"]),
        (FollowUpType.Filter, ["only ", "just the", "just for", "exclude", "without ", "what about", "how about", "and for"])
    ];

    public Task<QueryIntent> DetectIntentAsync(string userMessage, CancellationToken cancellationToken = default)
    {
        var text = (userMessage ?? string.Empty).Trim();
        var lower = " " + text.ToLowerInvariant() + " ";

        if (text.Length == 0)
            return Task.FromResult(new QueryIntent(false, null));

        var isHelp = HelpPhrases.Any(lower.Contains);
        var isCategorization = CategorizationPhrases.Any(lower.Contains);

        // A data question needs both a question shape and a financial term, or several financial
        // terms ("groceries spending last month").
        var questionScore = QuestionPhrases.Count(lower.Contains);
        var dataScore = DataTerms.Count(lower.Contains);
        var isData = !isHelp && (questionScore > 0 && dataScore > 0 || dataScore >= 2);

        var followUp = DetectFollowUp(lower, text);
        if (followUp is not null && !isHelp && !isCategorization)
            isData = true;

        return Task.FromResult(new QueryIntent(
            IsDataQuery: isData,
            QueryDescription: isData ? text : null,
            IsFollowUp: followUp is not null,
            FollowUpType: followUp,
            IsCategorizationRequest: isCategorization,
            IsHelpQuery: isHelp));
    }

    /// <summary>
    /// Follow-ups are short (eight words or fewer) or open with a connective such as "and" or
    /// "what about"; the first matching kind wins.
    /// </summary>
    private static FollowUpType? DetectFollowUp(string lower, string text)
    {
        var wordCount = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
        var opensAsContinuation = lower.StartsWith(" and ") || lower.StartsWith(" what about")
            || lower.StartsWith(" how about") || lower.StartsWith(" also ");
        if (wordCount > 8 && !opensAsContinuation)
            return null;

        foreach (var (type, phrases) in FollowUpPhrases)
        {
            if (phrases.Any(lower.Contains))
                return type;
        }

        return opensAsContinuation ? FollowUpType.Filter : null;
    }
}
