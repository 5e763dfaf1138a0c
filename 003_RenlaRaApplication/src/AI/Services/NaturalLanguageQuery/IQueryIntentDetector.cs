namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Detects intent from user messages using lightweight keyword scoring.
/// </summary>
public interface IQueryIntentDetector
{
    /// <summary>
    /// Asynchronous signature even though the summary describes keyword scoring.
    /// </summary>
    Task<QueryIntent> DetectIntentAsync(string userMessage, CancellationToken cancellationToken = default);
}
