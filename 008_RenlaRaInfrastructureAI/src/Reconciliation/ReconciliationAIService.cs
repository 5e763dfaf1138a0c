using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Infrastructure.AI.LocalLlama;

namespace RenlaRa.Infrastructure.AI.Reconciliation;

/// <summary>
/// Reconciliation help that stays on this machine: statement text is read by the local model,
/// statement lines are matched to the register by the Application's matching rules, lines with no
/// match are proposed as missing transactions (the local model adds a likely category and a
/// reason when one is loaded), and a balance difference is explained from the uncleared
/// transactions that add up to it.
/// </summary>
public class ReconciliationAIService : IReconciliationAIService
{
    private readonly ILocalLlamaService _localLlamaService;
    private readonly ITransactionMatchingService _matchingService;
    private readonly ILogger<ReconciliationAIService> _logger;

    public ReconciliationAIService(
        ILocalLlamaService localLlamaService,
        ITransactionMatchingService matchingService,
        ILogger<ReconciliationAIService> logger)
    {
        _localLlamaService = localLlamaService;
        _matchingService = matchingService;
        _logger = logger;
    }

    public async Task<List<ParsedStatementTransaction>> ParseStatementAsync(
        string content,
        string contentType,
        string accountName,
        DateOnly periodStart,
        DateOnly periodEnd,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(content) || !await EnsureModelAsync(cancellationToken))
            return new List<ParsedStatementTransaction>();

        var system = """
            You read bank statements. List every transaction in the statement text as a JSON array:
            [{"date": "YYYY-MM-DD", "description": "...", "amount": -12.34, "type": "debit|credit"}]
            Money out is negative, money in is positive. Use the transaction amount, never the running
            balance. Reply with the JSON array only.
            """;
        var user = $"Account: {accountName}\nStatement period: {periodStart:yyyy-MM-dd} to {periodEnd:yyyy-MM-dd}\n"
                   + $"Format: {contentType}\n\n{Truncate(content, 12000)}";

        try
        {
            var response = await _localLlamaService.GenerateAsync(system, user, cancellationToken);
            return ParseTransactions(response, periodStart, periodEnd);
        }
        catch (Exception ex) when (ex is TimeoutException or InvalidOperationException or JsonException)
        {
            _logger.LogWarning(ex, "Local model could not read the statement for {Account}", accountName);
            return new List<ParsedStatementTransaction>();
        }
    }

    public Task<List<TransactionMatch>> MatchTransactionsAsync(
        List<ParsedStatementTransaction> statementTransactions,
        List<TransactionDto> registerTransactions,
        CancellationToken cancellationToken = default)
    {
        var matches = _matchingService.Match(statementTransactions, registerTransactions)
            .Select(m => new TransactionMatch
            {
                StatementIndex = m.StatementIndex,
                RegisterTransactionId = m.RegisterTransactionId,
                ConfidencePercent = m.Score.TotalScore,
                StatementTransaction = statementTransactions.First(s => s.Index == m.StatementIndex),
                MatchReasons = m.Score.MatchReasons.ToList()
            })
            .ToList();
        return Task.FromResult(matches);
    }

    public async Task<List<MissingTransactionSuggestion>> AnalyzeMissingTransactionsAsync(
        List<ParsedStatementTransaction> unmatchedTransactions,
        string accountType,
        DateOnly periodStart,
        DateOnly periodEnd,
        CancellationToken cancellationToken = default)
    {
        var suggestions = new List<MissingTransactionSuggestion>();
        var modelReady = unmatchedTransactions.Count > 0 && await EnsureModelAsync(cancellationToken);

        foreach (var tx in unmatchedTransactions)
        {
            var inPeriod = tx.Date >= periodStart && tx.Date <= periodEnd;
            var reasoning = inPeriod
                ? $"On the statement on {tx.Date:yyyy-MM-dd} but not in the register."
                : $"On the statement on {tx.Date:yyyy-MM-dd}, outside {periodStart:yyyy-MM-dd} to {periodEnd:yyyy-MM-dd}; it may belong to another period.";
            string? category = null;

            if (modelReady)
            {
                try
                {
                    var answer = await _localLlamaService.GenerateAsync(
                        "You help reconcile a bank account. Given one statement line missing from the register, reply as "
                        + "JSON {\"category\": \"likely spending category\", \"reason\": \"one sentence\"}.",
                        $"Account type: {accountType}\nDate: {tx.Date:yyyy-MM-dd}\nDescription: {tx.Description}\nAmount: {tx.Amount.ToString(CultureInfo.InvariantCulture)}",
                        cancellationToken);
                    using var doc = JsonDocument.Parse(ExtractJson(answer, '{', '}'));
                    category = doc.RootElement.TryGetProperty("category", out var c) ? c.GetString() : null;
                    if (doc.RootElement.TryGetProperty("reason", out var r) && !string.IsNullOrWhiteSpace(r.GetString()))
                        reasoning += " " + r.GetString();
                }
                catch (Exception ex) when (ex is TimeoutException or InvalidOperationException or JsonException)
                {
                    _logger.LogDebug(ex, "No model analysis for statement line {Index}", tx.Index);
                }
            }

            suggestions.Add(new MissingTransactionSuggestion(
                SuggestedDescription: tx.Description,
                EstimatedAmount: tx.Amount,
                SuggestedCategory: category,
                Confidence: inPeriod ? 0.8m : 0.4m,
                Reasoning: reasoning,
                SourceTransaction: tx));
        }

        return suggestions;
    }

    public Task<string> ExplainDiscrepancyAsync(
        decimal statementBalance,
        decimal clearedBalance,
        List<TransactionDto> unclearedTransactions,
        CancellationToken cancellationToken = default)
    {
        var difference = statementBalance - clearedBalance;
        if (difference == 0)
            return Task.FromResult("The cleared balance matches the statement balance.");

        var text = new StringBuilder($"The statement balance is {statementBalance:C2} and the cleared balance is {clearedBalance:C2}, a difference of {difference:C2}.");

        var single = unclearedTransactions.FirstOrDefault(t => t.Amount == difference);
        if (single is not null)
        {
            text.Append($" Clearing the {single.Date:yyyy-MM-dd} transaction \"{single.PayeeDisplayName ?? single.Memo}\" for {single.Amount:C2} would balance the account.");
            return Task.FromResult(text.ToString());
        }

        for (var i = 0; i < unclearedTransactions.Count; i++)
        {
            for (var j = i + 1; j < unclearedTransactions.Count; j++)
            {
                if (unclearedTransactions[i].Amount + unclearedTransactions[j].Amount != difference)
                    continue;
                text.Append($" Clearing the transactions of {unclearedTransactions[i].Date:yyyy-MM-dd} ({unclearedTransactions[i].Amount:C2}) and {unclearedTransactions[j].Date:yyyy-MM-dd} ({unclearedTransactions[j].Amount:C2}) would balance the account.");
                return Task.FromResult(text.ToString());
            }
        }

        var reversed = unclearedTransactions.FirstOrDefault(t => t.Amount == -difference);
        if (reversed is not null)
            text.Append($" The {reversed.Date:yyyy-MM-dd} transaction for {reversed.Amount:C2} has the difference's amount with the opposite sign; it may have been entered with the wrong sign.");
        else if (difference == Math.Round(difference) && Math.Abs(difference) % 9 == 0)
            text.Append(" The difference is divisible by 9, which often means two digits were swapped when an amount was typed.");
        else
            text.Append(" No uncleared transaction or pair of them adds up to it; look for a transaction missing from the register or an amount entered differently from the statement.");

        return Task.FromResult(text.ToString());
    }

    public Task<string> GetNoStatementGuidanceAsync(string accountName, CancellationToken cancellationToken = default)
        => Task.FromResult(
            $"Without a statement for {accountName}, reconcile against the bank's website or app: note the balance "
            + "as of a recent date, mark as cleared every transaction the bank shows as posted up to that date, "
            + "and compare the cleared balance with the bank's. Add any posted transaction the register lacks, "
            + "and leave pending ones uncleared.");

    public async Task<StatementAnalysisResult> AnalyzeStatementAsync(
        string statementContent,
        string contentType,
        string accountName,
        string accountType,
        DateOnly periodStart,
        DateOnly periodEnd,
        List<TransactionDto> registerTransactions,
        CancellationToken cancellationToken = default)
    {
        var parsed = await ParseStatementAsync(statementContent, contentType, accountName, periodStart, periodEnd, cancellationToken);
        if (parsed.Count == 0)
            return StatementAnalysisResult.Failed("No transactions could be read from the statement.");

        var matches = await MatchTransactionsAsync(parsed, registerTransactions, cancellationToken);
        var matchedIndices = matches.Select(m => m.StatementIndex).ToHashSet();
        var matchedIds = matches.Select(m => m.RegisterTransactionId).ToHashSet();
        var unmatched = parsed.Where(p => !matchedIndices.Contains(p.Index)).ToList();

        return new StatementAnalysisResult
        {
            Success = true,
            ParsedTransactions = parsed,
            Matches = matches,
            UnmatchedStatementIndices = unmatched.Select(u => u.Index).ToList(),
            UnmatchedRegisterIds = registerTransactions.Where(r => !matchedIds.Contains(r.Id)).Select(r => r.Id).ToList(),
            MissingSuggestions = await AnalyzeMissingTransactionsAsync(unmatched, accountType, periodStart, periodEnd, cancellationToken)
        };
    }

    private async Task<bool> EnsureModelAsync(CancellationToken ct)
        => _localLlamaService.IsReady
           || (_localLlamaService.ModelExists && await _localLlamaService.InitializeForTaskAsync(AITaskType.Reconciliation, ct));

    private static List<ParsedStatementTransaction> ParseTransactions(string response, DateOnly periodStart, DateOnly periodEnd)
    {
        using var doc = JsonDocument.Parse(ExtractJson(response, '[', ']'));
        var result = new List<ParsedStatementTransaction>();
        foreach (var item in doc.RootElement.EnumerateArray())
        {
            if (!item.TryGetProperty("date", out var d) || !DateOnly.TryParse(d.GetString(), CultureInfo.InvariantCulture, out var date))
                continue;
            if (!item.TryGetProperty("amount", out var a))
                continue;
            var amount = a.ValueKind == JsonValueKind.Number
                ? a.GetDecimal()
                : decimal.TryParse(a.GetString()?.Replace("$", "").Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed) ? parsed : (decimal?)null;
            if (amount is null)
                continue;

            // A date the model read without its year lands a year off; pull it into the period.
            if (date < periodStart.AddMonths(-1) || date > periodEnd.AddMonths(1))
            {
                var shifted = new DateOnly(periodEnd.Year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(periodEnd.Year, date.Month)));
                if (shifted > periodEnd.AddMonths(1))
                    shifted = shifted.AddYears(-1);
                date = shifted;
            }

            var description = item.TryGetProperty("description", out var desc) ? desc.GetString() ?? string.Empty : string.Empty;
            result.Add(new ParsedStatementTransaction
            {
                Index = result.Count,
                Date = date,
                Description = description.Trim(),
                Amount = amount.Value,
                Type = item.TryGetProperty("type", out var t) ? t.GetString() ?? (amount < 0 ? "debit" : "credit") : (amount < 0 ? "debit" : "credit"),
                RawLine = item.GetRawText()
            });
        }
        return result;
    }

    private static string ExtractJson(string text, char open, char close)
    {
        var start = text.IndexOf(open);
        var end = text.LastIndexOf(close);
        if (start < 0 || end <= start)
            throw new JsonException("The model's answer held no JSON.");
        return text[start..(end + 1)];
    }

    private static string Truncate(string text, int max) => text.Length <= max ? text : text[..max];
}
